// Stand-in for the Rox.Xamarin.Video package: the two namespaces the app only names in usings;
// the placeholder types make them exist.
namespace Rox.Xamarin.Video.Portable
{
    internal static class Placeholder
    {
    }
}

namespace Rox.Xamarin.Video.Portable.Forms
{
    internal static class Placeholder
    {
    }
}
