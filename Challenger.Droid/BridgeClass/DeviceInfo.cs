/*
 * Reports the app's version name and version code from the package manager, and the OS release and
 * device model from Build. It also starts another app through its launch intent and estimates the
 * screen diagonal from display metrics.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Challenger.Droid.BridgeClass
{
    public class DeviceInfo : IDeviceInfo
    {
        public string AppVersion()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }

        public string AppStoreVersion()
        {
            // The version code is the integer build number, returned as its decimal text.
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionCode.ToString();
        }

        public string OSVersion()
        {
            return Build.VERSION.Release;
        }

        public string DeviceModel()
        {
            return Build.Model;
        }

        public void LaunchExternalApp(string pkgName)
        {
            // GetLaunchIntentForPackage gives null when the package is not installed or has no
            // launcher activity.
            Application.Context.StartActivity(Application.Context.PackageManager.GetLaunchIntentForPackage(pkgName));
        }

        /// <summary>
        /// A phone without a permanent menu key shows the navigation bar on screen.
        /// </summary>
        public bool HasNavBar()
        {
            return !ViewConfiguration.Get(Application.Context).HasPermanentMenuKey;
        }

        public double GetScreenInches()
        {
            var metrics = Application.Context.Resources.DisplayMetrics;
            // Pixels divided by physical dots per inch along each axis give inches. For example,
            // 1080 px at 400 dpi is 2.7 in.
            double width = metrics.WidthPixels / metrics.Xdpi;
            double height = metrics.HeightPixels / metrics.Ydpi;
            // Pythagoras gives the diagonal. With a height of 1920/400 = 4.8 in, sqrt(2.7² + 4.8²)
            // ≈ 5.51 in.
            return Math.Sqrt(width * width + height * height);
        }

        public void ConsoleWrite(string text)
        {
            throw new NotImplementedException();
        }

        public int GetScreenHeight()
        {
            throw new NotImplementedException();
        }

        public int GetScreenWidth()
        {
            throw new NotImplementedException();
        }

        public bool ConnectionIsWifiOrLTE()
        {
            throw new NotImplementedException();
        }
    }
}
