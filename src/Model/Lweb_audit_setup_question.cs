using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// A question asked before (mode 1), after (mode 0) or around (mode 2) an audit, with its answer state.
    /// </summary>
    public class Lweb_audit_setup_question
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int OriginNpk { get; set; }
        public int audit_link { get; set; }
        public int mode { get; set; }
        public int type { get; set; }
        public string caption { get; set; }
        public string color { get; set; }
        public string CAnswer { get; set; }
        public string CPhoto { get; set; }
        public bool CPhotoShowHide { get; set; }
        public string PhotoNames { get; set; }
        public string PhotoNotes { get; set; }

        /// <summary>
        /// Keys of the setup download path; SQLite column names ignore case, so NPK is not stored beside npk.
        /// </summary>
        [Ignore]
        public int ID { get; set; }
        [Ignore]
        public int NPK { get; set; }
    }
}
