using System;

namespace Challenger.Tests.Driver
{
    // The app's platform set up inside the test process, as MainActivity does it, over a fresh database in a new
    // HOME: for tests of the rules the pages rest on (DatabaseHelper, TrainingHelper, ...).
    static class InProcess
    {
        static readonly object Gate = new object();
        static bool _ready;

        public static void Init()
        {
            lock (Gate)
            {
                if (_ready)
                {
                    return;
                }
                Environment.SetEnvironmentVariable("HOME", Paths.NewHome());
                Android.App.Application.Context = new Android.App.Application();
                Xamarin.Forms.Forms.Init(new Challenger.Droid.MainActivity(), null);
                DatabaseHelper.CreateDatabase();
                DatabaseHelper.SaveDefaultSettings();
                _ready = true;
            }
        }
    }
}
