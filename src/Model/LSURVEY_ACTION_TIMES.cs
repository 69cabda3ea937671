/*
 * A sqlite-net row with an auto-assigned NPK, a separate OriginNPK, a link, description text, two
 * integer timing values and an IsNew flag.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LSURVEY_ACTION_TIMES
    {
        [PrimaryKey, AutoIncrement]
        public int NPK { get; set; }
        public int OriginNPK { get; set; }
        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public int NTIMEBASE { get; set; }
        public int NFREQ { get; set; }
        public bool IsNew { get; set; }
    }
}
