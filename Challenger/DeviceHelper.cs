/*
 * Static helpers for a Xamarin.Forms app. They toggle background music through Manager, pick a
 * report scroll height by platform and device model, open the store page, set the screen
 * orientation for the current page, and read the screen size. Platform-specific work goes through
 * the IDeviceInfo dependency service. The orientation logic reads and writes the shared
 * SettingsHelper.CurrentWindowName and SettingsHelper.OrientationIsLocked values, so it should run
 * after the current page name is set.
 */
using System;
using System.Net.Http;
using Plugin.TextToSpeech;
using Xamarin.Auth;
using Xamarin.Forms;
using AudioManager.Audio;
using Rox.Xamarin.Video.Portable.Forms;
namespace Challenger
{
	public class DeviceHelper
	{
		/// <summary>
		/// Plays the backgrounmd audio (one tap play after other tap inverts audio state)
		/// </summary>
		/// <param name="filename">Filename.</param>
		/// <param name="_MusicOn">If set to <c>true</c> music on.</param>
		public static void PlayBgAudio(string filename, ref bool _MusicOn)
		{
			try
			{
				// PlayAudio is async void, so this call returns at its first await and its errors
				// are logged inside it rather than caught here. The caller's flag is then
				// inverted, so the next tap does the opposite action.
				PlayAudio(filename, _MusicOn);
				_MusicOn = !_MusicOn;
			}
			catch (Exception ex)
			{
				// Only the message of the caught exception is carried into the new one.
				throw new Exception(string.Format("Error in 'DeviceHelper.PlayBgAudio()'_{0}", ex.Message));
			}
		}

		public static async void PlayAudio(string filename, bool _MusicOn)
		{
			try
			{
				// A false flag means music is off, so it is started; a true flag stops it.
				if (!_MusicOn)
				{
					await Manager.PlayBackgroundMusic(filename);
				}
				else
				{
					Manager.StopBackgroundMusic();
				}
				_MusicOn = !_MusicOn;
			}
			catch(Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'DeviceHelper.PlayAudio()'_{0}", ex.Message));
			}
		}

		/// <summary>
		/// Gets the height of the report scroll view.
		/// </summary>
		/// <returns>The report scroll view height.</returns>
		/// <param name="alone">Is in multiple view, or alone </param>/
		internal static double GetReportScrollViewHeight(bool alone, bool landscape) {
            // 350 is the result for iOS models whose name has neither "X" nor "Plus".
            double scrollViewHeight = 350;
            // Later checks override earlier ones on Android: for example, alone false and
            // landscape true gives 200 and then 400.
            if (Device.RuntimePlatform == "Android") {
                scrollViewHeight = 300;
                if (!alone)
                    scrollViewHeight = 200;
                if (landscape)
                    scrollViewHeight = 400;
            } else {
                // "X" is tested before "Plus" with a case-sensitive match, so a model name
                // containing both gives 450.
                string dm = DependencyService.Get<IDeviceInfo>().DeviceModel();
                if (dm.Contains("X"))
                {
                    scrollViewHeight = 450;
                }
                else if (dm.Contains("Plus"))
                {
                    scrollViewHeight = 400;
                }
            }
            return scrollViewHeight;
        }

        public static void OpenProVersionInStore()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                string id = "YOUR_APP_STORE_ID";
                // The itms-apps scheme opens the App Store app directly at the given app id.
                Device.OpenUri(new Uri(string.Format("itms-apps://itunes.apple.com/app/id{0}", id)));
            }
            else
            {
                // On every non-iOS platform the platform service is asked to launch the store
                // entry for this package name.
                DependencyService.Get<IDeviceInfo>().LaunchExternalApp("YOUR_ANDROID_PACKAGE_NAME");
            }
        }

        internal static void ManageOrientationForCurrentPage()
        {
            try
            {
                // The lock is cleared on every page except BikePage, so a lock only survives while
                // that page is current.
                if (SettingsHelper.CurrentWindowName != "BikePage")
                {
                    SettingsHelper.OrientationIsLocked = false;
                }
                // iOS only gets the lock reset above; no locking or unlocking is done there.
                if (Device.RuntimePlatform == Device.iOS) {
                    return;
                }

                if (SettingsHelper.OrientationIsLocked)
                {
                    // When locked in landscape, the device stays on whichever landscape side it is
                    // currently on.
                    if (Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape ||
                       Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.LandscapeFlipped)
                    {
                        if (Plugin.DeviceOrientation.CrossDeviceOrientation.Current.CurrentOrientation == Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape)
                        {
                            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Landscape);
                        }
                        else
                        {
                            Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.LandscapeFlipped);
                        }

                        return;
                    }
                }

                // Reached only when locked and not in landscape, so a locked portrait or unknown
                // orientation becomes portrait.
                if (SettingsHelper.OrientationIsLocked)
                {
                    Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
                    return;
                }

                // When unlocked, only these three pages may rotate freely; every other page is
                // held in portrait.
                if (SettingsHelper.CurrentWindowName == "ActivityReport" ||
                    SettingsHelper.CurrentWindowName == "WelcomePage" ||
                    SettingsHelper.CurrentWindowName == "BikePage")
                {
                    Plugin.DeviceOrientation.CrossDeviceOrientation.Current.UnlockOrientation();
                }
                else
                {
                    Plugin.DeviceOrientation.CrossDeviceOrientation.Current.LockOrientation(Plugin.DeviceOrientation.Abstractions.DeviceOrientations.Portrait);
                }
            }
            catch (Exception)
            {
            }
        }

        public static double GetScreenInches() {
            // The value comes entirely from the platform implementation of IDeviceInfo.
            return DependencyService.Get<IDeviceInfo>().GetScreenInches()
;        }
	}
}
