/*
 * Declares one method that returns the build number as a string.
 */
namespace QuaveVan.Interfaces
{
    public interface IVersionTracker
    {
        string GetBuildNumber();
    }
}
