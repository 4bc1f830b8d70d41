// Stand-in for Mono.Android's Android.Resource: the system drawable ids 002 names.
namespace Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int IcMediaPause = 17301539;
        }
    }
}
