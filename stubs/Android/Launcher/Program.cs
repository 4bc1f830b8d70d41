// Stand-in for Android's app start: finds the activity marked MainLauncher in ChallengerDroid.dll and hands it
// to the Android stand-in, which runs its OnCreate and then the main loop on this thread.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms.Platform.Android;

static class Program
{
    static void Main()
    {
        var activity = Assembly.Load("ChallengerDroid").GetTypes()
            .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        // The app's own threads end with it, as when Android stops the process.
        Environment.Exit(AndroidHost.Run(activity));
    }
}
