namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Glyphs for the icon buttons of the pre/post answer dialog (PreAndPostPage.xaml).
    /// </summary>
    public static class IconFont
    {
        public const string MicFill = "\U0001F3A4";
        public const string ChevronDown = "\u25BE";
    }
}
