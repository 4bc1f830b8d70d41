/*
 * Android side of the alert interface: shows a Forms alert with a single OK button, and opens the
 * system settings screen or the location-source settings screen.
 */
using Android.App;
using Android.Content;
using Challenger.Interface;

namespace Challenger.Droid.BridgeClass
{
    public class Alert : IAlert
    {
        public void ShowAlert(string title, string message)
        {
            // The alert is marshalled to the main thread, so callers on background threads can use
            // it.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, "OK"));
        }

        public void OpenSettingPage()
        {
            Application.Context.StartActivity(new Intent(Android.Provider.Settings.ActionSettings));
        }

        public void OpenLocationServicesPage()
        {
            Application.Context.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
