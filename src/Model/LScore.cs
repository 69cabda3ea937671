/*
 * A plain holder of an id and display strings for one score entry, with no sqlite-net attributes
 * and no logic.
 */
namespace QuaveVan.Model
{
    public class LScore
    {
        public int ScoreID { get; set; }
        public string Title { get; set; }
        public string Score { get; set; }
        public string Icon { get; set; }
        public string BgColor { get; set; }
        public string Description { get; set; }
    }
}
