/*
 * Declares a single-method contract that returns a device identifier as a string.
 */
namespace QuaveVan.Interfaces
{
    public interface IDeviceIDTracker
    {
        string GetDeviceID();
    }
}
