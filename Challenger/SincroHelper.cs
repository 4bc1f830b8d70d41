/*
 * Uploads locally stored data to a remote service and updates the local sync state. SyncAll drives
 * one pass: it starts GPS listening, then sends users, purchases, completed-training counters,
 * trainings, offline training stats and login logs in that order. It moves the progress dialog
 * from 5 to 100 and finally sends the application logs. Each upload step catches and logs its own
 * errors, so a failure in one step does not stop the next, and the static Skip flag shared by the
 * upload loops stops or skips the remaining work. Server calls go through the IService dependency,
 * and results are recorded through DatabaseHelper.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Challenger.Resources;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Challenger
{
    public class SincroHelper
    {
        /// <summary>
        /// Shared by the upload methods; when set, their loops stop and pending trainings are
        /// marked skipped. SyncAll resets it to false when it finishes.
        /// </summary>
        public static bool Skip;

        /// <summary>
        /// SyncAll waits for it, so listening has started before its finally block stops it.
        /// </summary>
        public static async Task initGPS(IGeolocator loc, LocationHelper myLoc)
        {
            // After this method has saved "1", the condition below no longer starts listening
            // while permission is still missing, so the unrequested-permission path runs only
            // once.
            var requested = DatabaseHelper.GetSetting("GPSPermissionsRequested");
            if (!loc.IsListening && Xamarin.Forms.DependencyService.Get<ILocalize>().LocationServicesEnabled())
            {
                // Listening starts when permission is granted, or when it is not granted and has
                // not been requested yet; the setting is written either way, even if starting fails.
                if (((!Xamarin.Forms.DependencyService.Get<ILocalize>().CheckLocalizationPermission()) && (requested == null || requested.ToLower().Equals("false"))) || Xamarin.Forms.DependencyService.Get<ILocalize>().CheckLocalizationPermission())
                {
                    try
                    {
                        // Allows background updates with no deferral and no automatic pausing,
                        // using the interval and distance configured on myLoc.
                        await loc.StartListeningAsync(
                              TimeSpan.FromMilliseconds(myLoc.Timeout),
                              myLoc.MinDistance,
                              false,
                              new ListenerSettings
                              {
                                  ActivityType = ActivityType.Other,
                                  AllowBackgroundUpdates = true,
                                  DeferLocationUpdates = false,
                                  DeferralDistanceMeters = 0,
                                  DeferralTime = TimeSpan.FromMilliseconds(1),
                                  ListenForSignificantChanges = false,
                                  PauseLocationUpdatesAutomatically = false
                              }
                             );

                        var setting = new Dictionary<string, string>();
                        setting.Add("GPSPermissionsRequested", "1");
                        DatabaseHelper.SaveSettings(setting);
                    }
                    catch (Exception)
                    {
                        var setting = new Dictionary<string, string>();
                        setting.Add("GPSPermissionsRequested", "1");
                        DatabaseHelper.SaveSettings(setting);
                    }
                }
            }
        }

        /// <summary>
        /// Stops listening only when the locator exists and is listening.
        /// </summary>
        private static void stopGPS(IGeolocator loc)
        {
            if (loc != null)
            {
                if (loc.IsListening)
                {
                    loc.StopListeningAsync();
                }
            }
        }
        #region ONLINE
        /// <summary>
        /// Blocks the calling thread until GPS initialization and every upload step have finished.
        /// dlg may be null, and every dialog update is guarded for that case.
        /// </summary>
        public static void SyncAll(ref LoaderPopupPage dlg)
        {
            IGeolocator loc;
            // The new LocationHelper supplies the interval and distance settings, and its locator
            // is the shared CrossGeolocator instance, so stopGPS in the finally block stops that
            // same listener.
            LocationHelper myLoc = new LocationHelper();
            loc = myLoc.GetLocator();
            try
            {
                //init gps
                initGPS(loc, myLoc).Wait();

                if (dlg != null)
                {
                    dlg.UpdateProgress(5);
                }

                //upload users
                UploadUser(ref dlg);

                //upload purchases
                UploadPurchases(ref dlg);
                // Sent after purchases and before trainings; this step does not check Skip.
                uploadCompletedTrainingsCounter();

                //upload trainings
                UploadAllTrainingsInfo(ref dlg);
                UploadTrainingStats(ref dlg);
                UploadLoginLog(ref dlg);

                if (dlg != null)
                {
                    dlg.UpdateProgress(100);
                }
                // Progress is hidden before the application log upload, which shows its own
                // loading indicator.
                LayoutHelper.ShowProgress(ref dlg, false);

                //upload logs
                UploadLog();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.SyncAll()':{ex.Message}");
            }
            finally
            {
                // Runs whether or not an upload failed, so listening started in initGPS is stopped
                // even after an error.
                stopGPS(loc);

                // Clearing Skip here limits a cancellation to the current sync pass.
                Skip = false;

                SettingsHelper.IsSync = false;

                LayoutHelper.ShowProgress(ref dlg, false);

                var user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
                if (user != null && String.IsNullOrEmpty(user.Info))
                {
                    // StartTimer runs showInfoPopupRequest after one second, and because that
                    // method returns false it fires only once.
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), showInfoPopupRequest);
                }
            }
        }

        /// <summary>
        /// Sends the statistics of trainings recorded in Offline mode, together with their points
        /// and the user's total weight truncated to an int. A positive return is the server id: it
        /// is stored on the training and the stat's sync flag is cleared. Otherwise the stat stays
        /// pending for the next pass.
        /// </summary>
        private static void UploadTrainingStats(ref LoaderPopupPage dlg)
        {
            try
            {
                var statToUpload = DatabaseHelper.GetOfflineTrainingStatsToUpload();
                if (statToUpload != null && statToUpload.Count > 0)
                {
                    foreach (var stat in statToUpload)
                    {
                        var training = DatabaseHelper.GetTrainingByLocalId(stat.TrainingId);
                        if (training != null && training.TrainingMode == "Offline")
                        {
                            var data = DatabaseHelper.GetPointsForTraining(training.Id);
                            if (data != null)
                            {
                                var userWeight = (int)DatabaseHelper.GetTotalWeight();
                                int result = Xamarin.Forms.DependencyService.Get<IService>().SaveTrainingForOfflineMode(training, data, userWeight);

                                if (result > 0)
                                {
                                    DatabaseHelper.UpdateTrainingServerId(training, result);
                                    DatabaseHelper.UpdateTrainingStatSyncState(stat.Id, false);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadTrainingStats()':{ex.Message}");
            }

        }

        /// <summary>
        /// Returning false ends the Device.StartTimer repetition after this single call.
        /// </summary>
        static bool showInfoPopupRequest()
        {
            PopupNavigation.PushAsync(new InfoPopupPage());
            return false;
        }

        #region POINTS

        /// <summary>
        /// Sends each pending training with its points and statistics, generating a stat from the
        /// training when none is stored. When Skip is set, each remaining training is marked
        /// skipped and the loop continues without sending. Only when the service reports
        /// trainingSynked are the training and its stat marked as synced, so failed trainings are
        /// sent again on the next pass.
        /// </summary>
        public static void UploadAllTrainingsInfo(ref LoaderPopupPage dlg)
        {
            try
            {
                var trainings = DatabaseHelper.GetTrainingsToUpload(false);
                foreach (var training in trainings)
                {
                    if (Skip)
                    {
                        DatabaseHelper.SetTrainingAsSkipped(training.Id);
                        continue;
                    }

                    if (dlg != null)
                    {
                        dlg.SetInfo($"{AppResources.UploadingTraining} {training.StartOn.ToString("g")}");
                    }

                    var trPoints = DatabaseHelper.GetPointsForTraining(training.Id);
                    var stat = DatabaseHelper.GetTrainingStatByLocalId(training.Id);
                    if (stat == null)
                    {
                        stat = TrainingHelper.GenerateTrainingStat(training);
                    }

                    bool trainingSynked = false;
                    Xamarin.Forms.DependencyService.Get<IService>().SaveTrainingWS(training, stat, trPoints, out trainingSynked);
                    if (trainingSynked)
                    {
                        DatabaseHelper.SetTrainingAsSynked(training);
                        DatabaseHelper.UpdateTrainingStatSyncState(stat.Id, false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadAllTrainingsInfo()':{ex.Message}");
            }
        }

        /// <summary>
        /// Sends pending points in batches of 10 and marks each batch synced after sending it. A
        /// batch is flushed when the 11th point arrives and the remainder after the loop, so 23
        /// points go out as 10, 10 and 3. limit is passed to the query, and IncomingUpload uses 0.
        /// </summary>
        public static void UploadTrainingPoints(ref LoaderPopupPage dlg, bool backgroundMode = false, int limit = 0)
        {
            try
            {
                int rowConter = 0;
                List<TrainingPoint> pointsToSend = new List<TrainingPoint>();
                List<TrainingPoint> ALLpointsToSend = DatabaseHelper.GetTrainingPointsToUpload(limit);
                int lenght = ALLpointsToSend.Count;
                long recId = 0;

                for (int i = 0; i < lenght; i++)
                {
                    var point = ALLpointsToSend[i];
                    if (Skip)
                    {
                        // On Skip, the current point's training is marked skipped and the loop
                        // ends, but points already collected are still flushed below.
                        DatabaseHelper.SetTrainingAsSkipped(point.TrainingId);
                        break;
                    }

                    // The dialog text changes only when the training id differs from the previous
                    // point's, so consecutive points of one training update it once.
                    if (point.TrainingId != recId)
                    {
                        recId = point.TrainingId;
                        var trData = DatabaseHelper.GetTrainingByLocalId(point.TrainingId);
                        if (trData != null && dlg != null)
                        {
                            dlg.SetInfo($"{AppResources.UploadingTraining} {trData.StartOn.ToString("g")}");
                        }
                    }

                    var serverTrainingId = Convert.ToInt32(point.TrainingIdFromServer);


                    if (rowConter == 10)
                    {
                        //save list on server
                        Xamarin.Forms.DependencyService.Get<IService>().SaveTrainingPoints(pointsToSend);
                        DatabaseHelper.SetPointsAsSynked(pointsToSend);
                        rowConter = 0;
                        pointsToSend.Clear();
                    }

                    pointsToSend.Add(ALLpointsToSend[i]);
                    rowConter++;

                    //notify progressbar
                    int result = (i * 100) / lenght;

                    if (result > 5)
                    {
                        if (dlg != null)
                        {
                            dlg.UpdateProgress(result);
                        }
                    }
                }

                // Flushes the last partial batch, including one left when Skip ended the loop
                // early.
                if (rowConter > 0)
                {
                    Xamarin.Forms.DependencyService.Get<IService>().SaveTrainingPoints(pointsToSend);
                    DatabaseHelper.SetPointsAsSynked(pointsToSend);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadTrainingPoints()':{ex.Message}");
            }
        }
        #endregion
        #region LOGS

        /// <summary>
        /// Sends application logs in batches of 10 with the same flush rule as the point upload,
        /// deleting each batch locally once it is sent. The loading indicator stays visible for the
        /// whole loop and is hidden in finally, even after an error.
        /// </summary>
        public static void UploadLog()
        {
            try
            {
                int rowConter = 0;
                List<Log> logToSend = new List<Log>();
                List<Log> ALLLog = DatabaseHelper.LogsToUpload();
                int lenght = ALLLog.Count;
                LayoutHelper.ShowLoading(true);
                for (int i = 0; i < lenght; i++)
                {
                    var log = ALLLog[i];
                    if (Skip)
                    {
                        break;
                    }

                    if (rowConter == 10)
                    {
                        //save list on server
                        Xamarin.Forms.DependencyService.Get<IService>().SaveLogs(logToSend);
                        DatabaseHelper.DeleteLogs(logToSend);
                        rowConter = 0;
                        logToSend.Clear();
                    }

                    logToSend.Add(ALLLog[i]);
                    rowConter++;
                }

                if (rowConter > 0)
                {
                    Xamarin.Forms.DependencyService.Get<IService>().SaveLogs(logToSend);
                    DatabaseHelper.DeleteLogs(logToSend);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadLog()':{ex.Message}");
            }
            finally
            {
                LayoutHelper.ShowLoading(false);
            }
        }

        /// <summary>
        /// Sends login logs in batches of 10 and deletes each batch locally after sending it; Skip
        /// stops the loop, but the batch already collected is still sent.
        /// </summary>
        public static void UploadLoginLog(ref LoaderPopupPage dlg, bool backgroundMode = false)
        {
            try
            {

                int rowConter = 0;
                List<LoginLog> logToSend = new List<LoginLog>();
                List<LoginLog> ALLLog = DatabaseHelper.LoginLogsToUpload();
                int lenght = ALLLog.Count;
                if (lenght > 0 && dlg != null)
                {
                    dlg.SetInfo(AppResources.UploadingLog);
                }
                for (int i = 0; i < lenght; i++)
                {
                    var log = ALLLog[i];
                    if (Skip)
                    {
                        break;
                    }

                    if (rowConter == 10)
                    {
                        //save list on server
                        Xamarin.Forms.DependencyService.Get<IService>().SaveLoginLogs(logToSend);
                        DatabaseHelper.DeleteLoginLogs(logToSend);
                        rowConter = 0;
                        logToSend.Clear();
                    }

                    logToSend.Add(ALLLog[i]);
                    rowConter++;
                }

                if (rowConter > 0)
                {
                    Xamarin.Forms.DependencyService.Get<IService>().SaveLoginLogs(logToSend);
                    DatabaseHelper.DeleteLoginLogs(logToSend);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadLoginLog()':{ex.Message}");
            }
        }
        #endregion
        #region PURCHASES H
        /// <summary>
        /// Sends each pending purchase on its own and, when the service returns true, records it
        /// through SetUserAsSynked; Skip stops the loop.
        /// </summary>
        public static void UploadPurchases(ref LoaderPopupPage dlg, bool backgroundMode = false)
        {
            try
            {
                var purchases = DatabaseHelper.GetPurchasesToUpload();
                if (purchases.Count > 0 && dlg != null)
                {
                    dlg.SetInfo(AppResources.UploadingUser);
                }

                foreach (var purchase in purchases)
                {
                    if (Skip)
                    {
                        break;
                    }

                    var OK = Xamarin.Forms.DependencyService.Get<IService>().UploadPurchases(purchase);
                    if (OK)
                    {
                        DatabaseHelper.SetUserAsSynked(purchase);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadPurchases()':{ex.Message}");
            }
        }

        /// <summary>
        /// Sends the completed-training counter for each user the query returns; nothing is marked
        /// locally here and Skip is not checked.
        /// </summary>
        private static void uploadCompletedTrainingsCounter(bool backgroundMode = false)
        {
            try
            {
                var usersToUpload = DatabaseHelper.GetUsersToUploadForCounter();

                foreach (var user in usersToUpload)
                {
                    Xamarin.Forms.DependencyService.Get<IService>().SaveCompletedTrainingsCounter(user);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'uploadCompletedTrainingsCounter()':{ex.Message}");
            }
        }

        #endregion PURCHASES
        /// <summary>
        /// Saves each pending user on the server and stores the returned server id on the local
        /// user, whatever value is returned.
        /// </summary>
        public static void UploadUser(ref LoaderPopupPage dlg, bool backgroundMode = false)
        {
            try
            {
                var usersToUpload = DatabaseHelper.GetUsersToUpload();
                if (usersToUpload.Count > 0 && dlg != null)
                {
                    dlg.SetInfo(AppResources.UploadingUser);
                }
                foreach (var user in usersToUpload)
                {
                    if (Skip)
                    {
                        break;
                    }

                    var serverUserIdFK = Xamarin.Forms.DependencyService.Get<IService>().SaveUser(user);

                    DatabaseHelper.SetServerOidToUser(user.Id, serverUserIdFK);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.UploadUser()':{ex.Message}");
            }
        }
        #endregion ONLINE
        /// <summary>
        /// Reports whether any trainings, points, users, purchases or offline training stats are
        /// waiting, stopping at the first category that is not empty. Logs and login logs are not
        /// checked. An error returns true, so a failed check counts as pending work.
        /// </summary>
        internal static bool IncomingUpload()
        {
            try
            {
                //Trainings
                var data = DatabaseHelper.GetTrainingsToUpload(false);
                if (data.Count > 0)
                {
                    return true;
                }

                //Points
                var pointsToUpload = DatabaseHelper.GetTrainingPointsToUpload(0);
                if (pointsToUpload.Count > 0)
                {
                    return true;
                }

                var usersToUpload = DatabaseHelper.GetUsersToUpload();
                if (usersToUpload.Count > 0)
                {
                    return true;
                }

                var purchasesToUpload = DatabaseHelper.GetPurchasesToUpload();
                if (purchasesToUpload.Count > 0)
                {
                    return true;
                }

                var offlineTrainingStatsToUpload = DatabaseHelper.GetOfflineTrainingStatsToUpload();
                if (offlineTrainingStatsToUpload.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.IncomingUpload()':{ex.Message}");
                return true;
            }
        }

        /// <summary>
        /// Asks the server for the banner flag only while the local setting parses to 0, which
        /// includes a missing or unparseable value. Once the server answers true, "1" is saved and
        /// later calls skip the server request.
        /// </summary>
        internal static void CheckUpdateFromServer()
        {
            try
            {
                int dontShowChampionsTour19Banner;
                int.TryParse(DatabaseHelper.GetSetting("DontShowChampionsTour19Banner"), out dontShowChampionsTour19Banner);
                if (dontShowChampionsTour19Banner == 0 && Xamarin.Forms.DependencyService.Get<IService>().DontShowChampionsTour19BannerFlag())
                {
                    // aggiorna flag locale
                    var setting = new Dictionary<string, string>();
                    setting.Add("DontShowChampionsTour19Banner", "1");
                    DatabaseHelper.SaveSettings(setting);
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog($"Error in 'SincroHelper.CheckUpdateFromServer()':{ex.Message}");
            }
        }
    }

}
