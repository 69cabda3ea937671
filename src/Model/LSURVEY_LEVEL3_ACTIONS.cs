/*
 * Defines a row type for a local SQLite table, mapped with sqlite-net attributes, that holds one
 * action record. Each record has description text, frequency, time-base and type numbers (the last
 * two each paired with a default), optional flags and score, a due date, notes, colour and icon
 * strings, and three photo image strings.
 */
using SQLite;
using System;

namespace QuaveVan.Model
{
    public class LSURVEY_LEVEL3_ACTIONS
    {
        /// <summary>
        /// SQLite assigns NPK on insert, and sqlite-net writes the new value back to the object, so
        /// callers leave it unset for new rows.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int NPK { get; set; }
        /// <summary>
        /// Marked Ignore, so ID is never stored as a column; after a row is loaded it is 0 until
        /// code sets it in memory.
        /// </summary>
        [Ignore]
        public int ID { get; set; }
        public int OriginNpk { get; set; }
        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string MACTION { get; set; }
        public int nFreq { get; set; }
        public int nTimeBase { get; set; }
        public int DefaultNtimebase { get; set; }
        public int nType_id { get; set; }
        public int DefaultNType_id { get; set; }
        public int? nSub_act_list { get; set; }
        public bool? lon { get; set; }
        public int? nscore { get; set; }
        public DateTime cDueDate { get; set; }
        public string ActionBy { get; set; }
        public string ChoosenDueDate { get; set; }
        public string cNote { get; set; }
        public bool IsNew { get; set; }
        public string Color { get; set; }
        public string FontIcon { get; set; }
        public string CPhoto { get; set; }
        public bool CPhotoShowHide { get; set; }
        public string PhotoNotes { get; set; }
        public string PhotoNames { get; set; }
        public string Photo_Base64For_Img1 { get; set; }
        public string Photo_Base64For_Img2 { get; set; }
        public string Photo_Base64For_Img3 { get; set; }
        public string cActionStatus { get; set; }
    }
}
