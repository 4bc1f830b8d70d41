using Xamarin.Forms;

// The platform classes DependencyService hands to the shared code.
[assembly: Dependency(typeof(Challenger.Droid.ServiceCall))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.BatteryInfo))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.SQLiteAndroid))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Localize))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.DeviceInfo))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Security))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Audio))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.AppRating))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Alert))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Background))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Screenshot))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Share))]
