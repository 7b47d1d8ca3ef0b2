// Stand-in for Plugin.DownloadManager, Plugin.Calendars and Microsoft.AppCenter.Crashes, not the
// real packages: the app's sources only import these namespaces, so each holds one internal type.
namespace Plugin.DownloadManager
{
    internal static class Placeholder
    {
    }
}

namespace Plugin.DownloadManager.Abstractions
{
    internal static class Placeholder
    {
    }
}

namespace Plugin.Calendars
{
    internal static class Placeholder
    {
    }
}

namespace Plugin.Calendars.Abstractions
{
    internal static class Placeholder
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    internal static class Placeholder
    {
    }
}
