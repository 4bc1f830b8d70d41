// Stand-in for Mono.Android's Android.Content: Context, Intent and IntentFilter as 002 uses them.
// RegisterReceiver answers the sticky battery broadcast with the battery given by CHG_BATTERY
// ("LEVEL,SCALE,STATUS,PLUGGED" in Android's numbers), else a plain one: full, discharging, unplugged.
// StartActivity prints the activity a phone would open.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    // The installed app is the assembly of the MainLauncher activity; every other package launches plainly.
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name or flags give the running app's version here; Android throws
        /// NameNotFoundException for a package that is not installed.
        /// </summary>
        public PM.PackageInfo GetPackageInfo(string packageName, int flags)
        {
            Version version = Xamarin.Forms.Platform.Android.AndroidHost.AppVersion;
            return new PM.PackageInfo { VersionName = version.ToString(2), VersionCode = version.Major };
        }

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            return new Intent(Intent.ActionMain) { Package = packageName };
        }
    }

    // A plain phone screen: 1080 x 1920 pixels at 420 dpi.
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Xdpi = 420, Ydpi = 420 };
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public string PackageName { get; internal set; }

        /// <summary>
        /// Every name but the notification service gives null here, where Android hands back the
        /// matching system service.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            return name == NotificationService ? new NotificationManager() : null;
        }

        /// <summary>
        /// The receiver is never kept or called here, whereas Android would also deliver later
        /// battery changes to it.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (filter.Action != Intent.ActionBatteryChanged)
            {
                return null;
            }
            string[] state = (Environment.GetEnvironmentVariable("CHG_BATTERY") ?? "100,100,3,0").Split(',');
            var battery = new Intent(Intent.ActionBatteryChanged);
            battery.PutExtra(BatteryManager.ExtraLevel, int.Parse(state[0]));
            battery.PutExtra(BatteryManager.ExtraScale, int.Parse(state[1]));
            battery.PutExtra(BatteryManager.ExtraStatus, int.Parse(state[2]));
            battery.PutExtra(BatteryManager.ExtraPlugged, int.Parse(state[3]));
            return battery;
        }

        public PackageManager PackageManager => new PackageManager();

        public Resources Resources => new Resources();

        public void StartActivity(Intent intent)
        {
            TextScreen.Outside("[activity] " + string.Join(" ", new[] { intent.Action, intent.Package, intent.Text }.Where(s => s != null)));
        }

        // Android creates the service and calls OnStartCommand later on the main thread.
        public void StartService(Intent service)
        {
            MainLoop.Post(() =>
            {
                // Each start makes a new instance and passes start id 1 without calling OnCreate;
                // Android keeps one running instance, calls OnCreate first and counts start ids
                // up.
                var instance = (Service)Activator.CreateInstance(service.Component);
                instance.PackageName = PackageName;
                instance.OnStartCommand(service, 0, 1);
            });
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class BroadcastReceiver : Java.Lang.Object
    {
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, int> _extras = new Dictionary<string, int>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        internal string Action { get; private set; }

        internal Type Component { get; }

        public string Package { get; set; }

        internal string Text { get; private set; }

        public Intent SetType(string type)
        {
            return this;
        }

        /// <summary>
        /// The extra's name is ignored and only the last string is kept, unlike Android, which
        /// stores each extra under its key.
        /// </summary>
        public Intent PutExtra(string name, string value)
        {
            Text = value;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            _extras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            int value;
            return _extras.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }

        public int VersionCode { get; internal set; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; internal set; }

        public int HeightPixels { get; internal set; }

        public float Xdpi { get; internal set; }

        public float Ydpi { get; internal set; }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionSettings = "android.settings.SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
    }
}
