/*
 * Holds one outstanding action as a row of a SQLite table keyed by Act_Npk. That key is not
 * auto-incremented, so each row keeps the key it is given. No member is marked Ignore, so the
 * display flags, icons and titles are stored as columns alongside the action data.
 */
using System;
using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// An outstanding action from earlier audits of a location; the Is*/Icon*/SL*Title members are set
    /// for display by LocalDB.GetExistingActionsByTierAndAuditNpk.
    /// </summary>
    public class LExisting_Actions
    {
        [PrimaryKey]
        public int Act_Npk { get; set; }
        public int Audit_Npk { get; set; }
        public int Tier { get; set; }
        public int Tier_Npk { get; set; }
        public int NLevel1 { get; set; }
        public int NLevel2 { get; set; }
        public int NLevel3 { get; set; }
        public string CActions { get; set; }
        public string CAction_Notes { get; set; }
        /// <summary>
        /// Nullable, so an unset hold state stays null rather than reading as zero.
        /// </summary>
        public int? IOnHold { get; set; }
        /// <summary>
        /// Not nullable, so an action with no due date holds DateTime.MinValue.
        /// </summary>
        public DateTime DACTION_BY { get; set; }
        public string ActionRef { get; set; }
        public string cActionType { get; set; }
        public string cActionType_Temp { get; set; }
        /// <summary>
        /// Nullable, unlike DACTION_BY, so an action not yet undertaken can carry no date at all.
        /// </summary>
        public DateTime? DTForUndertaken { get; set; }
        public string ActionUndertaken { get; set; }
        public bool IsDueByOn { get; set; }
        public bool IsActionRefOn { get; set; }
        public bool IsActionRefForTablet { get; set; }
        public bool IsActionRefForMobile { get; set; }
        public string IconForSL1 { get; set; }
        public string IconForSL2 { get; set; }
        public string IconForSL3 { get; set; }
        public bool IsSL1IconOn { get; set; }
        public bool IsSL2IconOn { get; set; }
        public bool IsSL3IconOn { get; set; }
        public string SL1Title { get; set; }
        public string SL2Title { get; set; }
        public string SL3Title { get; set; }
        public string IconColor { get; set; }
        public string IconForArrow { get; set; }
    }
}
