/*
 * Stores one result row through sqlite-net, keyed by an auto-assigned npk and linked by optional
 * nlink and sl1 to sl3 keys. It holds answer, score, notes, photo, color and visibility fields.
 */
using SQLite;

namespace QuaveVan.Model
{
    public class LSaved_Result
    {
        [PrimaryKey, AutoIncrement]
        public int npk { get; set; }
        public int? nlink { get; set; }
        public int? sl1_npk { get; set; }
        public int? sl2_npk { get; set; }
        public int? sl3_npk { get; set; }
        public string canswer { get; set; }
        /// <summary>
        /// nscore and nmaxscore are nullable decimals, so an unscored row keeps null rather than
        /// zero, and fractional scores are kept exactly.
        /// </summary>
        public decimal? nscore { get; set; }
        public decimal? nmaxscore { get; set; }
        public string cnotes { get; set; }
        public string cPhoto { get; set; }
        public string PhotoNotes { get; set; }
        public string PhotoNames { get; set; }
        public string Photo_Base64For_Img1 { get; set; }
        public string Photo_Base64For_Img2 { get; set; }
        public string Photo_Base64For_Img3 { get; set; }
        public bool IsAction { get; set; }
        public string ChoosenColor { get; set; }
        public bool CPhotoShowHide { get; set; }
        public bool CNoteShowHide { get; set; }
        public string QRPerson { get; set; }
        public decimal NTYPE { get; set; }
    }
}
