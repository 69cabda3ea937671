namespace QuaveVan.View
{
    /// <summary>
    /// The home page the hazard page returns to: the same page as Main_Page.
    /// </summary>
    public class MainPage : Main_Page
    {
    }
}
