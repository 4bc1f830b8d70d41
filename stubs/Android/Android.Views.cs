// Stand-in for Mono.Android's Android.Views.View: a native view only knows its Context here; nothing is drawn.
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
}
