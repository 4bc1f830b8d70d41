// Stand-in for the Rg.Plugins.Popup package: its Extensions namespace, which the app only names
// in a using; the placeholder type makes the namespace exist.
namespace Rg.Plugins.Popup.Extensions
{
    internal static class Placeholder
    {
    }
}
