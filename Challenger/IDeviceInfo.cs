/*
 * Contract for platform queries about the app, OS, device model, screen size, network and
 * navigation bar, plus console output and launching another app.
 */
namespace Challenger
{
    public interface IDeviceInfo
    {
        string AppVersion();
        string AppStoreVersion();
        string OSVersion();
        string DeviceModel();
        void ConsoleWrite(string text);
        int GetScreenHeight();
        int GetScreenWidth();
        void LaunchExternalApp(string pkgName);
        /// <summary>
        /// Returns one bool covering both Wi-Fi and LTE, so callers cannot tell them apart.
        /// </summary>
        bool ConnectionIsWifiOrLTE();
        bool HasNavBar();
        double GetScreenInches();
    }
}
