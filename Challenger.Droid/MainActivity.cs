/*
 * Starts Xamarin.Forms, subscribes PushHelper's handlers to token refresh, received and opened
 * push events before LoadApplication creates App, then starts TrainingService.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Challenger.Droid.Services;
using Challenger.Helper;
using Plugin.PushNotification;

namespace Challenger.Droid
{
    [Activity(Label = "Challenger", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Subscribing before LoadApplication lets push events that arrive while the shared App
            // starts up reach PushHelper.
            CrossPushNotification.Current.OnTokenRefresh += PushHelper.TokenRefreshed;
            CrossPushNotification.Current.OnNotificationReceived += PushHelper.NotificationReceived;
            CrossPushNotification.Current.OnNotificationOpened += PushHelper.NotificationOpened;

            LoadApplication(new App());

            StartService(new Intent(this, typeof(TrainingService)));
        }
    }
}
