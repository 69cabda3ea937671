using QuaveVan.Interfaces;
using Xamarin.Forms;

namespace QuaveVan.Common
{
    public class DeviceIDTracker : IDeviceIDTracker
    {
        /// <summary>
        /// Resolved per instance; GetDeviceID only forwards to the platform implementation.
        /// </summary>
        IDeviceIDTracker deviceIDTracker = DependencyService.Get<IDeviceIDTracker>();

        public string GetDeviceID()
        {
            return deviceIDTracker.GetDeviceID();
        }
    }
}
