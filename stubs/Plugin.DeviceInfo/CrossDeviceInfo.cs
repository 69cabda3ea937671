// Stand-in for Plugin.DeviceInfo (CrossDeviceInfo, IDeviceInfo): this machine's model and OS version,
// as the Xamarin.Essentials stand-in's DeviceInfo reports them.
using Plugin.DeviceInfo.Abstractions;

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Model { get; }

        string Version { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new MachineDeviceInfo();

        sealed class MachineDeviceInfo : IDeviceInfo
        {
            public string Model => Xamarin.Essentials.DeviceInfo.Model;

            public string Version => Xamarin.Essentials.DeviceInfo.Version.ToString();
        }
    }
}
