/*
 * Writes diagnostic text to a local SQLite log table. Each entry is stamped with the local time,
 * app and store versions, device model and OS version from the platform IDeviceInfo service, plus
 * the logged-in user's email. WriteLog only gathers these values; DatabaseHelper.SaveLog stores
 * them.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace Challenger
{
    public class Log
    {
        /// <summary>
        /// SQLite assigns Id on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public DateTime DateTime { get; set; }
        public string Text { get; set; }
        public string UserEmail { get; set; }
        public string AppVersion { get; set; }
        public string AppStoreVersion { get; set; }
        public string OSVersion { get; set; }
        public string DeviceModel { get; set; }
    }

    public class LogHelper
    {
        public static void WriteLog(string text)
        {
            // Any failure is swallowed, including a missing IDeviceInfo implementation or a save
            // error, so logging never throws into callers such as InAppPurchase's error handlers.
            try
            {
                DateTime dateTime = DateTime.Now;
                var device = DependencyService.Get<IDeviceInfo>();

                string appversion = device.AppVersion();
                string StoreVersion = device.AppStoreVersion();
                string model = device.DeviceModel();
                string os = device.OSVersion();
                string email = SettingsHelper.LoggedUserEmail;

                DatabaseHelper.SaveLog(text, 
                    dateTime, 
                    appversion, 
                    StoreVersion, 
                    model, 
                    os, 
                    email);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
