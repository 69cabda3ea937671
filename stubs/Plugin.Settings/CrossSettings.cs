// Stand-in for Plugin.Settings: the app imports Plugin.Settings (with a `using static` of CrossSettings)
// and Plugin.Settings.Abstractions but calls nothing, so each namespace holds one empty type.
namespace Plugin.Settings
{
    public static class CrossSettings
    {
    }
}

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
    }
}
