// Stand-in for what Android does at an app's start: it creates the MainLauncher activity, runs its OnCreate and
// then the main loop. An exception the app leaves unhandled on the main thread ends it, as on a phone.
using System;
using System.Text;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public static class AndroidHost
    {
        // The app's version: that of the assembly holding its MainLauncher activity.
        internal static Version AppVersion { get; private set; } = new Version(1, 0);

        public static int Run(Type mainActivity)
        {
            try
            {
                Console.OutputEncoding = new UTF8Encoding(false);
                Console.InputEncoding = new UTF8Encoding(false);
                MainLoop.Init();
                AppVersion = mainActivity.Assembly.GetName().Version;
                var activity = (Activity)Activator.CreateInstance(mainActivity);
                activity.PackageName = mainActivity.Namespace.ToLowerInvariant();
                global::Android.App.Application.Context = new global::Android.App.Application { PackageName = activity.PackageName };
                activity.Create(null);
                Xamarin.Forms.Application.Current?.SendStart();
                MainLoop.Run(Console.In, TextScreen.Current);
                return 0;
            }
            catch (Exception ex)
            {
                TextScreen.Outside("[app] crashed: " + ex.GetType().Name + ": " + ex.Message);
                Console.Error.WriteLine(ex);
                return 1;
            }
        }
    }
}
