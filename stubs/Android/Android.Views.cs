// Stand-in for Mono.Android's Android.Views: a native view only knows its Context here; nothing is drawn. The
// phone has no permanent menu key, so it shows a navigation bar.
using Android.Content;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
    }

    public class ViewConfiguration : Java.Lang.Object
    {
        public static ViewConfiguration Get(Context context)
        {
            return new ViewConfiguration();
        }

        public bool HasPermanentMenuKey => false;
    }
}
