/*
 * Holds one pick-list option as a SQLite row, with selection flags stored as columns.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// A pick-list option of a pre/post question (question_link = the question's OriginNpk).
    /// </summary>
    public class Lweb_audit_setup_lookup
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int OriginNpk { get; set; }
        public int question_link { get; set; }
        public string caption { get; set; }
        public bool? lon { get; set; }
        public DateTime tupdate_dtime { get; set; }
        public bool IsSelected { get; set; }
        public bool IsOther { get; set; }
        public bool IsWipeble { get; set; }

        /// <summary>
        /// The copy is shallow, but every member is a value or an immutable string, so changing the
        /// copy never changes the original. It keeps npk.
        /// </summary>
        public Lweb_audit_setup_lookup Clone()
        {
            return (Lweb_audit_setup_lookup)MemberwiseClone();
        }
    }
}
