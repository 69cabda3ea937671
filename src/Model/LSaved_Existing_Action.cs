/*
 * A sqlite-net row with an auto-assigned Npk, a link, optional keys, a comment and user name, an
 * optional stamp and status, photo fields, and a non-nullable date beside an undertaken-action
 * text.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    public class LSaved_Existing_Action
    {
        [PrimaryKey, AutoIncrement]
        public int Npk { get; set; }
        public int nlink { get; set; }
        public int? Existing_Action_Npk { get; set; }
        public string Comment { get; set; }
        public int? User_Npk { get; set; }
        public string Display_Name { get; set; }
        public DateTime? DtStamp { get; set; }
        public int? Status { get; set; }
        public string Photo { get; set; }
        public string PhotoName { get; set; }
        public string PhotoNote { get; set; }

        /// <summary>
        /// Unlike the nullable DtStamp, DTForUndertaken cannot be null and reads as
        /// DateTime.MinValue when never set.
        /// </summary>
        public DateTime DTForUndertaken { get; set; }
        public string ActionUndertaken { get; set; }
    }
}
