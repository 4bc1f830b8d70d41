// Stand-in for the Xamarin.FFImageLoading.Forms package: the cached image view. Nothing is
// cached here; it is a plain Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
