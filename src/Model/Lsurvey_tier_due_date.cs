using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// Due date of a location-based audit (OriginNPK = audit, n_Stier_id = tier npk).
    /// </summary>
    public class Lsurvey_tier_due_date
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int OriginNPK { get; set; }
        public int n_Stier_id { get; set; }
        public int? nauditFreq { get; set; }
        public int? nauditTimebase { get; set; }
        public DateTime due_date { get; set; }
        public bool? lCompleteAction { get; set; }
    }
}
