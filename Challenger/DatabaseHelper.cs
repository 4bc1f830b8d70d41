/*
 * Stores and reads the app's local SQLite data through sqlite-net: users, trainings with their GPS
 * points and stats, a single-row settings table, and logs. Records changed locally get ToSync or
 * ToSynk set to true. The ...ToUpload queries pick those records up, and the Set...AsSynked and
 * SetServerOid... methods clear the flags and store the ids the server assigned. Every method gets
 * its own connection from getDBInstance and closes and disposes it in a finally block, so a helper
 * called from inside another method opens a second, short-lived connection. CreateFakeTraining
 * shows the order a recorded training goes through: CreateMyTraining, SetTrainingStartOn, repeated
 * point inserts, StopTraining and finally the totals written to the training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Challenger.NonPersistent;

namespace Challenger
{
    /// <summary>
    /// Mostly static helpers. An instance is only needed for DownloadTraining, whose private steps
    /// fill the three public fields below with the training, its stat and its points.
    /// </summary>
    public class DatabaseHelper
    {
        /// <summary>
        /// Set by downloadTrainingRun when the training is found locally or fetched. It stays null
        /// until DownloadTraining has run.
        /// </summary>
        public Training TrainingRun;
        /// <summary>
        /// Set by downloadTrainingStat to the first stat row found locally or the one downloaded.
        /// </summary>
        public TrainingStat TrainingStat;
        /// <summary>
        /// Replaced with a fresh list by downloadTrainingPoint. Local points arrive ordered by
        /// SavedOn, and the list may be empty when nothing was stored or downloaded.
        /// </summary>
        public List<TrainingPoint> TrainingPoint;

        /// <summary>
        /// Sets the Champions flag on the logged-in user and marks the row ToSync, so
        /// GetPurchasesToUpload picks it up. It returns silently when the database is busy or the
        /// user is missing; any other failure is rethrown with the method name prefixed to the
        /// message.
        /// </summary>
        internal static void UpdateUserChampions19Flag(bool flag)
        {
            var connection = getDBInstance();
            try
            {
                // getDBInstance returns null only when the database reported busy. The update is
                // then skipped, and the finally block has nothing to close.
                if (connection == null)
                    return;

                // GetUserById reads through its own connection and closes it before returning. The
                // loaded object is then written back through this method's connection.
                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.RegisteredForChampionsTour19 = flag;
                // Any change made through the UpdateUser... methods sets ToSync, which is the only
                // thing GetPurchasesToUpload filters on.
                u.ToSync = true;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message starts with the method name
                // followed by the inner message.
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserChampions19Flag()':{0}", ex.Message));
            }
            finally
            {
                // Runs on every path, including the early returns, so the connection opened at the
                // top is closed exactly once. The null check covers the busy case.
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies the whole registration form into the logged-in user in one update: name, billing
        /// fields, federation card, medical certificate bytes, party size, discount and buffet
        /// choice. It always sets RegisteredForChampionsTour19 to true; only
        /// UpdateUserChampions19Flag and SetChampionsTour19Flag can set it back to false.
        /// </summary>
        internal static void SetChampionsTourInfo(bool isDiscounted, int registeredForBuffet, string federationCardNumber, byte[] medicalCertificate, int numberOfPeople, string cap, string firstName, string lastName, string city, string province, string street, string houseNumber, string codFiscale)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.FirstName = firstName;
                u.LastName = lastName;

                // Terms and privacy acceptance are stamped only the first time. A second
                // registration therefore keeps the original acceptance dates.
                if (!u.ChampionsTermsAccepted)
                {
                    u.ChampionsTermsAcceptDate = DateTime.Now;
                    u.ChampionsTermsAccepted = true;
                    u.ChampionsPrivacyTermsAcceptDate = DateTime.Now;
                    u.ChampionsPrivacyTermsAccepted = true;
                }
                    

                u.RegisteredForChampionsTour19 = true;
                u.NumberOfPeopleChampionsTour19 = numberOfPeople;
                u.BillingInfoCity = city;
                u.BillingInfoCAP = cap;
                u.BillingInfoProvince = province;
                u.BillingInfoStreet = street;
                u.BillingInfoHouseNumber = houseNumber;
                u.BillingInfoCodiceFiscale = codFiscale;
                u.FederationCardNumber = federationCardNumber;
                // The byte array is stored as given, so passing null replaces an earlier
                // certificate with null.
                u.MedicalCertificate = medicalCertificate;
                u.ChampionsTourDiscounted = isDiscounted;
                u.RegisteredToChampionsBuffet = registeredForBuffet;
                // One update writes all these columns together, so the sync flag and the form data
                // are saved together or not at all.
                u.ToSync = true;

                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetBillingInfo()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

      
        /// <summary>
        /// Changes only the party size on the logged-in user and flags the row for sync. No other
        /// registration field is touched.
        /// </summary>
        internal static void SetNumberOfPeopleChampions19(int numberOfPeople)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;


                u.NumberOfPeopleChampionsTour19 = numberOfPeople;
                u.ToSync = true;

                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetNumberOfPeopleChampions19()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores a token on the logged-in user. Errors are rethrown wrapped; a busy database or
        /// missing user skips the write.
        /// </summary>
        internal static void UpdateUserToken(string token)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                // Writing only when the value differs avoids flagging the user for sync on every
                // repeated call with the same token. A stored null counts as different.
                if (u.Token == null || !u.Token.Equals(token))
                {
                    u.Token = token;
                    u.ToSync = true;
                    connection.Update(u);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserToken()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }

        }

        /// <summary>
        /// Single source of connections for the whole class. A null result means the database was
        /// busy, and each caller decides whether to skip its work or return a default.
        /// </summary>
        private static SQLite.SQLiteConnection getDBInstance()
        {
            try
            {
                // Each call asks the platform ISQLite service for a fresh connection. The caller
                // owns it and must Close and Dispose it, as every method here does.
                return Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            }
            catch (Exception ex)
            {
                // The test is on the exception text, in any letter case. Any message without
                // "busy" is rethrown with this method's name.
                if (ex.Message.ToLower().Contains("busy"))
                    return null;
                else
                    throw new Exception(string.Format("Error in 'DatabaseHelper.getDBInstance()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes the default settings only when the Settings table has no row yet. Errors are
        /// rethrown wrapped.
        /// </summary>
        internal static void SaveDefaultSettings()
        {
            SQLite.SQLiteConnection connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                // Settings is used as a single row with one column per key. An empty result means
                // that row was never written, which is the only case where defaults are applied;
                // an existing row is left alone even if some columns are empty.
                List<Settings> settings = connection.Query<Settings>(string.Format("SELECT {0} FROM Settings", "ReportDistanceFrequency"));
                if (settings == null || settings.Count == 0)
                {
                    // Keys must match Settings columns, because SaveSettings puts each key into
                    // the SQL as a column name. All values are strings written as parameters.
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("ReportDistanceFrequency", "1");
                    dictionary.Add("Miles", "0");
                    dictionary.Add("Minutes", "0");
                    dictionary.Add("Km", "0.5");
                    dictionary.Add("VocalType", "Km");


                    dictionary.Add("MinutesB", "0");
                    dictionary.Add("KmB", "5");
                    dictionary.Add("VocalTypeB", "Km");

                    dictionary.Add("AutoMapPause", "5");
                    dictionary.Add("AutoMapPauseStart", "30");
                    dictionary.Add("AutoMapPauseStartBike", "1");
                    dictionary.Add("XY", "0.8");
                    dictionary.Add("Z", "1.01");
                    dictionary.Add("Timeout", "3");

                    dictionary.Add("Pallino2ON", "25");
                    dictionary.Add("Pallino3ON", "50");
                    dictionary.Add("Pallino4ON", "75");
                    dictionary.Add("Pallino5ON", "100");
                    dictionary.Add("Pallino6ON", "125");
                    dictionary.Add("BpmCoeff", "220");

                    // SaveSettings inserts the row for the first key and updates that row for
                    // every later key, so the whole dictionary ends up in one row.
                    SaveSettings(dictionary);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SaveDefaultSettings()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the body weight on the logged-in user and flags the row for sync.
        /// CreateMyTraining copies this value into each new training's UserWeight.
        /// </summary>
        internal static void UpdateUserWeight(double w)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.Weight = w;
                u.ToSync = true;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserWeight()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the date of birth and flags the user for sync. GetUserEta derives its value from
        /// this date only while the cached "Eta" setting is zero.
        /// </summary>
        internal static void UpdateUserDateOfBirth(DateTime date)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.DateOfBirth = date;
                u.ToSync = true;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserDateOfBirth()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets ToSync on one stat row found by the stat's own Id, not by training id.
        /// GetOfflineTrainingStatsToUpload selects the rows where this flag is true.
        /// </summary>
        internal static void UpdateTrainingStatSyncState(long trainingStatId, bool syncState)
        {
            var connection = getDBInstance();
            try
            {
                // The stat is loaded through a separate connection before the null check, so it is
                // read even when this connection came back null.
                TrainingStat ts = GetLocalTrainingStat(trainingStatId);
                if (connection == null || ts == null)
                    return;

                ts.ToSync = syncState;
                connection.Update(ts);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateTrainingStatSyncState()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Records now as the user's last rating date. Unlike most user updates it does not set
        /// ToSync, and errors are shown in an alert and logged instead of thrown.
        /// </summary>
        internal static void UpdateLastRatingDate(long loggedUserId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(loggedUserId);

                if (u == null)
                    return;

                u.LastRatingDate = DateTime.Now;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                // The alert is shown before the log write, and neither rethrows, so the caller
                // continues normally after a failure.
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'DatabaseHelper.UpdateLastRatingDate()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.UpdateLastRatingDate()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Answers from the locally stored Purchases string, which UpdateUserPurchases writes as
        /// semicolon-separated product ids. The test is a substring match over that whole string.
        /// It returns false when the database is busy, the user is missing or nothing has been
        /// bought.
        /// </summary>
        internal static bool ItemIsPurchased(string productId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return false;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return false;

                if (!string.IsNullOrEmpty(u.Purchases) && u.Purchases.Contains(productId))
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.ItemIsPurchased()':{0}", ex.Message));

            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one LoginLog row for the user, with app and device details from the IDeviceInfo
        /// platform service. LoginLogsToUpload returns these rows and DeleteLoginLogs removes them.
        /// Errors are only logged, so a failed log never interrupts a login.
        /// </summary>
        public static void AddLoginLog(long userId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(userId);
                if (u == null)
                    return;

                // Each value comes from a separate call to the same DependencyService lookup.
                string AppVersion = Xamarin.Forms.DependencyService.Get<IDeviceInfo>().AppVersion();
                string AppStoreVersion = Xamarin.Forms.DependencyService.Get<IDeviceInfo>().AppStoreVersion();
                string DeviceModel = Xamarin.Forms.DependencyService.Get<IDeviceInfo>().DeviceModel();
                string OSVersion = Xamarin.Forms.DependencyService.Get<IDeviceInfo>().OSVersion();


                // ChgVersion is always the literal "Free". The user name is copied so the row can
                // be read without the User table.
                LoginLog ll = new LoginLog()
                {
                    AppStoreVersion = AppStoreVersion,
                    AppVersion = AppVersion,
                    ChgVersion = "Free",
                    DateTime = DateTime.Now,
                    DeviceModel = DeviceModel,
                    OSVersion = OSVersion,
                    UserId = userId,
                    Username = u.UserName
                };

                connection.Insert(ll);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'AddLoginLog()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Always returns false; the user id is not consulted.
        /// </summary>
        public static bool IsTrialExpired(long loggedUserId)
        {
            return false;
        }

        /// <summary>
        /// Creates all seven tables. sqlite-net's CreateTable leaves existing rows alone and adds
        /// any column the mapped class has gained, so calling it on every start keeps the schema in
        /// step with the classes.
        /// </summary>
        public static void CreateDatabase()
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                connection.CreateTable<User>();
                connection.CreateTable<Training>();
                connection.CreateTable<TrainingPoint>();
                connection.CreateTable<TrainingStat>();
                connection.CreateTable<Settings>();
                connection.CreateTable<Log>();
                connection.CreateTable<LoginLog>();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.CreateDatabase()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes the given logs by reading each one again by Id on this connection and deleting
        /// that row. A failure stops the loop, leaving later items in place, and is rethrown
        /// wrapped.
        /// </summary>
        internal static void DeleteLogs(List<Log> tmpList)
        {
            var connection = getDBInstance();
            try
            {

                foreach (var item in tmpList)
                {
                    Log log = connection.Get<Log>(item.Id);
                    if (log != null)
                        connection.Delete(log);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.DeleteLogs()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Same pattern as DeleteLogs for LoginLog rows: each item is read again by Id and deleted.
        /// The first failure ends the loop and is rethrown wrapped.
        /// </summary>
        internal static void DeleteLoginLogs(List<LoginLog> tmpList)
        {
            var connection = getDBInstance();
            try
            {

                foreach (var item in tmpList)
                {
                    LoginLog log = connection.Get<LoginLog>(item.Id);
                    if (log != null)
                        connection.Delete(log);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.DeleteLoginLogs()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every Log row. Nothing marks a row as sent, so the same rows come back until
        /// DeleteLogs removes them.
        /// </summary>
        internal static List<Log> LogsToUpload()
        {
            var connection = getDBInstance();
            try
            {

                var list = connection.Query<Log>(string.Format("SELECT * FROM Log"));

                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.LogsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every LoginLog row; rows stay until DeleteLoginLogs removes them.
        /// </summary>
        internal static List<LoginLog> LoginLogsToUpload()
        {
            var connection = getDBInstance();
            try
            {

                var list = connection.Query<LoginLog>(string.Format("SELECT * FROM LoginLog"));

                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.LoginLogsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Users whose IdFromServer is still 0, meaning no server id has been stored for them yet;
        /// SetServerOidToUser fills it in. Failures are logged and yield an empty list instead of
        /// an exception.
        /// </summary>
        internal static List<User> GetUsersToUpload()
        {
            var connection = getDBInstance();
            try
            {
                var list = connection.Query<User>("SELECT * FROM User WHERE IdFromServer = 0");

                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetUsersToUpload()':{0}", ex.Message));
                return new List<User>();
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();

                }
            }
        }

        /// <summary>
        /// Stats whose ToSync flag is set. The flag is changed only through
        /// UpdateTrainingStatSyncState here.
        /// </summary>
        internal static List<TrainingStat> GetOfflineTrainingStatsToUpload()
        {
            var connection = getDBInstance();
            try
            {

                var list = connection.Query<TrainingStat>("SELECT * FROM TrainingStat WHERE ToSync = 1");
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetOfflineTrainingStatsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// The complement of GetUsersToUpload: every user that already has a server id.
        /// </summary>
        internal static List<User> GetUsersToUploadForCounter()
        {
            var connection = getDBInstance();
            try
            {

                var list = connection.Query<User>("SELECT * FROM User WHERE IdFromServer > 0");
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUsersToUploadForCounter()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();

                }
            }
        }



        /// <summary>
        /// Users with ToSync set by any UpdateUser... or Champions method, not only by purchase
        /// changes. SetUserAsSynked clears the flag. Errors are logged and give an empty list.
        /// </summary>
        internal static List<User> GetPurchasesToUpload()
        {
            var connection = getDBInstance();
            try
            {

                var list = connection.Query<User>("SELECT * FROM User WHERE ToSync = 1");
                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetPurchasesToUpload()':{0}", ex.Message));
                return new List<User>();
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the user's Activity, or an empty string when the user is missing. A stored null
        /// Activity is returned as null.
        /// </summary>
        internal static string GetActivityTypeFromUser(long loggedUserId)
        {
            string result = string.Empty;
            User u = GetUserById(loggedUserId);
            if (u == null)
                return result;

            return u.Activity;
        }

        /// <summary>
        /// Adds one to the user's CompletedTrainings, e.g. 4 becomes 5. The row is not flagged for
        /// sync; errors are shown in an alert and logged.
        /// </summary>
        internal static void UpdateCompletedTrainingsCounter(long loggedUserId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(loggedUserId);

                if (u == null)
                    return;

                int counter = u.CompletedTrainings + 1;

                u.CompletedTrainings = counter;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'DatabaseHelper.UpdateCompletedTrainingsCounter()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.UpdateCompletedTrainingsCounter()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns eta from the "Eta" setting, computing and caching it when the setting is zero.
        /// Any error is logged, and the value reached so far is returned, 0 at worst.
        /// </summary>
        internal static int GetUserEta()
        {
            int eta = 0;

            try
            {
                // Convert.ToInt32 of a null string gives 0, so a missing setting or an empty table
                // also leads to the computation below.
                eta = Convert.ToInt32(GetSetting("Eta"));

                if (eta == 0)
                {
                    User u = GetUserById(SettingsHelper.LoggedUserId);
                    DateTime dob = u.DateOfBirth;

                    // Only whole years are compared. A birth year 30 years before the current one
                    // gives 30 whether or not the birthday has passed yet. An unset date of birth
                    // (MinValue) leaves eta at 0.
                    if (u.DateOfBirth > DateTime.MinValue)
                        eta = DateTime.Now.Year - u.DateOfBirth.Year;

                    // Only positive values are cached, so a zero result is recomputed on every
                    // call.
                    if (eta > 0)
                    {
                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        dictionary.Add("Eta", eta.ToString());
                        SaveSettings(dictionary);
                    }
                }

                return eta;

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetUserEta()':{0}", ex.Message));
                return eta;
            }
        }

        /// <summary>
        /// Sums the rider weight from the "Weight" setting and the bike weight from "BikeWeight",
        /// writing defaults into settings the first time either is non-positive. With neither
        /// stored, the saved rider weight is 75 and the bike weight 8, so 83 is returned and later
        /// calls read both values directly. On any error the failure is logged and 85 is returned.
        /// SavePoint calls this for every point to feed the power calculation.
        /// </summary>
        internal static double GetTotalWeight()
        {
            double totalWeight = 0;

            try
            {
                // A missing setting converts to 0, which takes the branch that fills the value in.
                double res = Convert.ToDouble(GetSetting("Weight"));
                if (res <= 0)
                {
                    User u = GetUserById(SettingsHelper.LoggedUserId);

                    if (u.Weight > 0)
                        res = u.Weight;

                    if (res <= 0)
                    {
                        if (u.Gender == Gender.Female)
                            res = 55;
                        else
                            res = 75;
                    }
                    //metto staticamente il valore 75
                    res = 75;
                    if (res > 0)
                    {
                        Dictionary<string, string> dictionary = new Dictionary<string, string>();
                        dictionary.Add("Weight", res.ToString());
                        SaveSettings(dictionary);
                    }
                }

                double bkWeight = Convert.ToDouble(GetSetting("BikeWeight"));

                // A stored bike weight of zero or less counts as missing. It is replaced by 8, and
                // that value is saved.
                if (bkWeight <= 0)
                {
                    bkWeight = 8;
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add("BikeWeight", bkWeight.ToString());
                    SaveSettings(dictionary);
                }

                // Both parts are in the same unit as the settings, e.g. 75 + 8 = 83.
                totalWeight = res + bkWeight;


                return totalWeight;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetTotalWeight()':{0}", ex.Message));

                if (totalWeight <= 0)
                    totalWeight = 85;

                return totalWeight;
            }

        }

        /// <summary>
        /// Sets the Champions flag on the user with the given local id without touching ToSync.
        /// UpdateUserChampions19Flag, by contrast, acts on the logged-in user and flags it for
        /// sync.
        /// </summary>
        internal static void SetChampionsTour19Flag(bool flag, long id)
        {
            var connection = getDBInstance();
            try
            {
                User user = connection.Get<User>(id);
                if (user != null)
                {
                    user.RegisteredForChampionsTour19 = flag;
                    connection.Update(user);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetChampionsTour19Flag()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the server id on the local user. It then copies the id to that user's trainings
        /// that still have UserIdFromServer 0, so GetTrainingsToUpload, which requires
        /// UserIdFromServer &gt; 0, starts including them.
        /// </summary>
        internal static void SetServerOidToUser(long id, int idFromServer)
        {
            var connection = getDBInstance();
            try
            {
                User user = connection.Get<User>(id);
                if (user != null)
                {
                    user.IdFromServer = idFromServer;
                    connection.Update(user);

                    // GetTrainingsToSetOid reads through its own connection. The rows it returns
                    // are updated here through this one, after the user row.
                    var trainings = GetTrainingsToSetOid(id);
                    foreach (var t in trainings)
                    {
                        t.UserIdFromServer = idFromServer;
                        connection.Update(t);
                    }


                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetServerOidToUser()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Records which BLE sensors were present during a training. The flags are only ever
        /// raised, so a later call with a missing sensor leaves an earlier true in place. Errors
        /// are logged only.
        /// </summary>
        internal static void UpdateSensorFlag(long trID, BLEDevice bleDevice)
        {
            var connection = getDBInstance();
            try
            {
                Training tr = connection.Get<Training>(trID);
                if (tr == null)
                    return;
             
                if (bleDevice.HeartRate != null)
                    tr.HeartSensor = true;

                if (bleDevice.Cadence != null)
                    tr.CadenceSensor = true;

                connection.Update(tr);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.UpdateSensorFlag()':{0}", ex.Message));

            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Trainings of a local user that have no server user id yet; the list feeds
        /// SetServerOidToUser.
        /// </summary>
        private static List<Training> GetTrainingsToSetOid(long id)
        {
            var connection = getDBInstance();
            try
            {
                // The id is bound as a text parameter. SQLite compares it with the stored value
                // according to the column's declared type.
                return connection.Query<Training>("SELECT * FROM Training WHERE UserId = ? AND UserIdFromServer = 0", id.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetServerOidToUser()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears ToSync on the stored copy of the user, read again by Id, so other fields of the
        /// object passed in are not written back.
        /// </summary>
        internal static void SetUserAsSynked(User user)
        {
            var connection = getDBInstance();
            try
            {
                User u = connection.Get<User>(user.Id);
                if (u == null)
                    return;

                u.ToSync = false;
                connection.Update(u);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetUserAsSynked()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Clears ToSynk on the stored copy of the training, read again by Id, so other fields of
        /// the object passed in are not written back.
        /// </summary>
        internal static void SetTrainingAsSynked(Training training)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(training.Id);
                if (t == null)
                    return;

                t.ToSynk = false;
                connection.Update(t);

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetTrainingAsSynked()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Offline login against the stored users. With a password, the stored Psw must equal
        /// MD5Hash(password); with socialLogin the user name alone is enough. Users flagged by
        /// SetForceLoginFlag (ForceLoginOnline = 1) never match, so those accounts must log in
        /// online. Returns null when nothing matches or the database is busy.
        /// </summary>
        internal static User GetUser(string username, string password, bool socialLogin = false)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return null;

                string passwordHash = MD5Hash(password);
                string query = "SELECT Id FROM User WHERE UserName = ? AND Psw = ? AND ForceLoginOnline = 0";
                object[] args = new object[] { username, passwordHash };
                // Social login drops the password condition and its argument together, so the
                // parameter list always matches the placeholders.
                if (socialLogin)
                {
                    query = "SELECT Id FROM User WHERE UserName = ? AND ForceLoginOnline = 0";
                    args = new object[] { username };
                }

                // ExecuteScalar yields 0 when no row matches, and 0 is mapped to null below. If
                // several users share the name and hash, the first row SQLite returns is used.
                var userId = connection.ExecuteScalar<int>(query, args);

                if (userId == 0)
                    return null;

                var user = connection.Get<User>(userId);

                return user;
            }
            catch (Exception ex)
            {
                // sqlite-net's Get reports a missing row with an exception carrying this message.
                // It is treated as "no user" rather than as an error.
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return null;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUser()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends a product id to the semicolon-separated Purchases string. "a" followed by "b"
        /// gives "a;b"; adding "a" again changes nothing and does not flag the user. As in
        /// ItemIsPurchased, the presence test is a substring match.
        /// </summary>
        internal static void UpdateUserPurchases(string productIdPurchased)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                if (u.Purchases == null || !u.Purchases.Contains(productIdPurchased))
                {
                    // An empty or null string takes the id alone, so the stored list never begins
                    // with a separator.
                    if (string.IsNullOrEmpty(u.Purchases))
                        u.Purchases = productIdPurchased;
                    else
                        u.Purchases = string.Format("{0};{1}", u.Purchases, productIdPurchased);

                    u.ToSync = true;
                    connection.Update(u);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserPurchases()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Replaces the Info text on the logged-in user and flags the row for sync.
        /// </summary>
        internal static void UpdateUserInfo(string info)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.Info = info;
                u.ToSync = true;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserInfo()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps a server user id to the local Id. Returns 0 when no user has that id or the
        /// database is busy.
        /// </summary>
        internal static long GetUserId(long IdFromServer)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return 0;

                var userId = connection.ExecuteScalar<int>(string.Format("SELECT Id FROM User WHERE IdFromServer = '{0}'", IdFromServer));
                return userId;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return 0;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUserId()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Central lookup used by most user methods. Returns the row for the local id, or null when
        /// it does not exist or the database is busy; other errors are rethrown wrapped.
        /// </summary>
        internal static User GetUserById(long loggedUserId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return null;

                // Get looks the row up by primary key and throws, rather than returning null, when
                // there is none; the catch below handles that case.
                User user = connection.Get<User>(loggedUserId);
                return user;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return null;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUserById()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds a synthetic one-hour Running training. It creates and starts a training, stops it
        /// with 3600 seconds, and inserts 3600 points one second apart, starting an hour before
        /// now, at fixed coordinates with speed 180. ProgressiveDistance grows by 0.05 per point,
        /// from 0.05 up to 180.
        /// </summary>
        internal static long CreateFakeTraining()
        {
            double dSpeed = 0.05;
            var connection = getDBInstance();
            int seconds = 3600;
            // Computed before dSpeed starts changing: 3600 × 0.05 = 180.
            double distance = seconds * dSpeed;

            // Passing null for the challenge training gives the mode
            // TrainingHelper.GetTrainingMode returns for server id 0. Passing false keeps it from
            // being an Offline training.
            long trId = CreateMyTraining(0, 0, 0, 0, "Running", distance, null, false);
            SetTrainingStartOn(trId);
            StopTraining(trId, seconds);

            DateTime time = DateTime.Now.AddHours(-1);

            //POINTS

            for (int i = 0; i < seconds; i++)
            {
                TrainingPoint p = new TrainingPoint();
                p.Altitude = 0;
                p.RealAltitude = 0;
                p.Latitude = 1;
                p.Longitude = 3;
                p.ProgressiveDistance = dSpeed;
                // Timestamps run from an hour ago up to one second before now, so SavedOn ordering
                // matches insertion order.
                p.SavedOn = time.AddSeconds(i);
                p.Speed = 180;
                p.TrainingId = trId;
                connection.Insert(p);
                dSpeed = dSpeed + 0.05;
            }

            // The training is read again so the distance is written onto the row that
            // SetTrainingStartOn and StopTraining have already updated.
            Training t = DatabaseHelper.GetTrainingByLocalId(trId);
            t.MyDistance = distance;
            t.LastDistance = distance;
            connection.Update(t);

            return trId;
        }

        /// <summary>
        /// Returns the only user allowed to log in automatically (DisableAutomaticLogin = 0). With
        /// none or with several such users the result is 0, so automatic login happens only when
        /// exactly one account qualifies.
        /// </summary>
        public static long GetLoggedUserId()
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return 0;

                // Only Id is selected, so the other properties of the returned User objects keep
                // their defaults.
                var res = connection.Query<User>(string.Format("SELECT Id FROM User WHERE DisableAutomaticLogin = 0"));
                if (res.Count > 1 || res.Count == 0)
                    return 0;

                return res[0].Id;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return 0;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetLoggedUserId()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the Email of the user with the highest local Id, i.e. the account inserted most
        /// recently, not the one that logged in last.
        /// </summary>
        internal static string GetLastLoginMail()
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return string.Empty;

                var res = connection.ExecuteScalar<string>(string.Format("SELECT Email FROM User ORDER BY Id DESC LIMIT 1"));
                
                return res;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return string.Empty;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetLastLoginMail()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Hashing is delegated to the platform ISecurity service. GetUser compares its output with
        /// the stored Psw, so stored and checked values must come from the same service.
        /// </summary>
        public static string MD5Hash(string input)
        {
            return Xamarin.Forms.DependencyService.Get<ISecurity>().MD5Hash(input);
        }

        /// <summary>
        /// Returns the stored server id for a local user. It is 0 when the user has none yet, and
        /// also when the database is busy.
        /// </summary>
        internal static int GetUserIdFromServer(long loggedUserId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return 0;

                var userId = connection.ExecuteScalar<int>(string.Format("SELECT IdFromServer FROM User WHERE Id = {0}", loggedUserId));
                return userId;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUserIdFromServer()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves a user built from server data, matching on UserName. A new name is inserted, with
        /// RegistrationDate set to now when the server sent none. An existing name is overwritten
        /// column by column with the freshly built User under the old local Id. Local-only values
        /// such as ToSync, CompletedTrainings or DisableAutomaticLogin therefore take whatever the
        /// User constructor gives them.
        /// </summary>
        internal static bool CreateOrUpdateUser(IUserInfo res, string usr, string psw)
        {
            var connection = getDBInstance();
            try
            {
                User user = new User(res, usr, psw);

                if (user == null)
                    return false;

                if (connection == null)
                    return false;

                // The match is on the user name only, so a user whose server id changed is still
                // updated in place.
                List<User> users = connection.Query<User>("SELECT * FROM User WHERE UserName = ?", usr);
                if (users == null || users.Count == 0)
                {
                    if (string.IsNullOrEmpty(res.RegistrationDate))
                    {
                        user.RegistrationDate = DateTime.Now;
                    }
                    connection.Insert(user);
                }
                else
                {
                    // If several rows share the name, only the first one returned is overwritten.
                    User originalUser = users[0];
                    user.Id = originalUser.Id;
                    connection.Update(user);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.CreateOrUpdateUser()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the bike weight on the logged-in user and flags the row for sync.
        /// CreateMyTraining copies it into each new training; GetTotalWeight reads the separate
        /// "BikeWeight" setting instead.
        /// </summary>
        internal static void UpdateUserBikeWeight(double bikeWeight)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return;

                u.BikeWeight = bikeWeight;
                u.ToSync = true;
                connection.Update(u);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.UpdateUserWeight()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads a server training into this instance. Local copies are preferred, and anything
        /// missing is downloaded through IService and stored locally. The steps run in order and
        /// stop at the first false: run, then points, then stat. Returns true only when all three
        /// produced data.
        /// </summary>
        public bool DownloadTraining(long _SelectedRunId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return false;

                #region TRAINING

                // Must come first: the point and stat steps look up the local training id by
                // server id, and that lookup finds nothing until a local training with that server
                // id exists.
                if (!downloadTrainingRun(_SelectedRunId))
                    return false;

                #endregion

                #region POINTS

                if (!downloadTrainingPoint(_SelectedRunId))
                    return false;

                #endregion

                #region STAT

                if (!downloadTrainingStat(_SelectedRunId))
                    return false;
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.DownloadTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Tries the local training found through getTrainingRunLocalId. When it is absent, it
        /// downloads the training by server id and inserts it.
        /// </summary>
        private bool downloadTrainingRun(long _SelectedRunId)
        {
            var connection = getDBInstance();
            try
            {
                Training t = null;

                int id = getTrainingRunLocalId(_SelectedRunId);

                try
                {
                    // Get throws for id 0 or an unknown id. The empty catch turns that into "not
                    // found" so the download path is taken.
                    t = connection.Get<Training>(id);
                }
                catch (Exception exx)
                { }

                if (t == null)
                {

                    // The downloaded training is inserted as returned, so its later local lookups
                    // depend on the IdFromServer it carries.
                    t = Xamarin.Forms.DependencyService.Get<IService>().GetTrainingRun(_SelectedRunId.ToString());
                    if (t != null)
                    {
                        connection.Insert(t);
                    }
                }

                if (t == null)
                    return false;

                this.TrainingRun = t;

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in '{0}':{1}", "downloadTrainingRun()", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the local points ordered by SavedOn. If there are none, it fetches them through
        /// IService and inserts each one. An empty download still counts as success and leaves
        /// TrainingPoint as an empty list.
        /// </summary>
        private bool downloadTrainingPoint(long _SelectedRunId)
        {
            var connection = getDBInstance();
            try
            {
                TrainingPoint[] tp = null;

                int id = getTrainingRunLocalId(_SelectedRunId);

                try
                {
                    tp = connection.Query<TrainingPoint>("SELECT * FROM TrainingPoint WHERE TrainingId = ? ORDER BY SavedOn ASC", id.ToString()).ToArray();
                }
                catch (Exception exx)
                { }

                if (tp == null || tp.Length == 0)
                {
                    // The local training id is passed with the server id. It is 0 when no local
                    // training carries that server id.
                    tp = Xamarin.Forms.DependencyService.Get<IService>().GetTrainingPoints(_SelectedRunId.ToString(), id).ToArray();

                    if (tp != null && tp.Length != 0)
                    {
                        foreach (TrainingPoint t in tp)
                        {
                            connection.Insert(t);
                        }
                    }
                }

                if (tp == null)
                    return false;

                // The array is copied into a new list, so the field never shares state with an
                // earlier call.
                this.TrainingPoint = new List<TrainingPoint>();
                foreach (TrainingPoint t in tp)
                {
                    this.TrainingPoint.Add(t);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in '{0}':{1}", "downloadTrainingPoint()", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Uses the first local stat of the training, or downloads and inserts one. When the stat
        /// is missing both locally and remotely, DownloadTraining returns false.
        /// </summary>
        private bool downloadTrainingStat(long _SelectedRunId)
        {
            var connection = getDBInstance();
            try
            {
                TrainingStat ts = null;

                int id = getTrainingRunLocalId(_SelectedRunId);

                try
                {
                    // If several stats exist for the training, the first row SQLite returns is
                    // kept.
                    List<TrainingStat> tpList = connection.Query<TrainingStat>("SELECT * FROM TrainingStat WHERE TrainingId = ?", id.ToString());
                    if (tpList != null && tpList.Count > 0)
                        ts = tpList[0];
                }
                catch (Exception exx)
                { }

                if (ts == null)
                {

                    ts = Xamarin.Forms.DependencyService.Get<IService>().GetTrainingStat(_SelectedRunId.ToString(), id);
                    if (ts != null)
                    {
                        connection.Insert(ts);
                    }
                }

                if (ts == null)
                    return false;

                this.TrainingStat = ts;

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in '{0}':{1}", "downloadTrainingRun()", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps a server training id to the local one. ExecuteScalar gives 0 when no row matches,
        /// and any error also gives 0, so callers cannot tell the two cases apart.
        /// </summary>
        private int getTrainingRunLocalId(long _SelectedRunId)
        {
            var connection = getDBInstance();

            int id = 0;
            try
            {
                id = connection.ExecuteScalar<int>(string.Format("SELECT Id FROM Training WHERE IdFromServer = {0}", _SelectedRunId));
                return id;
            }
            catch (Exception ex)
            {
                return id;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a new, unstarted training for the logged-in user and returns its local id. It
        /// returns 0 when there is no user or anything fails, because errors are swallowed. The
        /// user's nickname, weight and bike weight are copied in, and Share starts as true.
        /// </summary>
        internal static long CreateMyTraining(int _Temp, int _Wind, int _Humidity, long _ChallengerWith,
            string trainingType, double distance, Training chgTr, bool workOffline)
        {
            var connection = getDBInstance();
            try
            {
                User u = GetUserById(SettingsHelper.LoggedUserId);
                if (u == null)
                    return 0;

                long idFromServer = 0;
                // For a challenge, the other training's UserIdFromServer decides the mode through
                // TrainingHelper.GetTrainingMode; without one, 0 is passed.
                if (chgTr != null)
                    idFromServer = chgTr.UserIdFromServer;

                Training t = new Training();
                t.IdFromServer = 0;
                t.UserId = u.Id;
                t.UserIdFromServer = u.IdFromServer;
                // MinValue means "not started yet". SetTrainingStartOn replaces it on the first
                // call, and ClearGhostTraining deletes trainings that never get a start.
                t.StartOn = DateTime.MinValue;
                t.ChallengerWith = _ChallengerWith;
                t.Temp = _Temp;
                t.Wind = _Wind;
                t.Humidity = _Humidity;
                t.TrainingType = trainingType;
                t.TrainingMode = TrainingHelper.GetTrainingMode(idFromServer);

                t.ChallengerNickname = u.Nickname;
                t.InitialTotalDistance = distance;
                t.UserWeight = u.Weight;
                t.BikeWeight = u.BikeWeight;
                t.Share = true;

                // Offline trainings get mode "Offline" and ToSynk false. Both queries in
                // GetTrainingsToUpload exclude that mode.
                if (workOffline)
                {
                    t.ToSynk = false;
                    t.TrainingMode = "Offline";
                }

                connection.Insert(t);

                // sqlite_sequence holds the last AUTOINCREMENT value used for Training, which is
                // the id of the row just inserted.
                return connection.ExecuteScalar<long>("SELECT seq FROM sqlite_sequence WHERE name = 'Training'");
            }
            catch (Exception ex)
            {
                return 0;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stamps the start time only when none is set (MinValue, or year 1). Calling it again
        /// after a pause or resume keeps the first start. Errors are shown in an alert and logged.
        /// </summary>
        internal static void SetTrainingStartOn(long _MyTrainingId)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                Training t = connection.Get<Training>(_MyTrainingId);
                if (t == null)
                    return;

                if (t.StartOn == DateTime.MinValue || t.StartOn.Year == 1)
                {
                    t.StartOn = DateTime.Now;
                    connection.Update(t);
                }

            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'DatabaseHelper.SetTrainingStartOn()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SetTrainingStartOn()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Records one GPS sample for a training in progress. It updates the training's last
        /// distance, pace, duration and end time, builds a TrainingPoint with derived altitude,
        /// cadence, slope and power, inserts it, and appends it to SavedPoints. Every derived value
        /// is computed before the append, so the last element of SavedPoints is always the previous
        /// point. On error the point is neither saved nor appended; the failure is only logged.
        /// </summary>
        internal static void SavePoint(Plugin.Geolocator.Abstractions.Position position, long _MyTrainingId,
            double currentDistance, int currentTotalSeconds, double currentPace, DateTime now,
            ref List<TrainingPoint> SavedPoints, double realCadence = 0, float heartRate = 0, bool workOffline = false)
        {
            var connection = getDBInstance();
            try
            {
                // If the training cannot be found, no point is recorded, and SavedPoints stays
                // unchanged.
                Training t = GetTrainingByLocalId(_MyTrainingId);
                if (t == null)
                    return;

                t.LastDistance = currentDistance;
                t.LastPace = currentPace;
                t.Duration = currentTotalSeconds;
                // EndOn advances with every point, so an interrupted training still has an end
                // time close to its last sample.
                t.EndOn = DateTime.Now;

                double lastPointDistance = 0;
                double calculatedCadence = 0;
                if (SavedPoints != null && SavedPoints.Count > 0)
                {
                    lastPointDistance = SavedPoints[SavedPoints.Count - 1].ProgressiveDistance;
                    // Cadence is derived from the change in RealCadence since the previous point.
                    // Previous 100 and current 110 give (110 − 100) / 5 × 60 = 120. With no
                    // previous point both values stay 0.
                    calculatedCadence = (realCadence - SavedPoints[SavedPoints.Count - 1].RealCadence) / 5 * 60;
                }


                TrainingPoint p = new TrainingPoint();
                p.IdFromServer = 0;
                p.TrainingId = _MyTrainingId;
                p.TrainingIdFromServer = t.IdFromServer;
                p.SavedOn = now;
                p.Longitude = position.Longitude;
                p.Latitude = position.Latitude;
                double geoidHeight = 0;
                // On Android the altitude is reduced by the geoid undulation at the position. If
                // the result would be negative, geoidHeight becomes the altitude itself: altitude
                // 30 with undulation 45 gives Altitude 0 instead of −15. On other platforms
                // Altitude equals RealAltitude.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    geoidHeight = GeoidHeightsDotNet.GeoidHeights.undulation(position.Latitude, position.Longitude);
                    var tmpVal = position.Altitude - geoidHeight;
                    
                    if(tmpVal < 0)
                        geoidHeight = position.Altitude;
                }

                p.RealAltitude = position.Altitude;
                p.Altitude = position.Altitude - geoidHeight;
                // The sign of the reported speed is dropped before conversion, so negative values
                // become positive.
                p.Speed = LocationHelper.ConvertSpeedToKmh(Math.Abs((float)position.Speed));
                p.ProgressiveDistance = currentDistance;
                // Both differences are taken against the history before this point is added: first
                // against its last element, then against the start.
                p.DiffAltitudeFromPrevPoint = TrainingHelper.GetAltitudeDiff(p.Altitude, SavedPoints);
                p.DiffAltitudeFromStart = TrainingHelper.GetAltitudeDiff(p.Altitude, SavedPoints, true);
                p.Cadence = calculatedCadence;
                p.RealCadence = realCadence;
                p.HeartRate = heartRate;
                p.BatteryLevel = Math.Abs(Xamarin.Forms.DependencyService.Get<Challenger.Interface.IBattery>().RemainingChargePercent);

                // Read for every point; on first use it may write default weight settings.
                double totalWeight = DatabaseHelper.GetTotalWeight();
                bool calculated;
                // The slope uses the altitude change from the previous point and the distance
                // covered since then. When GetRealSlope reports no result, the previous point's
                // RealSlope is carried over, and a first point keeps the default.
                double realSlope = TrainingHelper.GetRealSlope(p.DiffAltitudeFromPrevPoint, currentDistance - lastPointDistance, SavedPoints, out calculated);
                if (calculated)
                    p.RealSlope = realSlope;
                else
                {
                    if (SavedPoints != null && SavedPoints.Count > 0)
                    {
                        p.RealSlope = SavedPoints[SavedPoints.Count - 1].RealSlope;
                    }
                }

                // The normalized slope is the value the power calculation below uses, not
                // RealSlope.
                p.Slope = TrainingHelper.GetNormalizedSlope(SavedPoints, p.RealSlope, p.Speed);

                double lastPointPower = 0;
                if (SavedPoints != null && SavedPoints.Count > 0)
                    lastPointPower = SavedPoints[SavedPoints.Count - 1].Power;

                // Speed is divided by 3.6 before being passed, e.g. 36 becomes 10.
                p.Power = TrainingHelper.CalculateStabilizedPower(totalWeight, p.Speed / 3.6, p.Slope, SavedPoints);

                // The point is inserted before the training row is updated; both writes go through
                // this connection.
                connection.Insert(p);
                connection.Update(t);

                // A null history is created here. Because the parameter is ref, the caller's
                // variable receives the new list.
                if (SavedPoints == null)
                    SavedPoints = new List<TrainingPoint>();

                SavedPoints.Add(p);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SavePoint()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// Inserts the stat as given, without checking for an existing stat of the same training.
        /// Errors are only logged.
        /// </summary>
        internal static void SaveTrainingStat(TrainingStat trainingStat, bool workOffline = false)
        {
            var connection = getDBInstance();
            try
            {
                connection.Insert(trainingStat);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SaveTrainingStat()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Minutes per distance unit, from elapsed seconds and LocationHelper's total distance,
        /// rounded to 2 decimals: 1800 seconds over 5 gives 30 / 5 = 6. Returns 0 before any
        /// distance is recorded or when the training does not exist.
        /// </summary>
        private static double getPace(long _MyTrainingId, int currentTotalSeconds)
        {
            double totalKm = LocationHelper.GetTotalDistance(_MyTrainingId);
            if (totalKm <= 0)
                return 0;

            Training t = GetTrainingByLocalId(_MyTrainingId);
            if (t == null)
                return 0;
            return Math.Round(double.Parse((Convert.ToDouble(currentTotalSeconds) / 60).ToString()) / totalKm, 2);
        }

        /// <summary>
        /// Returns null for a missing id and for any other error, which is logged. It never throws,
        /// unlike GetTrainingByServerId.
        /// </summary>
        public static Training GetTrainingByLocalId(long _MyTrainingId)
        {
            var connection = getDBInstance();
            try
            {
                Training training = connection.Get<Training>(_MyTrainingId); return training;
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return null;

                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetTrainingByLocalId()':{0}", ex.Message));
                return null;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// First local training carrying the server id, or null. Errors other than a missing row
        /// are rethrown wrapped.
        /// </summary>
        public static Training GetTrainingByServerId(long serverId)
        {
            var connection = getDBInstance();
            try
            {
                List<Training> training = connection.Query<Training>(string.Format("SELECT * FROM Training WHERE IdFromServer = {0}", serverId));
                if (training == null || training.Count == 0)
                    return null;

                return training[0];
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("sequence contains no elements"))
                    return null;

                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingByLocalId()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores both sides' distances on a challenge training. Errors are shown in an alert and
        /// logged.
        /// </summary>
        internal static void SetPlayersDistance(long trId, double distanceA, double distanceB)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(trId);
                if (t == null)
                    return;

                t.MyDistance = distanceA;
                t.OppoDistance = distanceB;
                connection.Update(t);
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'DatabaseHelper.SetPlayersDistance()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SetPlayersDistance()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stamps EndOn with now and stores the duration passed in, which is taken as given rather
        /// than derived from StartOn. Errors are shown in an alert and logged.
        /// </summary>
        internal static void StopTraining(long _MyTrainingId, int duration)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(_MyTrainingId);
                if (t == null)
                    return;

                t.EndOn = DateTime.Now;
                t.Duration = duration;
                connection.Update(t);
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'StopTraining()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'StopTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Marks the training completed and due for upload. It derives altitude and slope summaries
        /// from the points collected during the session, then calls
        /// TrainingHelper.GenerateTrainingStat before saving. A first point at altitude 100 and a
        /// last at 120 give TotalDiffAltitude 20; a net descent gives a negative value.
        /// </summary>
        internal static void SetTrainingAsCompleted(long _MyTrainingId, List<TrainingPoint> savedPoints)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(_MyTrainingId);
                if (t == null)
                    return;

                t.Completed = true;
                t.ToSynk = true;

                // Without points the summaries keep their stored values, and PointsCounter is not
                // changed.
                if (savedPoints != null && savedPoints.Count > 0)
                {
                    t.TotalDiffAltitude = savedPoints[savedPoints.Count - 1].Altitude - savedPoints[0].Altitude;
                    t.MaxDiffAltitude = TrainingHelper.GetMaxDiffAltitude(savedPoints);
                    t.MaxSlope = TrainingHelper.GetMaxSlope(savedPoints);
                    t.PointsCounter = savedPoints.Count;
                }

                // Called before Update(t), so anything it sets on t is written by that update.
                TrainingHelper.GenerateTrainingStat(t);

                connection.Update(t);
            }
            catch (Exception ex)
            {
                Xamarin.Forms.DependencyService.Get<Challenger.Interface.IAlert>().ShowAlert("", string.Format("Error in 'SetTrainingAsCompleted()':{0}", ex.Message));
                LogHelper.WriteLog(string.Format("Error in 'SetTrainingAsCompleted()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Selects trainings to send. The full form takes completed, finished, non-skipped,
        /// non-offline trainings of users with a server id and ToSynk set. The partial form takes
        /// started ones with ToSynk cleared instead. A second query then adds completed trainings
        /// whose StartOn falls within one fixed calendar day, each only when the server finds no
        /// training under its file name.
        /// </summary>
        public static List<Training> GetTrainingsToUpload(bool partial)
        {
            var connection = getDBInstance();
            try
            {
                // StartOn > 0 and EndOn > 0 rely on dates being stored as ticks, as the range
                // query below also does; DateTime.MinValue is 0 ticks.
                string query = string.Format("SELECT * FROM Training WHERE EndOn > 0 AND StartOn > 0 AND Completed = 1 AND UserIdFromServer > 0 AND ToSynk = 1 AND Skipped = 0 AND TrainingMode != 'Offline'");
                if (partial)
                    query = string.Format("SELECT * FROM Training WHERE StartOn > 0 AND UserIdFromServer > 0 AND ToSynk = 0 AND Skipped = 0 AND TrainingMode != 'Offline'");

                var res = connection.Query<Training>(query);


                // First and last second of that day as ticks, compared with StartOn by the BETWEEN
                // below.
                long ticks = new DateTime(2019, 6, 7, 0, 0, 0).Ticks;
                long ticks2 = new DateTime(2019, 6, 7, 23, 59, 59).Ticks;
                query = string.Format("SELECT * FROM Training WHERE (StartOn BETWEEN {0} AND {1}) " +
                    " AND Completed = 1 AND UserIdFromServer > 0 AND Skipped = 0 AND TrainingMode != 'Offline'", ticks, ticks2);

                var resTmp = connection.Query<Training>(query);

                foreach (var item in resTmp)
                {
                    if (!res.Contains(item))
                    {
                        Training tmpTraining = null;
                    
                        try
                        {
                            // One server call per candidate. A lookup error is logged and counts
                            // as "not found", so the training is added.
                            var fileName = getOrigFileName(item);

                            tmpTraining = Xamarin.Forms.DependencyService.Get<IService>().GetTrainingRunByFileName(fileName);
                        }
                        catch (Exception exx)
                        {
                            LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetTrainingsToUpload()':{0}", exx.Message));
                        }
                        if (tmpTraining == null)
                        {
                            res.Add(item);
                        }
                    }
                }

                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }


        /// <summary>
        /// Builds "{UserIdFromServer}_{MM-dd-yyyy HH.mm.ss}.xml" from StartOn using the invariant
        /// culture. For user 42 and a start at 14:05:09 the name ends in "14.05.09.xml". Returns
        /// null for a null training.
        /// </summary>
        private static string getOrigFileName(Training training)
        {
            try
            {
                string endDateStr = null;
                string startDateStr = null;
                string result = null;
                if (training != null)
                {
                    if (training.EndOn.ToString() != "0")
                    {
                        string[] s = training.EndOn.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                        string[] dArr = s[0].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        endDateStr = string.Format("{2}-{1}-{0} {3}", dArr[2], dArr[1].PadLeft(2, '0'), dArr[0].PadLeft(2, '0'), s[1]);
                    }

                    if (training.StartOn.ToString() == "0")
                        training.StartOn = DateTime.Now;

                    // The invariant "MM/dd/yyyy HH:mm:ss" text is split into date and time, and
                    // the date into month, day and year.
                    string[] ss = training.StartOn.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture).Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    string[] dArr2 = ss[0].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                    // Arguments are year, day, month and time, and the pattern "{2}-{1}-{0}" puts
                    // them back as month-day-year.
                    startDateStr = string.Format("{2}-{1}-{0} {3}", dArr2[2], dArr2[1].PadLeft(2, '0'), dArr2[0].PadLeft(2, '0'), ss[1]);

                    if (!string.IsNullOrEmpty(startDateStr))
                    {
                        // Colons become dots, so the time part contains no colon.
                        result = string.Format("{0}_{1}.xml", training.UserIdFromServer, startDateStr.Replace(":", "."));
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.getOrigFileName()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Most recent completed trainings of a local user, highest Id first, at most limit rows.
        /// </summary>
        public static List<Training> GetTrainingByUser(long userId, int limit)
        {
            var connection = getDBInstance();
            try
            {
                List<Training> trainings = connection.Query<Training>(string.Format("SELECT * FROM Training WHERE UserId = {0} AND Completed = 1 ORDER BY Id DESC LIMIT {1}", userId, limit));

                return trainings;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingByUser()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }


        /// <summary>
        /// Latest Offline training of the logged-in user for "biking" or "running", in any letter
        /// case. Other modes, or no user, give null. The join keeps only trainings that have a
        /// TrainingStat row, and the endOn ordering returns the one that ended last.
        /// </summary>
        public static Training GetLatestOfflineTraining(string mode)
        {
            var connection = getDBInstance();
            try
            {
                User u = GetUserById(SettingsHelper.LoggedUserId);

                if (u != null)
                {
                    string tMode = null;

                    // Maps the mode to the exact TrainingType text stored by CreateMyTraining's
                    // callers; anything else leaves tMode null.
                    if (mode.ToLower() == "biking")
                        tMode = "Biking";
                    else if (mode.ToLower() == "running")
                        tMode = "Running";

                    if (tMode != null)
                    {
                        string query = "SELECT Training.* FROM Training JOIN TrainingStat ON Training.Id = TrainingStat.TrainingId " +
                            $"WHERE UserId = {u.Id} " +
                            "AND TrainingMode = 'Offline' " +
                            "AND TrainingType = ? " +
                            "ORDER BY endOn desc";
                        List<Training> trainings = connection.Query<Training>(query, tMode);

                        if (trainings != null && trainings.Count > 0)
                            return trainings[0];
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Unfinished trainings of the logged-in user that already covered some distance
        /// (LastDistance &gt; 0) and carry the user's current server id. Trainings recorded under a
        /// different UserIdFromServer are not offered.
        /// </summary>
        public static List<Training> GetTrainingsToResume()
        {
            var connection = getDBInstance();
            try
            {
                User u = connection.Get<User>(SettingsHelper.LoggedUserId);

                List<Training> trainings = connection.Query<Training>("SELECT * FROM Training WHERE Completed = 0 AND UserId = ? AND UserIdFromServer = ? AND LastDistance > 0", SettingsHelper.LoggedUserId.ToString(), u.IdFromServer.ToString());
                return trainings;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingsToResume()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the counter on the training so GetLastTrainingPointShowingIndex can return it
        /// later. Errors are only logged.
        /// </summary>
        internal static void SaveLastTrainingPointShowingIndex(long runId, int counter)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(runId);
                if (t == null)
                    return;

                t.LastTrainingPointShowingIndex = counter;
                connection.Update(t);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'SaveLastTrainingPointShowingIndex()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns 0 when the training is missing or any error occurs.
        /// </summary>
        public static int GetLastTrainingPointShowingIndex(long runId)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(runId);
                if (t == null)
                    return 0;

                return t.LastTrainingPointShowingIndex;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.GetLastTrainingPointShowingIndex()':{0}", ex.Message));
                return 0;
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Looks up by TrainingId, the local training id, not by the stat's own Id;
        /// GetLocalTrainingStat does the latter. Query errors propagate unwrapped; null is returned
        /// when the database is busy or no stat exists.
        /// </summary>
        internal static TrainingStat GetTrainingStatByLocalId(long runId)
        {
            var connection = getDBInstance();
            if (connection == null)
                return null;

            var res = connection.Query<TrainingStat>("SELECT * FROM TrainingStat WHERE TrainingId = ?", runId.ToString());
            connection.Close();
            connection.Dispose();

            if (res != null && res.Count > 0)
                return res[0];

            return null;
        }

        /// <summary>
        /// Looks up a stat by its own Id and returns the first match, or null when the database is
        /// busy or the id is unknown.
        /// </summary>
        internal static TrainingStat GetLocalTrainingStat(long trainingStatId)
        {
            var connection = getDBInstance();
            if (connection == null)
                return null;

            var res = connection.Query<TrainingStat>("SELECT * FROM TrainingStat WHERE Id = ?", trainingStatId.ToString());
            connection.Close();
            connection.Dispose();

            if (res != null && res.Count > 0)
                return res[0];

            return null;
        }

        /// <summary>
        /// Points not yet synced whose training already has a server id, excluding skipped ones. A
        /// positive limit caps the batch; 0 or less returns all matching points.
        /// </summary>
        public static List<TrainingPoint> GetTrainingPointsToUpload(int limit = 0)
        {
            var connection = getDBInstance();
            try
            {

                string query = string.Format("SELECT * FROM TrainingPoint WHERE Synked = 0 AND TrainingIdFromServer > 0 AND Skipped = 0");
                if (limit > 0)
                    query += " LIMIT " + limit;

                var res = connection.Query<TrainingPoint>(query);
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetTrainingPointsToUpload()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets Synked on each point, reading each one again by Id. When the database reports busy,
        /// the whole list is retried once, a second later.
        /// </summary>
        internal static void SetPointsAsSynked(List<TrainingPoint> points)
        {
            var connection = getDBInstance();
            try
            {
                foreach (var p in points)
                {
                    TrainingPoint tp = connection.Get<TrainingPoint>(p.Id);
                    tp.Synked = true;
                    connection.Update(tp);
                }
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("busy"))
                {
                    // The callback returns false, so the timer fires only once; a retry that meets
                    // busy again schedules its own. Points already updated before the error are
                    // simply set again.
                    Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        SetPointsAsSynked(points);
                        return false;
                    });
                }
                else
                    LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SetPointsAsSynked()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Marks the training and each of its points as skipped, which removes them from
        /// GetTrainingsToUpload and GetTrainingPointsToUpload. On busy it retries after one second,
        /// like SetPointsAsSynked; other errors are logged.
        /// </summary>
        internal static void SetTrainingAsSkipped(long trainingID)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(trainingID);
                if (t != null)
                {
                    t.Skipped = true;
                    connection.Update(t);

                    // Points are matched by local training id, so this also covers points that
                    // have no server training id yet.
                    var pList = connection.Query<TrainingPoint>(string.Format("SELECT * FROM TrainingPoint WHERE TrainingId = {0}", trainingID));
                    foreach (var p in pList)
                    {
                        TrainingPoint tp = connection.Get<TrainingPoint>(p.Id);
                        if (tp != null)
                        {
                            tp.Skipped = true;
                            connection.Update(tp);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("busy"))
                {
                    Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                    {
                        SetTrainingAsSkipped(trainingID);
                        return false;
                    });
                }
                else
                    LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SetTrainingAsSkipped()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// All points of a local training in SavedOn order. GetLastSavedPoint and
        /// GetFirstSavedPoint build on it.
        /// </summary>
        public static List<TrainingPoint> GetPointsForTraining(long id)
        {
            var connection = getDBInstance();
            try
            {
                var res = connection.Query<TrainingPoint>("SELECT * FROM TrainingPoint WHERE TrainingId = ? ORDER BY SavedOn ASC", id.ToString());
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetPointsForTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Keeps only points whose ProgressiveDistance is at most the given whole number: distance
        /// 3 keeps 2.9 and drops 3.1.
        /// </summary>
        public static List<TrainingPoint> GetPointsForTraining(long id, int distance)
        {
            var connection = getDBInstance();
            try
            {
                var res = connection.Query<TrainingPoint>("SELECT * FROM TrainingPoint WHERE TrainingId = ? AND ProgressiveDistance <= ? ORDER BY SavedOn ASC", id.ToString(), distance.ToString());
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetPointsForTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads every point of the training to return the latest by SavedOn; returns null when
        /// there are none.
        /// </summary>
        public static TrainingPoint GetLastSavedPoint(long id)
        {
            try
            {
                var res = GetPointsForTraining(id);
                if (res.Count > 0)
                    return res[res.Count - 1];

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetLastSavedPoint()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Latest point with a positive ProgressiveDistance, so samples recorded before any
        /// distance was covered are passed over.
        /// </summary>
        public static TrainingPoint GetLastSavedDistance(long id)
        {
            var connection = getDBInstance();
            try
            {
                var res = connection.Query<TrainingPoint>("SELECT * FROM TrainingPoint WHERE TrainingId = ? AND ProgressiveDistance > 0 ORDER BY SavedOn DESC LIMIT 1", id.ToString());
                if (res.Count > 0)
                    return res[0];

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetLastSavedDistance()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Earliest point by SavedOn, or null. The points are read through GetPointsForTraining's
        /// own connection.
        /// </summary>
        public static TrainingPoint GetFirstSavedPoint(long id)
        {
            var connection = getDBInstance();
            try
            {
                var res = GetPointsForTraining(id);
                if (res.Count > 0)
                    return res[0];

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetFirstSavedPoint()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores only the server id. Unlike SetServerOidToTraining, it leaves ToSynk and the
        /// points unchanged. Errors are only logged.
        /// </summary>
        internal static void UpdateTrainingServerId(Training training, int id)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(training.Id);
                if (t != null)
                {
                    t.IdFromServer = id;
                    connection.Update(t);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.UpdateTrainingServerId()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Stores the server id, clears ToSynk and copies the id to every point of the training.
        /// That makes the points eligible for GetTrainingPointsToUpload, which requires
        /// TrainingIdFromServer &gt; 0.
        /// </summary>
        internal static void SetServerOidToTraining(long id, int trainingIdFromServer)
        {
            var connection = getDBInstance();
            try
            {
                Training t = connection.Get<Training>(id);
                if (t != null)
                {
                    t.IdFromServer = trainingIdFromServer;
                    t.ToSynk = false;
                    connection.Update(t);
                }

                // Points are read and updated whether or not the training row was found.
                var points = GetPointsForTraining(id);

                foreach (var p in points)
                {
                    p.TrainingIdFromServer = trainingIdFromServer;
                    connection.Update(p);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DatabaseHelper.SetServerOidToTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets DisableAutomaticLogin. GetLoggedUserId returns a user only when exactly one has
        /// this flag false.
        /// </summary>
        internal static void SetAutomaticLoginFlag(long userID, bool flag)
        {
            var connection = getDBInstance();
            try
            {
                User u = connection.Get<User>(userID);
                if (u != null)
                {
                    u.DisableAutomaticLogin = flag;
                    connection.Update(u);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetServerOidToTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes trainings that were never started or never stopped, i.e. StartOn or EndOn of 0
        /// ticks (DateTime.MinValue). A training created by CreateMyTraining and not yet started
        /// matches. Points and stats of deleted trainings are not touched here.
        /// </summary>
        internal static void ClearGhostTraining()
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;


                connection.Execute("DELETE FROM Training WHERE StartOn = 0 OR EndOn = 0");
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.ClearGhostTraining()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets ForceLoginOnline on every user with this email, which excludes them from offline
        /// matching in GetUser.
        /// </summary>
        internal static void SetForceLoginFlag(string email)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                connection.Execute("UPDATE User SET ForceLoginOnline = 1 WHERE Email = ?", email);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetForceLoginFlag()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Sets the Share flag on the stored copy of the training, read again by Id. Errors are
        /// rethrown wrapped.
        /// </summary>
        internal static void SetTrainingShareFlag(Training training, bool flag)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                Training t = connection.Get<Training>(training.Id);
                if (t != null)
                {
                    t.Share = flag;
                    connection.Update(t);

                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SetTrainingShareFlag()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Writes each key into the column of that name in the single-row Settings table. The key
        /// goes into the SQL text and must be a Settings column; the value goes in as a parameter,
        /// with null written as an empty string.
        /// </summary>
        public static void SaveSettings(Dictionary<string, string> settings)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return;

                foreach (KeyValuePair<string, string> kvp in settings)
                {
                    string sql = string.Empty;
                    // The select returns one entry per row whatever the column holds, so an empty
                    // result only means the table has no row at all.
                    List<Settings> set = connection.Query<Settings>(string.Format("SELECT {0} FROM Settings", kvp.Key));
                    if (set == null || set.Count == 0)
                    {
                        // With an empty table the first key creates the row; every later key finds
                        // that row and takes the UPDATE branch.
                        sql = string.Format("INSERT INTO Settings ({0}) VALUES (?)", kvp.Key);
                    }
                    else
                    {
                        // No WHERE clause: the update applies to every row, which is one row as
                        // long as writes go through this method.
                        sql = string.Format("UPDATE Settings SET {0} = ?", kvp.Key);
                    }
                    connection.Execute(sql, kvp.Value ?? string.Empty);
                }

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.SaveSettings()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads one column from the first Settings row and returns it as text. The value is taken
        /// from the Settings property of the same name, found by reflection. Returns null when the
        /// database is busy, the table is empty or the value is null.
        /// </summary>
        public static string GetSetting(string columnName)
        {
            var connection = getDBInstance();
            try
            {
                if (connection == null)
                    return null;

                List<Settings> settings = connection.Query<Settings>(string.Format("SELECT {0} FROM Settings", columnName));
                if (settings == null || settings.Count == 0)
                    return null;


                // The property is looked up by the same name used as the SQL column, so both must
                // match.
                var pi = typeof(Settings).GetRuntimeProperty(columnName);

                object value = pi.GetValue(settings[0], null);

                if (value != null)
                    return value.ToString();

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetSetting()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();

                }
            }
        }

        /// <summary>
        /// Parses the "Timeout" setting. Missing, unparsable or zero values all give 3.
        /// </summary>
        public static int GetTimeout()
        {
            try
            {
                int t;
                // TryParse leaves t at 0 on failure, and 0 then falls through to the default.
                Int32.TryParse(DatabaseHelper.GetSetting("Timeout"), out t);
                if (t == 0)
                    t = 3;

                return t;
            }
            catch (Exception ex)
            {
                return 3;

            }
        }

        /// <summary>
        /// Returns "Mi" when the "Miles" setting converts to true and "Km" otherwise; a null
        /// setting converts to false. Conversion errors are rethrown wrapped.
        /// </summary>
        internal static string GetUm()
        {
            try
            {
                bool miles = Convert.ToBoolean(DatabaseHelper.GetSetting("Miles"));
                string result = "Km";
                if (miles)
                    result = "Mi";

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DatabaseHelper.GetUm()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Finds the point of the run with the highest Id among those saved at or before the given
        /// time.
        /// </summary>
        internal static TrainingPoint GetTrainingPointAtTime(long runId, DateTime timeToSearch)
        {
            var connection = getDBInstance();
            try
            {
                // The expression turns the stored SavedOn value into SQLite datetime text. The
                // argument is formatted in the same yyyy-MM-dd HH:mm:ss layout, so the text
                // comparison orders by time at one-second resolution.
                List<TrainingPoint> res = connection.Query<TrainingPoint>(string.Format("SELECT * FROM TrainingPoint WHERE TrainingId = {0} AND datetime(savedOn/10000000-62135596800, 'unixepoch') <= ? ORDER BY Id DESC", runId), timeToSearch.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                if (res.Count > 0)
                {
                    return res[0];
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'TrainingHelper.GetTrainingPointAtTime()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        

        /// <summary>
        /// Point of the run with the highest Id whose ProgressiveDistance is at or below the
        /// target. Target 2.5 over points at 2.4 and 2.6 returns the 2.4 point.
        /// </summary>
        internal static TrainingPoint GetTrainingPointAtDistance(long runId, double distanceToSearch)
        {
            var connection = getDBInstance();
            try
            {
                List<TrainingPoint> res = connection.Query<TrainingPoint>(string.Format("SELECT * FROM TrainingPoint WHERE TrainingId = {0} AND ProgressiveDistance <= ? ORDER BY Id DESC", runId), distanceToSearch);
                if (res.Count > 0)
                {
                    return res[0];
                }

                return null;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'TrainingHelper.GetTrainingPointAtDistance()':{0}", ex.Message));
            }
            finally
            {
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts one Log row with the given details and is skipped when the database is busy.
        /// There is no exception handling here, so insert errors reach the caller.
        /// </summary>
        internal static void SaveLog(string text, DateTime date, string appVersion, string appStoreVersion, string deviceModel, string osVersion, string userEmail)
        {
            var connection = getDBInstance();
            if (connection == null)
                return;

            Log log = new Log();
            log.UserEmail = userEmail;
            log.DateTime = date;
            log.AppVersion = appVersion;
            log.AppStoreVersion = appStoreVersion;
            log.DeviceModel = deviceModel;
            log.OSVersion = osVersion;
            log.Text = text;

            connection.Insert(log);
            connection.Close();
            connection.Dispose();
        }

        /// <summary>
        /// Formats a number of seconds given as text. 3725 gives "01:02:05" and 90061 gives "1d,
        /// 01:01:01"; hours stay below 24 because whole days move to the day part.
        /// </summary>
        internal static string ConvertSecondsToDate(string seconds)
        {
            TimeSpan t = TimeSpan.FromSeconds(Convert.ToDouble(seconds));
            if (t.Days > 0)
                return t.ToString(@"d\d\,\ hh\:mm\:ss");
            else
                return t.ToString(@"hh\:mm\:ss");
        }
    }
}
