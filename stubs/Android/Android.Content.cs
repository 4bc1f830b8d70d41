// Stand-in for Mono.Android's Android.Content: Context, Intent and IntentFilter as 002 uses them.
// RegisterReceiver answers the sticky battery broadcast with a plain battery: full, discharging, unplugged.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (filter.Action != Intent.ActionBatteryChanged)
            {
                return null;
            }
            var battery = new Intent(Intent.ActionBatteryChanged);
            battery.PutExtra(BatteryManager.ExtraLevel, 100);
            battery.PutExtra(BatteryManager.ExtraScale, 100);
            battery.PutExtra(BatteryManager.ExtraStatus, (int)BatteryStatus.Discharging);
            battery.PutExtra(BatteryManager.ExtraPlugged, 0);
            return battery;
        }

        // Android creates the service and calls OnStartCommand later on the main thread.
        public void StartService(Intent service)
        {
            MainLoop.Post(() =>
            {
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
