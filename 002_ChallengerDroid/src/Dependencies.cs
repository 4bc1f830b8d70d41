using Xamarin.Forms;

// The platform classes DependencyService hands to the shared code.
[assembly: Dependency(typeof(Challenger.Droid.ServiceCall))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.BatteryInfo))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.SQLiteAndroid))]
[assembly: Dependency(typeof(Challenger.Droid.BridgeClass.Localize))]
