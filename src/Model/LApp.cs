/*
 * Plain data holder for one app entry: an integer key, ID and name strings, status and activity
 * display fields with their colours and visibility flags, icon URL and an order number; the
 * trailing comments number the properties 0 to 13 in declaration order.
 */
namespace QuaveVan.Model
{
    public class LApp
    {
        public int Npk { get; set; }//0
        public string AppID { get; set; }//1
        public string AppName { get; set; }//2
        public string StatusIcon { get; set; }//3
        public string ActivityTitle { get; set; }//4
        public string ActivityIcon { get; set; }//5
        public bool ShowHide { get; set; }//6
        public string StatusColor { get; set; }//7
        public string ActivityIconColor { get; set; }//8
        public bool ActivityIconShowHide { get; set; }//9
        public bool lTourApp { get; set; }//10
        public bool lSkipReview { get; set; }//11       
        public string AppIconUrl { get; set; }//12
        public int OrderNum { get; set; }//13
    }
}
