/*
 * Forwards screenshot capture to the platform's IScreenshotManager implementation, looked up
 * through the Xamarin.Forms DependencyService.
 */
namespace QuaveVan.Common
{
    public class ScreenshotManager : QuaveVan.Interfaces.IScreenshotManager, System.IDisposable
    {
        /// <summary>
        /// Looked up once, when each instance is created.
        /// </summary>
        private QuaveVan.Interfaces.IScreenshotManager sManager =
            Xamarin.Forms.DependencyService.Get<QuaveVan.Interfaces.IScreenshotManager>();

        public string Capture(string _Path)
        {
            // Returns the platform implementation's result for the given path unchanged.
            return this.sManager.Capture(_Path);
        }

        public void Dispose()
        {

        }
    }
}
