/*
 * Defines two shapes: a sqlite-net row for an action type, and a plain record pairing a person
 * with audit and tier values. The row has an auto-assigned NPK, link, description, email,
 * timestamps and color.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    public class LSURVEY_ACTION_TYPES
    {
        [PrimaryKey, AutoIncrement]
        public int NPK { get; set; }

        public int OriginNPK { get; set; }
        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string cEmail_address { get; set; }
        public int NID { get; set; }
        public DateTime TCREATION_DTIME { get; set; }
        public DateTime TUPDATE_DTIME { get; set; }
        public string CUPDATE_USER { get; set; }
        public bool IsNew { get; set; }

        public string BGColor { get; set; }
    }

    /// <summary>
    /// Has no sqlite-net attributes, and its ids are non-nullable ints, so any id left unset reads
    /// as zero.
    /// </summary>
    public class LSURVEY_ACTION_TYPES_V2
    {
        public int PersonId { get; set; }
        public string PersonName { get; set; }
        public string PersonEmail { get; set; }
        public int AuditNpk { get; set; }
        public int TierLevel { get; set; }
        public int TierNpk { get; set; }
    }
}
