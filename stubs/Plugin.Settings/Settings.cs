// Stand-in for the Xam.Plugins.Settings package: the app only names its namespace in a using and
// uses nothing of it; the placeholder type makes the namespace exist.
namespace Plugin.Settings
{
    internal static class Placeholder
    {
    }
}
