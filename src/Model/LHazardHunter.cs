/*
 * Defines a sqlite-net table row for one hazard record: tier, audit and user keys, text fields,
 * three Base64 photo strings, a timestamp and completion details. The class has no logic, so
 * callers fill and read every field.
 */
using SQLite;
using System;

namespace QuaveVan.Model
{
    public class LHazardHunter
    {
        /// <summary>
        /// The database assigns Npk on insert, so a new object keeps zero here until sqlite-net
        /// inserts it and writes the key back.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Npk { get; set; }

        public int nTierLevel { get; set; }
        public int nTierNpk { get; set; }
        public string PrePostData { get; set; }
        public int Audit_Npk { get; set; }
        public string Focus { get; set; }
        public string Responsible { get; set; }
        public string Note { get; set; }
        public string Priority { get; set; }
        public string CPhoto { get; set; }
        public string PhotoName { get; set; }
        public string PhotoNotes { get; set; }
        public string Photo_Base64For_Img1 { get; set; }
        public string Photo_Base64For_Img2 { get; set; }
        public string Photo_Base64For_Img3 { get; set; }
        public DateTime datetime { get; set; }
        public int User_Npk { get; set; }
        public string DisplayName { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Nullable, so a row can leave completion as null, which is distinct from false.
        /// </summary>
        public bool? lCompleted { get; set; }

        public string CompletedNotes { get; set; }
        public string CompletedBy { get; set; }
    }
}
