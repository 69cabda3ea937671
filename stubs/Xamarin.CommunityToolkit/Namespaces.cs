// Stand-in for the Xamarin.CommunityToolkit namespaces that the app imports but takes nothing from:
// each holds one empty type so that the namespace exists.
namespace Xamarin.CommunityToolkit.Effects
{
    public static class IconTintColorEffect { }
}

namespace Xamarin.CommunityToolkit.Helpers
{
    public sealed class LocalizedString { }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    public sealed class ToastOptions { }
}
