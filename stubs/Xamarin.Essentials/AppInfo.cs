// Stand-in for Xamarin.Essentials.DeviceInfo, DeviceType, AppInfo, VersionTracking and Permissions:
// this machine and the entry assembly's name and version.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public enum DeviceType { Unknown, Physical, Virtual }

    public static class DeviceInfo
    {
        public static string Platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows"
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "macOS"
            : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" : "Unknown";

        /// <summary>The machine's product name where the firmware tells it, else its processor architecture.</summary>
        public static string Model
        {
            get
            {
                const string dmi = "/sys/class/dmi/id/product_name";
                try { if (File.Exists(dmi)) return File.ReadAllText(dmi).Trim(); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                return RuntimeInformation.OSArchitecture.ToString();
            }
        }

        public static string Name => Environment.MachineName;

        public static string Idiom => "Desktop";

        public static Version Version => Environment.OSVersion.Version;

        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public static class AppInfo
    {
        static AssemblyName App => (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName();

        public static string PackageName => App.Name;

        public static string VersionString => App.Version?.ToString() ?? "";
    }

    public static class VersionTracking
    {
        public static string CurrentVersion => AppInfo.VersionString;
    }

    /// <summary>Only named by an alias in the app; nothing is called.</summary>
    public static class Permissions
    {
    }
}
