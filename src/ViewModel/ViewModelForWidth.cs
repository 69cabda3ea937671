namespace QuaveVan.ViewModel
{
    /// <summary>
    /// Holds the width a page works out for its answer and lookup fields.
    /// </summary>
    public class ViewModelForWidth
    {
        public double Width_ { get; set; }
    }
}
