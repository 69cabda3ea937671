/*
 * Describes a person record stored with sqlite-net, linked to audit, question and tier keys and
 * carrying a selection flag, with Clone producing a field-by-field copy.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LResponsiblePerson
    {
        public LResponsiblePerson() { }

        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// SavedAuditPK and SavedQPK are nullable beside the non-nullable AuditPK and QPK, so a row
        /// can carry no saved key while its plain keys default to zero.
        /// </summary>
        public int? SavedAuditPK { get; set; }
        public int QPK { get; set; }
        public int? SavedQPK { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public string EMail { get; set; }
        public bool IsSelected { get; set; }
        public int? Tier_Npk { get; set; }
        public int? Tier_Level { get; set; }
        public int AuditPK { get; set; }

        /// <summary>
        /// Copies all eleven properties, ID included, so an update of the copy targets the same
        /// row. Every field is a value type or an immutable string, so changing the copy leaves the
        /// original untouched.
        /// </summary>
        public LResponsiblePerson Clone()
        {
            var cln = new LResponsiblePerson
            {
                AuditPK = this.AuditPK,
                QPK = this.QPK,
                SavedQPK = this.SavedQPK,
                Tier_Level = this.Tier_Level,
                Tier_Npk = this.Tier_Npk,
                ID = this.ID,
                SavedAuditPK = this.SavedAuditPK,
                Name = this.Name,
                Role = this.Role,
                IsSelected = this.IsSelected,
                EMail = this.EMail
            };
            return cln;
        }
    }
}
