namespace QuaveVan.Common
{
    public class OrientatonManager
    {
        protected static OrientatonManager _instance;
        private double Width;
        private double Height;
        /// <summary>
        /// The static constructor creates the one shared instance that both static methods read and
        /// write.
        /// </summary>
        static OrientatonManager()
        {
            _instance = new OrientatonManager();
        }
        protected OrientatonManager()
        {
        }
        /// <summary>
        /// Portrait only when height strictly exceeds width, so a square size, or the zero size
        /// before any SetSize call, reports false.
        /// </summary>
        public static bool IsOrientationPortrait()
        {
            return _instance.Height > _instance.Width;
        }
        public static void SetSize(double width, double height)
        {
            _instance.Width = width;
            _instance.Height = height;
        }
    }
}
