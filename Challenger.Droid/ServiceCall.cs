/*
 * Implements IService on Android by copying the app's Training, TrainingPoint, TrainingStat, User
 * and Log models into ChgService proxy objects, calling the web service synchronously, and mapping
 * replies back into app models. Every public method builds its own proxy, so calls share no
 * connection state. Uploads pass through the private convert helpers, which write dates as
 * month-day-year text. Downloads read strings back with long.Parse and DateTime.Parse. Timeouts
 * are either DatabaseHelper.GetTimeout minutes or a fixed minute. Most failures are rethrown as a
 * plain Exception naming the method; a few return a sentinel or log instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;


namespace Challenger.Droid
{
    /// <summary>
    /// Registered for DependencyService by the assembly attribute in Dependencies.cs; it holds no
    /// fields, so any instance can serve any call.
    /// </summary>
    public class ServiceCall : IService
    {
        #region Save Methods

        /// <summary>
        /// Uploads only the run header through SaveTrainingV3 and returns the service's integer.
        /// Any failure, conversion errors included, is logged and returned as 0, so callers must
        /// check for 0 rather than catch.
        /// </summary>
        public int SaveTraining(Training training)
        {
            // The try covers conversion and the call alike, so a bad date and a network error both
            // end in the same logged 0.
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                // GetTimeout is a count of minutes and Timeout is in milliseconds: a value of 3
                // gives 60000 * 3 = 180000 ms.
                chgService.Timeout = 60000 * addedMinutes;

                //FA DA CONVERSIONE IN WS CON IF SULLO STATO
                Challenger.Droid.ChgService.TrainingRunWS trwsok = convertTrainingToWS(training);
                //get app version to send to the backend and save in database
                string sFlavour = "Free";
                // Client tag is flavour(version model), e.g. app version 1.0 on ModelX gives
                // "Free(1.0 ModelX)".
                string sVersioneChgDevice = string.Format("{0}({1} {2})", sFlavour, DependencyService.Get<IDeviceInfo>().AppVersion(), DependencyService.Get<IDeviceInfo>().DeviceModel());

                // The tag is cut to its first 100 characters before sending; shorter tags pass
                // unchanged.
                if (sVersioneChgDevice.Length > 100)
                {
                    sVersioneChgDevice = sVersioneChgDevice.Substring(0, 100);
                }

                //MANDA IN EXEC LA SAVE
                int retVal = chgService.SaveTrainingV3(trwsok, Device.Android, sVersioneChgDevice);

                return retVal;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'SaveTraining()':{0}", ex.Message));

                return 0;
            }
        }

        /// <summary>
        /// Sends points for a training the server already knows by trainingOid. Unlike
        /// SaveTraining, failures propagate as a wrapped Exception.
        /// </summary>
        public void SaveTrainingPoints(int trainingOid, List<TrainingPoint> trainingPoint)
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                // Same minute-based timeout rule as SaveTraining.
                chgService.Timeout = 60000 * addedMinutes;

                //FA DA CONVERSIONE IN WS CON IF SULLO STATO
                List<Challenger.Droid.ChgService.TrainingPointWS> trpwsok = convertTrainingPointToWS(trainingPoint);

                //MANDA IN EXEC LA SAVE
                chgService.SaveTrainingPoints(trainingOid, trpwsok.ToArray());
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception whose message holds the method name and the
                // original message.
                throw new Exception(string.Format("Error in 'SaveTrainingPoints()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// This overload has no training id and calls SaveTrainingPointsV2, so each point must
        /// carry its own server training id, which convertTrainingPointToWS copies from
        /// TrainingIdFromServer.
        /// </summary>
        public void SaveTrainingPoints(List<TrainingPoint> trainingPoint)
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                //FA DA CONVERSIONE IN WS CON IF SULLO STATO
                List<Challenger.Droid.ChgService.TrainingPointWS> trpwsok = convertTrainingPointToWS(trainingPoint);

                //MANDA IN EXEC LA SAVE
                chgService.SaveTrainingPointsV2(trpwsok.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveTrainingPoints()':{0}", ex.Message));
            }
        }

        //METODI CHE CONNVERTO DA XXX A YY

        private Challenger.Droid.ChgService.TrainingRunWS convertTrainingToWS(Training training)
        {
            // Copies a Training into TrainingRunWS, turning ids into strings and dates into text.
            // It also writes to the caller's object when StartOn is unset. Any failure is rethrown
            // naming this method.
            try
            {
                Challenger.Droid.ChgService.TrainingRunWS trainingWS = new Challenger.Droid.ChgService.TrainingRunWS();

                //converte cose da int a string su webservice
                trainingWS.ChallengerWith = training.ChallengerWith.ToString();

                // When the end value's default text is exactly "0" it is sent unchanged; every
                // other value is reformatted below.
                if ((training.EndOn.ToString()) == "0")
                {
                    trainingWS.End = training.EndOn.ToString();
                }
                else
                {
                    // Formatting with the invariant culture fixes the date part as MM/dd/yyyy
                    // whatever the device locale, then the space splits date from time.
                    string[] dateT = training.EndOn.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] Date = dateT[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    // Reassembles as month-day-year with dashes plus the time: 12/25/2021 09:05:00
                    // becomes "12-25-2021 09:05:00", and PadLeft keeps month and day at two
                    // characters.
                    string dateIT = string.Format("{2}-{1}-{0} {3}", Date[2], Date[1].PadLeft(2, '0'), Date[0].PadLeft(2, '0'), dateT[1]);
                    trainingWS.End = dateIT;
                }

                trainingWS.Humidity = training.Humidity;

                // An unset start (DateTime.MinValue) is replaced by the current local time, and
                // that change is written into the caller's Training, not only into the outgoing
                // copy.
                if (training.StartOn == DateTime.MinValue)
                {
                    training.StartOn = DateTime.Now;
                }

                // Same month-day-year rewrite as for End, so both timestamps reach the service in
                // one layout.
                string[] dateT2 = training.StartOn.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] Date2 = dateT2[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string dateIT2 = string.Format("{2}-{1}-{0} {3}", Date2[2], Date2[1].PadLeft(2, '0'), Date2[0].PadLeft(2, '0'), dateT2[1]);
                trainingWS.Start = dateIT2;

                trainingWS.Temp = training.Temp;
                trainingWS.Title = training.Title;
                trainingWS.TrainingMode = training.TrainingMode;
                trainingWS.TrainingType = training.TrainingType;
                trainingWS.Wind = training.Wind;
                // Ids travel as strings: the server-side user id here and the training's server id
                // below go through ToString.
                trainingWS.User = training.UserIdFromServer.ToString();
                trainingWS.Share = training.Share;

                trainingWS.Duration = training.Duration;
                trainingWS.MaxDiffAltitude = training.MaxDiffAltitude;
                trainingWS.TotalDiffAltitude = training.TotalDiffAltitude;
                trainingWS.MaxSlope = training.MaxSlope;

                // Average pace comes from LastPace by formatting it and parsing it as float, both
                // with the current culture; text that does not parse throws and is rewrapped.
                trainingWS.AvPace = float.Parse(training.LastPace.ToString());
                trainingWS.Id = training.IdFromServer.ToString();

                trainingWS.CadenceSensor = training.CadenceSensor;
                trainingWS.HeartSensor = training.HeartSensor;

                trainingWS.UserWeight = training.UserWeight;
                trainingWS.BikeWeight = training.BikeWeight;

                return trainingWS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'convertTrainingToWS()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Flat copy of the stat fields into TrainingStatWS, with server id and training id turned
        /// into strings; within this class only SaveTrainingWS uses it.
        /// </summary>
        private Challenger.Droid.ChgService.TrainingStatWS convertTrainingStatToWS(TrainingStat trainingStat)
        {
            try
            {
                Challenger.Droid.ChgService.TrainingStatWS trainingStatWS = new Challenger.Droid.ChgService.TrainingStatWS();

                // Field names differ between the two sides: AvHeartRate maps to AvHeart and
                // TrainingId to TrainingRunId.
                trainingStatWS.AvHeart = trainingStat.AvHeartRate;
                trainingStatWS.AvPace = trainingStat.AvPace;
                trainingStatWS.AvSpeed = trainingStat.AvSpeed;
                trainingStatWS.Distance = trainingStat.Distance;
                trainingStatWS.IdFromServer = trainingStat.IdFromServer.ToString();
                trainingStatWS.TotalTime = trainingStat.TotalTime;
                trainingStatWS.TrainingRunId = trainingStat.TrainingId.ToString();
                trainingStatWS.AvgPower = trainingStat.AvgPower;
                trainingStatWS.MaxPower = trainingStat.MaxPower;

                return trainingStatWS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'convertTrainingStatToWS()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Maps each point in order to a TrainingPointWS. An empty list yields an empty list, and a
        /// null list throws at the foreach and is rewrapped.
        /// </summary>
        private List<Challenger.Droid.ChgService.TrainingPointWS> convertTrainingPointToWS(List<TrainingPoint> trainingPoint)
        {
            try
            {
                // The result keeps input order, which the service receives as the point sequence.
                List<Challenger.Droid.ChgService.TrainingPointWS> listTrainingPointsWS = new List<Challenger.Droid.ChgService.TrainingPointWS>();

                foreach (TrainingPoint trp in trainingPoint)
                {
                    Challenger.Droid.ChgService.TrainingPointWS trainingPointWS = new Challenger.Droid.ChgService.TrainingPointWS();
                    trainingPointWS.Altitude = trp.Altitude;
                    trainingPointWS.RealAltitude = trp.RealAltitude;
                    trainingPointWS.HeartRate = trp.HeartRate;
                    trainingPointWS.Latitude = trp.Latitude;
                    trainingPointWS.Longitude = trp.Longitude;

                    //metto ho is 14:45:21
                    string[] dateT = trp.SavedOn.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] Date = dateT[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    // SavedOn gets the same month-day-year rewrite, e.g. 03/07/2021 14:45:21
                    // becomes "03-07-2021 14:45:21".
                    string dateIT = string.Format("{2}-{1}-{0} {3}", Date[2], Date[1].PadLeft(2, '0'), Date[0].PadLeft(2, '0'), dateT[1]);

                    trainingPointWS.SavedOn = dateIT;

                    trainingPointWS.Speed = trp.Speed;
                    trainingPointWS.ProgressiveDistance = trp.ProgressiveDistance;
                    trainingPointWS.DiffAltitudeFromStart = trp.DiffAltitudeFromStart;
                    trainingPointWS.DiffAltitudeFromPrevPoint = trp.DiffAltitudeFromPrevPoint;
                    // Two training links are sent: the local training id as text and the server id
                    // narrowed to int; a server id outside int range makes Convert.ToInt32 throw.
                    trainingPointWS.TrainingRun = trp.TrainingId.ToString();
                    trainingPointWS.TrainingIdFromServer = Convert.ToInt32(trp.TrainingIdFromServer);
                    trainingPointWS.Slope = trp.Slope;
                    trainingPointWS.RealSlope = trp.RealSlope;
                    trainingPointWS.Power = trp.Power;
                    trainingPointWS.Cadence = trp.Cadence;
                    trainingPointWS.RealCadence = trp.RealCadence;
                    trainingPointWS.BatteryLevel = trp.BatteryLevel;

                    listTrainingPointsWS.Add(trainingPointWS);
                }

                return listTrainingPointsWS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'convertTrainingToWS()':{0}", ex.Message));
            }
        }

        #endregion

        #region Get Methods

        /// <summary>
        /// Downloads one run by server id with a fixed one-minute timeout and rebuilds a local
        /// Training; it returns null only when the service returns null.
        /// </summary>
        public Training GetTrainingRun(string runId)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                // Fixed 60000 ms, one minute, whatever GetTimeout holds.
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingRunWS trainingRunWS = chgService.GetTrainingRun(runId);

                if (trainingRunWS == null) return null;

                Training trainingRun = new Training();
                // An empty or missing challenger leaves ChallengerWith at its default instead of
                // failing long.Parse.
                if (!string.IsNullOrEmpty(trainingRunWS.ChallengerWith))
                {
                    trainingRun.ChallengerWith = long.Parse(trainingRunWS.ChallengerWith);
                }
                // DateTime.Parse uses the device culture, so End and Start must arrive in a form
                // that culture accepts; otherwise the exception is rewrapped.
                trainingRun.EndOn = DateTime.Parse(trainingRunWS.End);
                trainingRun.Humidity = trainingRunWS.Humidity;
                // Id and User are required: an empty or non-numeric value makes long.Parse throw.
                trainingRun.IdFromServer = long.Parse(trainingRunWS.Id);
                trainingRun.StartOn = DateTime.Parse(trainingRunWS.Start);
                trainingRun.Temp = trainingRunWS.Temp;
                trainingRun.Title = trainingRunWS.Title;
                trainingRun.TrainingMode = trainingRunWS.TrainingMode;
                trainingRun.TrainingType = trainingRunWS.TrainingType;
                // The local owner is the logged-in user from settings, while UserIdFromServer
                // keeps the run's server-side owner.
                trainingRun.UserId = SettingsHelper.LoggedUserId;
                trainingRun.UserIdFromServer = long.Parse( trainingRunWS.User);
                trainingRun.Wind = trainingRunWS.Wind;

                trainingRun.ChallengerNickname = trainingRunWS.ChallengerNickname;
                trainingRun.Duration = trainingRunWS.Duration;
                trainingRun.MaxDiffAltitude = trainingRunWS.MaxDiffAltitude;
                trainingRun.TotalDiffAltitude = trainingRunWS.TotalDiffAltitude;
                trainingRun.MaxSlope = trainingRunWS.MaxSlope;

                trainingRun.CadenceSensor = trainingRunWS.CadenceSensor;
                trainingRun.HeartSensor = trainingRunWS.HeartSensor;

                trainingRun.UserWeight = trainingRunWS.UserWeight;
                trainingRun.BikeWeight = trainingRunWS.BikeWeight;

                return trainingRun;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainingRun()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// Return the training searched by the user: he has to insert the name of the .fit file
        /// </summary>
        /// <param name="fileName">name of the .fit file searched by the user</param>
        /// <returns></returns>
        public Training GetTrainingRunByFileName(string fileName)
        {
            // Same mapping as GetTrainingRun with a file-name lookup instead of a run id, so a
            // field added to one mapping needs adding to both.
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingRunWS trainingRunWS = chgService.GetTrainingRunByFileName(fileName);

                if (trainingRunWS == null) return null;

                Training trainingRun = new Training();
                if (!string.IsNullOrEmpty(trainingRunWS.ChallengerWith))
                {
                    trainingRun.ChallengerWith = long.Parse(trainingRunWS.ChallengerWith);
                }
                trainingRun.EndOn = DateTime.Parse(trainingRunWS.End);
                trainingRun.Humidity = trainingRunWS.Humidity;
                trainingRun.IdFromServer = long.Parse(trainingRunWS.Id);
                trainingRun.StartOn = DateTime.Parse(trainingRunWS.Start);
                trainingRun.Temp = trainingRunWS.Temp;
                trainingRun.Title = trainingRunWS.Title;
                trainingRun.TrainingMode = trainingRunWS.TrainingMode;
                trainingRun.TrainingType = trainingRunWS.TrainingType;
                trainingRun.UserId = SettingsHelper.LoggedUserId;
                trainingRun.UserIdFromServer = long.Parse(trainingRunWS.User);
                trainingRun.Wind = trainingRunWS.Wind;

                trainingRun.ChallengerNickname = trainingRunWS.ChallengerNickname;
                trainingRun.Duration = trainingRunWS.Duration;
                trainingRun.MaxDiffAltitude = trainingRunWS.MaxDiffAltitude;
                trainingRun.TotalDiffAltitude = trainingRunWS.TotalDiffAltitude;
                trainingRun.MaxSlope = trainingRunWS.MaxSlope;

                trainingRun.CadenceSensor = trainingRunWS.CadenceSensor;
                trainingRun.HeartSensor = trainingRunWS.HeartSensor;

                trainingRun.UserWeight = trainingRunWS.UserWeight;
                trainingRun.BikeWeight = trainingRunWS.BikeWeight;

                return trainingRun;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainingRun()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Downloads every point of a server run and ties each to a local training through
        /// trainingLocalId. A null reply gives null; an empty array gives an empty list.
        /// </summary>
        public List<TrainingPoint> GetTrainingPoints(string runId, int trainingLocalId)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                // Fixed one-minute timeout even for large point sets, unlike the uploads, which
                // use GetTimeout minutes.
                Challenger.Droid.ChgService.TrainingPointWS[] trainingPointWS = chgService.GetTrainingPoints(runId);

                if (trainingPointWS == null) return null;

                List<TrainingPoint> trainingPoints = new List<TrainingPoint>();

                foreach (Challenger.Droid.ChgService.TrainingPointWS tpws in trainingPointWS)
                {
                    TrainingPoint trainingPoint = new TrainingPoint();
                    trainingPoint.Altitude = tpws.Altitude;
                    trainingPoint.RealAltitude = tpws.RealAltitude;
                    trainingPoint.HeartRate = tpws.HeartRate;
                    trainingPoint.TrainingId = trainingLocalId;
                    // TrainingRun comes back as the server training id in text and is parsed to
                    // long; non-numeric text throws.
                    trainingPoint.TrainingIdFromServer = long.Parse(tpws.TrainingRun);
                    trainingPoint.Latitude = tpws.Latitude;
                    trainingPoint.Longitude = tpws.Longitude;
                    // SavedOn is parsed with the device culture, so a value that culture does not
                    // read fails the whole download.
                    trainingPoint.SavedOn = DateTime.Parse(tpws.SavedOn);
                    trainingPoint.Speed = tpws.Speed;
                    trainingPoint.IdFromServer = long.Parse(tpws.IdFromServer);
                    trainingPoint.ProgressiveDistance = tpws.ProgressiveDistance;
                    trainingPoint.DiffAltitudeFromStart = tpws.DiffAltitudeFromStart;
                    trainingPoint.DiffAltitudeFromPrevPoint = tpws.DiffAltitudeFromPrevPoint;
                    trainingPoint.Slope = tpws.Slope;
                    trainingPoint.RealSlope = tpws.RealSlope;
                    trainingPoint.Cadence = tpws.Cadence;
                    trainingPoint.RealCadence = tpws.RealCadence;

                    // Points read from the server are flagged Synked before they are returned.
                    trainingPoint.Synked = true;

                    trainingPoint.Power = tpws.Power;
                    trainingPoint.BatteryLevel = tpws.BatteryLevel;

                    trainingPoints.Add(trainingPoint);
                }

                return trainingPoints;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainingPoints()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Fetches a run's summary stats, linked locally by trainingLocalId and on the server by
        /// parsing TrainingRunId; a null reply gives null.
        /// </summary>
        public TrainingStat GetTrainingStat(string runId, int trainingLocalId)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingStatWS trainingStatWS = chgService.GetTrainingStat(runId);

                if (trainingStatWS == null) return null;

                TrainingStat trainingStat = new TrainingStat();
                trainingStat.AvHeartRate = trainingStatWS.AvHeart;
                trainingStat.AvSpeed = trainingStatWS.AvSpeed;
                trainingStat.Distance = trainingStatWS.Distance;
                // Both server ids must be numeric text, or long.Parse throws and the whole call
                // fails.
                trainingStat.IdFromServer = long.Parse(trainingStatWS.IdFromServer);
                trainingStat.TotalTime = trainingStatWS.TotalTime;
                trainingStat.TrainingId = trainingLocalId;
                trainingStat.TrainingIdFromServer = long.Parse(trainingStatWS.TrainingRunId);
                trainingStat.AvPace = trainingStatWS.AvPace;

                return trainingStat;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainingStat()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Lists runs matching a distance filter, copying each service TrainingChoise into the
        /// app's TrainingChoise returned as ITrainingChoise. A null reply gives null rather than an
        /// empty list.
        /// </summary>
        public List<ITrainingChoise> GetTrainings(int userIdFromServer, string distance, bool myTraining)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingChoise[] trcws = chgService.GetTrainings(userIdFromServer, distance, myTraining);

                if (trcws == null) return null;

                List<ITrainingChoise> trainingChoise = new List<ITrainingChoise>();

                foreach (Challenger.Droid.ChgService.TrainingChoise tc in trcws)
                {
                    // The app's own TrainingChoise type is created here, so callers never hold
                    // proxy objects.
                    TrainingChoise tcws = new TrainingChoise();

                    tcws.AvSpeed = tc.AvSpeed;
                    tcws.Distance = tc.Distance;
                    tcws.Nickname = tc.Nickname;
                    tcws.OidFromServer = tc.OidFromServer;
                    tcws.TotalTime = tc.TotalTime;
                    tcws.TrainingMode = tc.TrainingMode;
                    tcws.TrainingType = tc.TrainingType;

                    trainingChoise.Add(tcws);
                }

                return trainingChoise;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainings()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// socialLogin is passed straight to LoginForMobile; the reply is wrapped by the app's
        /// UserInfo constructor, and a null reply is returned as null.
        /// </summary>
        public IUserInfo Login(string username, string password, bool socialLogin)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.UserInfo userInfo = chgService.LoginForMobile(username, password, socialLogin);

                if (userInfo == null) return null;

                UserInfo u = new UserInfo(userInfo);

                return u;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'Login()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the service's answer as is; a transport failure throws rather than returning
        /// false.
        /// </summary>
        public bool MailExists(string email)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                bool bExist = chgService.MailExists(email);

                return bExist;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'MailExists()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Copies the profile into the service's UserInfo and returns the integer the service's
        /// SaveUser gives back.
        /// </summary>
        public int SaveUser(User user)
        {
            try
            {
                Challenger.Droid.ChgService.UserInfo userInfo = new Challenger.Droid.ChgService.UserInfo();

                userInfo.FirstName = user.FirstName;
                userInfo.LastName = user.LastName;
                userInfo.Gender = user.Gender.ToString();
                // The invariant culture's general format begins with month/day/year, so splitting
                // on space and '/' gives month, day, year; only the date is kept, so a birth date
                // of 12/25/1990 is sent as "12-25-1990".
                string[] dateT = user.DateOfBirth.ToString(CultureInfo.InvariantCulture).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] Date = dateT[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string dateIT = string.Format("{2}-{1}-{0}", Date[2], Date[1].PadLeft(2, '0'), Date[0].PadLeft(2, '0'));
                userInfo.DateOfBirth = dateIT;
                userInfo.Activity = user.Activity;
                userInfo.Nickname = user.Nickname;
                userInfo.City = user.City;
                userInfo.Level = user.UserLevel;
                userInfo.License = user.UserLicense.ToString();
                userInfo.Email = user.Email;
                userInfo.Password = user.Psw;

                // Registration date gets the same date-only rewrite and is sent in the
                // IOSRegistrationDate field.
                string[] dateT2 = user.RegistrationDate.ToString(CultureInfo.InvariantCulture).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] Date2 = dateT2[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string dateIT2 = string.Format("{2}-{1}-{0}", Date2[2], Date2[1].PadLeft(2, '0'), Date2[0].PadLeft(2, '0'));
                userInfo.IOSRegistrationDate = dateIT2;
                userInfo.CompletedTrainings = user.CompletedTrainings;
                userInfo.Purchases = user.Purchases;
                userInfo.IsPC = user.IsPC;
                userInfo.Info = user.Info;
                userInfo.Token = user.Token;
                userInfo.Weight = user.Weight;

                // No Timeout is set here, nor in UploadPurchases or SaveCompletedTrainingsCounter,
                // so the proxy's default applies to these three calls.
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();

                int userId = chgService.SaveUser(userInfo, Device.Android);

                return userId;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveUser()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sends purchase, billing and event registration data together with the email and password
        /// from the User, and returns the service's boolean.
        /// </summary>
        public bool UploadPurchases(User user)
        {
            try
            {
                Challenger.Droid.ChgService.UserInfo userInfo = new Challenger.Droid.ChgService.UserInfo();

                userInfo.Email = user.Email;
                userInfo.Password = user.Psw;
                userInfo.Purchases = user.Purchases;
                userInfo.Info = user.Info;
                userInfo.Weight = user.Weight;
                userInfo.Token = user.Token;

                // Names are sent only when both first and last name are non-empty; if either is
                // missing, neither is set on the outgoing object.
                if (!(string.IsNullOrEmpty(user.FirstName) || string.IsNullOrEmpty(user.LastName)))
                {
                    userInfo.FirstName = user.FirstName;
                    userInfo.LastName = user.LastName;
                }

                userInfo.RegisteredForChampionsTour19 = user.RegisteredForChampionsTour19;
                userInfo.NumberOfPeopleChampionsTour19 = user.NumberOfPeopleChampionsTour19;

                userInfo.ChampionsTermsAcceptDate = user.ChampionsTermsAcceptDate;
                userInfo.ChampionsTermsAccepted = user.ChampionsTermsAccepted;
                userInfo.ChampionsPrivacyTermsAcceptDate = user.ChampionsPrivacyTermsAcceptDate;
                userInfo.ChampionsPrivacyTermsAccepted = user.ChampionsPrivacyTermsAccepted;

                userInfo.BillingInfoCAP = user.BillingInfoCAP;
                userInfo.BillingInfoCity = user.BillingInfoCity;
                userInfo.BillingInfoCodiceFiscale = user.BillingInfoCodiceFiscale;
                userInfo.BillingInfoHouseNumber = user.BillingInfoHouseNumber;
                userInfo.BillingInfoInvoiceNumber = user.BillingInfoInvoiceNumber;
                userInfo.BillingInfoProvince = user.BillingInfoProvince;
                userInfo.BillingInfoStreet = user.BillingInfoStreet;

                userInfo.FederationCardNumber = user.FederationCardNumber;
                userInfo.MedicalCertificate = user.MedicalCertificate;

                userInfo.ChampionsTourDiscounted = user.ChampionsTourDiscounted;
                userInfo.RegisteredToChampionsBuffet = user.RegisteredToChampionsBuffet;
                userInfo.BikeWeight = user.BikeWeight;

                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();

                return chgService.UploadPurchases(userInfo, Device.Android);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'UploadPurchases()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Only email and the completed-trainings counter are filled; every other UserInfo field
        /// stays at its default.
        /// </summary>
        public void SaveCompletedTrainingsCounter(User user)
        {
            try
            {
                Challenger.Droid.ChgService.UserInfo userInfo = new Challenger.Droid.ChgService.UserInfo();

                userInfo.Email = user.Email;
                userInfo.CompletedTrainings = user.CompletedTrainings;

                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();

                chgService.SaveCompletedTrainingsCounter(userInfo);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveUser()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns whatever string the service sends back for the email, with a one-minute timeout.
        /// </summary>
        public string PasswordRecovery(string email)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                string password = chgService.PasswordRecovery(email);

                return password;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'PasswordRecovery()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Copies the nickname array into a list in order; a null array from the service throws at
        /// the foreach and surfaces as the wrapped exception.
        /// </summary>
        public List<string> GetUsers(int userIdFromServer)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                string[] nicknames = chgService.GetUsers(userIdFromServer);


                List<string> nicknameList = new List<string>();
                foreach (string s in nicknames)
                {
                    nicknameList.Add(s);
                }

                return nicknameList;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetUsers()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Search with several filters passed through unchanged; besides the GetTrainings fields it
        /// also copies date, pace, altitude, slope and the shared flag.
        /// </summary>
        public List<ITrainingChoise> GetTrainingsV2(int loggedUserID, string activityType, string opponentType, string diffAlt, string opponent, double distance, double pace, double duration)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingChoise[] trcws = chgService.GetTrainingsV2(loggedUserID, activityType, opponentType, diffAlt, opponent, distance, pace, duration);
                
                // A null reply is returned as null, so callers must tell that apart from an empty
                // result list.
                if (trcws == null) return null;

                List<ITrainingChoise> trainingChoise = new List<ITrainingChoise>();

                foreach (Challenger.Droid.ChgService.TrainingChoise tc in trcws)
                {
                    TrainingChoise tcws = new TrainingChoise();

                    tcws.AvSpeed = tc.AvSpeed;
                    tcws.Distance = tc.Distance;
                    tcws.Nickname = tc.Nickname;
                    tcws.OidFromServer = tc.OidFromServer;
                    tcws.TotalTime = tc.TotalTime;
                    tcws.TrainingMode = tc.TrainingMode;
                    tcws.TrainingType = tc.TrainingType;
                    tcws.TrainingDate = tc.TrainingDate;
                    tcws.AvPace = tc.AvPace;
                    tcws.MaxDiffAltitude = tc.MaxDiffAltitude;
                    tcws.TotalDiffAltitude = tc.TotalDiffAltitude;
                    tcws.MaxSlope = tc.MaxSlope;
                    tcws.Shared = tc.Shared;

                    trainingChoise.Add(tcws);
                }

                return trainingChoise;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainingsV2()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the user's most recent run with the same seven fields GetTrainings copies; a
        /// null reply gives null.
        /// </summary>
        public ITrainingChoise GetLastTraining(int loggedUserID)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                Challenger.Droid.ChgService.TrainingChoise trc = chgService.GetLastTraining(loggedUserID);

                if (trc == null) return null;

                TrainingChoise tc = new TrainingChoise();

                tc.AvSpeed = trc.AvSpeed;
                tc.Distance = trc.Distance;
                tc.Nickname = trc.Nickname;
                tc.OidFromServer = trc.OidFromServer;
                tc.TotalTime = trc.TotalTime;
                tc.TrainingMode = trc.TrainingMode;
                tc.TrainingType = trc.TrainingType;

                return tc;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetLastTraining()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the service's answer unchanged, with a one-minute timeout.
        /// </summary>
        public bool NickExists(string nickname)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                bool bExist = chgService.NickExists(nickname);

                return bExist;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'NickExists()':{0}", ex.Message));
            }
        }
        #endregion

        #region LogMethods

        /// <summary>
        /// Uploads local log entries in one call with the minute-based timeout; a null list fails
        /// in convertLogToWS and is rewrapped.
        /// </summary>
        public void SaveLogs(List<Log> logs)
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                //FA DA CONVERSIONE IN WS CON IF SULLO STATO
                List<Challenger.Droid.ChgService.LogWS> listLogsServiceWS = convertLogToWS(logs);

                //MANDA IN EXEC LA SAVE
                chgService.SaveLogs(listLogsServiceWS.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveLogs()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Same flow as SaveLogs for login entries, through convertLoginLogToWS and SaveLoginLogs.
        /// </summary>
        public void SaveLoginLogs(List<LoginLog> logs)
        {
            try
            {
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                List<Challenger.Droid.ChgService.LoginLogWS> listLoginLogsServiceWS = convertLoginLogToWS(logs);

                chgService.SaveLoginLogs(listLoginLogsServiceWS.ToArray());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveLogs()':{0}", ex.Message));
            }
        }

        //METODI CHE CONNVERTO DA XXX A YY
        private List<Challenger.Droid.ChgService.LogWS> convertLogToWS(List<Log> logs)
        {
            // Field-by-field copy of each Log into LogWS, keeping input order.
            try
            {
                List<Challenger.Droid.ChgService.LogWS> listLogsWS = new List<Challenger.Droid.ChgService.LogWS>();

                foreach (Log log in logs)
                {
                    Challenger.Droid.ChgService.LogWS logWS = new Challenger.Droid.ChgService.LogWS();
                    logWS.DateTime = log.DateTime;
                    logWS.UserEmail = log.UserEmail;
                    logWS.AppVersion = log.AppVersion;
                    logWS.AppStoreVersion = log.AppStoreVersion;
                    logWS.OSVersion = log.OSVersion;
                    logWS.DeviceModel = log.DeviceModel;
                    logWS.Text = log.Text;

                    listLogsWS.Add(logWS);
                }

                return listLogsWS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'convertLogToWS()':{0}", ex.Message));
            }
        }

        private List<Challenger.Droid.ChgService.LoginLogWS> convertLoginLogToWS(List<LoginLog> logs)
        {
            // Same copy for login logs, which carry Username instead of UserEmail and add
            // ChgVersion.
            try
            {
                List<Challenger.Droid.ChgService.LoginLogWS> listLoginLogsWS = new List<Challenger.Droid.ChgService.LoginLogWS>();

                foreach (LoginLog log in logs)
                {
                    Challenger.Droid.ChgService.LoginLogWS logWS = new Challenger.Droid.ChgService.LoginLogWS();
                    logWS.DateTime = log.DateTime;
                    logWS.Username = log.Username;
                    logWS.AppVersion = log.AppVersion;
                    logWS.AppStoreVersion = log.AppStoreVersion;
                    logWS.OSVersion = log.OSVersion;
                    logWS.DeviceModel = log.DeviceModel;
                    logWS.ChgVersion = log.ChgVersion;

                    listLoginLogsWS.Add(logWS);
                }

                return listLoginLogsWS;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'convertLoginLogToWS()':{0}", ex.Message));
            }
        }
        #endregion

        #region Send Challenge Push

        /// <summary>
        /// Hands userID, trID and winner to the proxy's SendChallengePushAsync; nothing is read
        /// back from that call.
        /// </summary>
        public void SendChallengePush(int userID, int trID, int winner)
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                chgService.SendChallengePushAsync(userID, trID, winner);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SendChallengePush()':{0}", ex.Message));
            }
        }

        #endregion

        #region ChampionsTourMethods

        /// <summary>
        /// Always returns false without contacting the service; userServerId is not read.
        /// </summary>
        public bool ChampionsTour19Flag(long userServerId)
        {
            return false;
        }

        /// <summary>
        /// Failures are logged and returned as false, so the flag reads false whenever the call
        /// fails.
        /// </summary>
        public bool DontShowChampionsTour19BannerFlag()
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                var retVal = chgService.GetDontShowChampionsTour19BannerFlag();

                return retVal;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'DontShowChampionsTour19BannerFlag()':{0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Returns the service's count directly; failures are rethrown, not turned into 0.
        /// </summary>
        public int CountAllChampionsTourRegisteredUsers()
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                return chgService.CountAllChampionsTourRegisteredUsers();
                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'CountAllChampionsTourRegisteredUsers()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the service's answer for the email using the minute-based timeout.
        /// </summary>
        public bool IsFacebookUser(string email)
        {
            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                var resp = chgService.IsFacebookUser(email);

                return resp;

            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'CountAllChampionsTourRegisteredUsers()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sends a run with its points for server-side stats; weight defaults to 85 and is passed
        /// through. Returns false without calling the service when either argument is null.
        /// </summary>
        public bool SaveTrainingStats(Training tr, List<TrainingPoint> tp, int weight = 85)
        {
            try
            {
                if (tr != null && tp != null)
                {
                    //Numero minuti in più
                    int addedMinutes = DatabaseHelper.GetTimeout();
                    ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                    chgService.Timeout = 60000 * addedMinutes;

                    // Conversion can update tr.StartOn when it is unset, as in
                    // convertTrainingToWS.
                    Challenger.Droid.ChgService.TrainingRunWS trwsok = convertTrainingToWS(tr);
                    List<Challenger.Droid.ChgService.TrainingPointWS> trpwsok = convertTrainingPointToWS(tp);

                    if (trwsok != null && trpwsok != null)
                    {
                        var retVal = chgService.SaveTrainingStats(trwsok, trpwsok.ToArray(), weight);

                        return retVal;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveTrainingStats()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Same inputs and conversions as SaveTrainingStats; returns the service's integer, or -1
        /// without calling the service when the training or points are null.
        /// </summary>
        public int SaveTrainingForOfflineMode(Training tr, List<TrainingPoint> tp, int weight = 85)
        {
            try
            {
                if (tr != null && tp != null)
                {
                    //Numero minuti in più
                    int addedMinutes = DatabaseHelper.GetTimeout();
                    ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                    chgService.Timeout = 60000 * addedMinutes;

                    Challenger.Droid.ChgService.TrainingRunWS trwsok = convertTrainingToWS(tr);
                    List<Challenger.Droid.ChgService.TrainingPointWS> trpwsok = convertTrainingPointToWS(tp);

                    if (trwsok != null && trpwsok != null)
                    {
                        var retVal = chgService.SaveTrainingForOfflineMode(trwsok, trpwsok.ToArray(), weight);

                        return retVal;
                    }
                }

                return -1;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'SaveTrainingStats()':{0}", ex.Message));
            }
        }
        #endregion

        /// <summary>
        /// Uploads run, stats and points as one TrainingWS package. The result comes back only
        /// through saved: true when the call returned without throwing, false after any failure,
        /// which is logged, not thrown.
        /// </summary>
        public void SaveTrainingWS(Training training, TrainingStat trainingStat, List<TrainingPoint> trainingPoint, out bool saved)
        {
            bool s = false;

            try
            {
                //Numero minuti in più
                int addedMinutes = DatabaseHelper.GetTimeout();
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000 * addedMinutes;

                //PACCHETTO!!!
                Challenger.Droid.ChgService.TrainingWS trwsok = new Challenger.Droid.ChgService.TrainingWS();

                //FA DA CONVERSIONE IN WS CON IF SULLO STATO
                trwsok.TrainingRunWS = convertTrainingToWS(training);
                // Stats and points are converted after the run header; a failure in any converter
                // skips the upload and lands in the catch.
                trwsok.TrainingStatWS = convertTrainingStatToWS(trainingStat);
                trwsok.TrainingPointsWS = convertTrainingPointToWS(trainingPoint).ToArray();

                //get app version to send to the backend and save in database
                string sFlavour = "Free";
                string sVersioneChgDevice = string.Format("{0}({1} {2})", sFlavour, DependencyService.Get<IDeviceInfo>().AppVersion(), DependencyService.Get<IDeviceInfo>().DeviceModel());

                if (sVersioneChgDevice.Length > 100)
                {
                    sVersioneChgDevice = sVersioneChgDevice.Substring(0, 100);
                }

                // The package carries the OS constant and the same 100-character client tag built
                // for SaveTraining.
                trwsok.OsType = Device.Android;
                trwsok.ChgVersion = sVersioneChgDevice;

                //MANDA IN EXEC LA SAVE
                chgService.SaveTrainingWS(trwsok);

                // Reached only after SaveTrainingWS returns, so true means no exception, with no
                // check of a server reply.
                s = true;
            }
            catch (Exception ex)
            {
                s = false;
                LogHelper.WriteLog(string.Format("Error in 'SaveTrainingWS()':{0}", ex.Message));
            }
            finally
            {
                // Assigning in finally sets the out parameter on both the success and the failure
                // path.
                saved = s;
            }
        }


        /// <summary>
        /// Returns the service's answer unchanged; failures are rethrown with the method name.
        /// </summary>
        public bool UserNameExists(string username)
        {
            try
            {
                ChgService.ChgService chgService = new Challenger.Droid.ChgService.ChgService();
                chgService.Timeout = 60000;

                bool bExist = chgService.UserNameExists(username);

                return bExist;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'UserNameExists()':{0}", ex.Message));
            }
        }
    }
}
