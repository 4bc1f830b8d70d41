// Stand-in for Mono.Android's Android.OS: IBinder, Bundle, the battery names BatteryInfo reads, and Build, which
// answers with this machine: model "Mono", release the host system's version; its API level is 28, the app's target.
namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public static class Build
    {
        public static string Model => "Mono";

        public static class VERSION
        {
            public static string Release => System.Environment.OSVersion.Version.ToString();

            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28
    }

    public enum BatteryStatus
    {
        Unknown = 1,
        Charging = 2,
        Discharging = 3,
        NotCharging = 4,
        Full = 5
    }

    public enum BatteryPlugged
    {
        Ac = 1,
        Usb = 2,
        Wireless = 4
    }

    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
        public const string ExtraPlugged = "plugged";
    }
}
