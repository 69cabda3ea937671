using SQLite;

namespace QuaveVan.Model
{
    /// <summary>
    /// A location, region or role (Type = Common.Enums.UserLocationType) the user may audit; roles link to a region.
    /// </summary>
    public class ELNEBEXAuditLocation
    {
        [PrimaryKey]
        public int Id { get; set; }
        public int Type { get; set; }
        public string Content { get; set; }
        public int Link { get; set; }
        public int SaveTierLevel { get; set; }
        public int SaveTierNpk { get; set; }
        public string BgColor { get; set; }
        public bool IsSelected { get; set; }
    }
}
