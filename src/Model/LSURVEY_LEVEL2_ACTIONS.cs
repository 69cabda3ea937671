/*
 * Holds one action row for sqlite-net: an auto-assigned NPK, link and description, frequency and
 * type values paired with stored defaults, due-date fields, notes, styling strings and three
 * Base64 photo strings.
 */
using System;
using Xamarin.Forms;
using SQLite;

namespace QuaveVan.Model
{
    public class LSURVEY_LEVEL2_ACTIONS
    {
        public LSURVEY_LEVEL2_ACTIONS() { }

        [PrimaryKey, AutoIncrement]
        public int NPK { get; set; }
        /// <summary>
        /// Ignore keeps ID out of the table, so its value lives only in memory and reads back as
        /// zero on any loaded row.
        /// </summary>
        [Ignore]
        public int ID { get; set; }

        public int OriginNpk { get; set; }

        public int NLINK { get; set; }
        public string CDESC { get; set; }
        public string MACTION { get; set; }

        public int nFreq { get; set; }
        public int ntimebase { get; set; }
        /// <summary>
        /// DefaultNtimebase and DefaultNType_id sit beside ntimebase and nType_id as separately
        /// stored columns, so the two values in each pair can differ.
        /// </summary>
        public int DefaultNtimebase { get; set; }
        public int nType_id { get; set; }
        public int DefaultNType_id { get; set; }
        public int? nSub_act_list { get; set; }
        public bool? lon { get; set; }
        public int? nscore { get; set; }
        /// <summary>
        /// cDueDate is a non-nullable DateTime, so an unset date reads as DateTime.MinValue, while
        /// ChoosenDueDate is a separate string column.
        /// </summary>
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
