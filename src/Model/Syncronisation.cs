using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// When and as whom the setup was last downloaded.
    /// </summary>
    public class Syncronisation
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int? UserID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public DateTime SyncTime { get; set; }
    }
}
