using Android.App;
using Android.Content;
using Android.OS;

namespace Challenger.Droid.Services
{
	[Service]
	public class TrainingService : Service
	{
		public override IBinder OnBind(Intent intent)
		{
			// Binding is not supported; the service is only started.
			return null;
		}

		public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
		{
			RegisterForegroundService();
			// Sticky asks the system to recreate the service after killing it, calling this again
			// with a null intent.
			return StartCommandResult.Sticky;
		}

		void RegisterForegroundService()
		{
			// From Android 8 a foreground notification needs a channel; creating it again changes nothing.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				((NotificationManager)GetSystemService(NotificationService)).CreateNotificationChannel(new NotificationChannel("challenger", "Challenger", NotificationImportance.Low));
			}

			// Ongoing keeps the notification from being swiped away while the service runs.
			Notification notification = (Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(this, "challenger") : new Notification.Builder(this))
				.SetContentTitle("Challenger")
				.SetContentText("Challenger is running")
				.SetSmallIcon(Resource.Drawable.cardioCloud)
				.SetOngoing(true)
				.Build();

			// Enlist this instance of the service as a foreground service
			StartForeground(1000, notification);
		}

		// Builds a Notification.Action that instructs the service to stop.
		Notification.Action BuildStopServiceAction()
		{
			var stopServiceIntent = new Intent(this, GetType());
			stopServiceIntent.SetAction("STOP");
			var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);

			var builder = new Notification.Action.Builder(Android.Resource.Drawable.IcMediaPause, "STOP", stopServicePendingIntent);
			return builder.Build();
		}
	}
}
