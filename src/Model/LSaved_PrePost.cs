/*
 * Stores one answer row through sqlite-net: optional link and question keys, the answer text,
 * photo fields with a show/hide flag, and an integer type.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LSaved_PrePost
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int? nlink { get; set; }
        public int? nquestion_link { get; set; }
        public string canswer { get; set; }
        public string CPhoto { get; set; }
        public bool CPhotoShowHide { get; set; }
        public string PhotoNotes { get; set; }
        public string PhotoNames { get; set; }

        public int type { get; set; }
    }
}
