/*
 * Stores a saved action through sqlite-net. It holds an auto-assigned npk, an OriginNpk, optional
 * link, level and action keys, and action, notes, responsibility and status text. It also holds
 * photo names, photo notes, three Base64 images, and frequency, type and due-date values.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    public class LSaved_Actions
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }

        public int OriginNpk { get; set; }

        public int? nLink { get; set; }
        public int? nActionLevel { get; set; }
        public int? nAction_Npk { get; set; }

        public string cAction { get; set; }
        public string cNotes { get; set; }
        /// <summary>
        /// cDueBy is nullable and can stay empty. cDueDate further down is a plain DateTime that
        /// defaults to DateTime.MinValue, and the two are stored as separate columns.
        /// </summary>
        public DateTime? cDueBy { get; set; }

        public string cResponsible { get; set; }
        public string cActionStatus { get; set; }
        public string cPhoto { get; set; }
        public string PhotoNames { get; set; }
        public string PhotoNotes { get; set; }
        public bool IsNew { get; set; }
        public string Photo_Base64For_Img1 { get; set; }
        public string Photo_Base64For_Img2 { get; set; }
        public string Photo_Base64For_Img3 { get; set; }

        public int nFreq { get; set; }
        public int ntimebase { get; set; }
        public int DefaultNtimebase { get; set; }
        public int nType_id { get; set; }
        public int DefaultNType_id { get; set; }
        public DateTime cDueDate { get; set; }
        public string ChoosenDueDate { get; set; }
    }
}
