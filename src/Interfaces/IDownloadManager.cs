/*
 * Declares a contract that maps a URL string to a download path string.
 */
namespace QuaveVan.Interfaces
{
    public interface IDownloadManager
    {
        string GetDownloadPathString(string _Url);
    }
}
