namespace QuaveVan.Model
{
    /// <summary>
    /// A list row that can be ticked.
    /// </summary>
    public class SelectableData<T>
    {
        public T Data { get; set; }
        public bool Selected { get; set; }
    }
}
