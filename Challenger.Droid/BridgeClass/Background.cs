using Xamarin.Forms;

namespace Challenger.Droid.BridgeClass
{
    public class Background : IBackground
    {
        /// <summary>
        /// Builds the report on the main thread and hands it to the page waiting for it.
        /// </summary>
        public void CompleteActivity(long trainingId, string mapCapturePath, bool noSocialShare = false)
        {
            Device.BeginInvokeOnMainThread(() => BackgroundHelper.ShowActivityReportMethod(new ActivityReport(trainingId, mapCapturePath, noSocialShare)));
        }
    }
}
