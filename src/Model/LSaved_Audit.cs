/*
 * Records one saved audit with sqlite-net. It holds optional tier, user and audit keys, name,
 * notes and photo fields, status and three optional timestamps. It also holds two signature slots
 * with names and comments, switches for photo and notes, rules text and an integer running score.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    public class LSaved_Audit
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }

        public int? Tier_Npk { get; set; }
        public int? Tier_Level { get; set; }
        public int? User_Npk { get; set; }
        public int? Audit_Npk { get; set; }
        public string Audit_Name { get; set; }
        public string Audit_Notes { get; set; }
        public string Audit_Photo { get; set; }
        public string Signature { get; set; }
        public string Status { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// All three timestamps are nullable, so a send, start or finish time that never happened
        /// stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? SendDateTime { get; set; }
        public DateTime? AuditDateTimeStart { get; set; }
        public DateTime? AuditDateTimeFinish { get; set; }

        /// <summary>
        /// Signature slots 1 and 2 each use four parallel columns: a Base64 string, a plain string,
        /// a name and comments.
        /// </summary>
        public string Signature1Base64 { get; set; }
        public string Signature1 { get; set; }
        public string Signature1_Name { get; set; }
        public string Signature1_Comments { get; set; }
        public string Signature2Base64 { get; set; }
        public string Signature2 { get; set; }
        public string Signature2_Name { get; set; }
        public string Signature2_Comments { get; set; }

        public bool IsQRPerson { get; set; }
        public string Version { get; set; }
        public int AuditEventID { get; set; }
        public bool isAuditPhotoOn { get; set; }
        /// <summary>
        /// The photo is kept as raw bytes here, which sqlite-net stores as a blob, and separately
        /// by name and path in the next two fields.
        /// </summary>
        public byte[] AuditPhotoSource { get; set; }
        public string AuditPhotoName { get; set; }
        public string AuditPhotoPath { get; set; }
        public bool isAuditNotesOn { get; set; }
        public string Rules { get; set; }
        public int nRunningScore { get; set; }
    }
}
