namespace QuaveVan.Model
{
    /// <summary>
    /// Progress sent through MessagingCenter.
    /// </summary>
    public class MessageModel
    {
        public string Title { get; set; }
        public string SubTitle { get; set; }
        public int Count { get; set; }
        public int Percentage { get; set; }
    }
}
