namespace QuaveVan.Model
{
    /// <summary>
    /// An entry of the login page's hidden maintenance menu.
    /// </summary>
    public partial class LMenu
    {
        public string Keyword { get; set; }
        public string Title { get; set; }
    }
}
