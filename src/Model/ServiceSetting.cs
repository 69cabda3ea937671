using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// The web service address the app talks to.
    /// </summary>
    public class ServiceSetting
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
    }
}
