using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// The app brief downloaded for a guest; there is only one (npk 1).
    /// </summary>
    public class LApp_Breif
    {
        [PrimaryKey]
        public int npk { get; set; }
    }

    /// <summary>
    /// An audit of the audits drop-down downloaded for a guest.
    /// </summary>
    public class LApp_Audit
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
    }
}
