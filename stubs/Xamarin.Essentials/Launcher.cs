// Stand-in for Xamarin.Essentials.Launcher: hands the address on to whoever listens (the host or a test).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The last address opened.</summary>
        public static Uri LastOpened { get; private set; }

        /// <summary>Raised with each address opened.</summary>
        public static event EventHandler<Uri> Opened;

        public static Task OpenAsync(string uri)
        {
            LastOpened = new Uri(uri);
            Opened?.Invoke(null, LastOpened);
            return Task.CompletedTask;
        }
    }
}
