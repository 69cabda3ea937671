/*
 * Declares a capture method that takes a path string and returns a string.
 */
namespace QuaveVan.Interfaces
{
    public interface IScreenshotManager
    {
        string Capture(string _Path);
    }
}
