// Stand-in for the app's SOAP web service ChgService.asmx (SOAP 1.1 document/literal, namespace
// http://tempuri.org/): the web methods ServiceCall calls, doing the work in memory. Users keep the
// password hash the client sends (lower-case hex MD5 over UTF-8); trainings keep their stat and
// points; logs are kept; the mail and push it would send go to outboxes, and each is printed as one
// line on stdout, as is every stored user, training and log batch.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services;
using Challenger.Droid.ChgService;

namespace ChgServer
{
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class ChgService : WebService
    {
        class UserRow
        {
            public UserInfo Info;
            public string PasswordHash;
            // Registered through a social sign-in: no password.
            public bool IsSocial { get { return PasswordHash == ""; } }
            public DateTime? DateOfBirth;
            public DateTime? RegistrationDate;
            public string OsType;
        }

        class RunRow
        {
            public int Id;
            public int UserOid;
            public TrainingRunWS Run;
            public DateTime Start;
            public DateTime End;
            public string OriginFileName;
            public string OsType;
            public string ChgVersion;
            public bool IsFake;
            public TrainingStatWS Stat;
            public List<TrainingPointWS> Points = new List<TrainingPointWS>();
        }

        public class Message
        {
            public string To;
            public string Text;
        }

        static readonly object Lock = new object();
        static readonly List<UserRow> Users = new List<UserRow>();
        static readonly List<RunRow> Runs = new List<RunRow>();
        static readonly List<LogWS> Logs = new List<LogWS>();
        static readonly List<LoginLogWS> LoginLogs = new List<LoginLogWS>();
        public static readonly List<Message> MailOutbox = new List<Message>();
        public static readonly List<Message> PushOutbox = new List<Message>();
        static bool DontShowChampionsTour19Banner = false;
        static int NextUserOid = 1;
        static int NextRunId = 1;
        static int NextPointId = 1;
        static int NextStatId = 1;

        // Dates the client sends: "MM-dd-yyyy HH:mm:ss" for trainings and points, "MM-dd-yyyy" for
        // the date of birth and registration date.
        static readonly string[] ClientDateFormats = { "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy", "dd-MM-yyyy HH:mm:ss", "dd-MM-yyyy", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd" };
        const string IsoFormat = "yyyy-MM-ddTHH:mm:ss";
        // A filter value (distance, pace, duration) matches within this share of itself.
        const double FilterTolerance = 0.25;

        #region Users and login

        [WebMethod]
        public UserInfo LoginForMobile(string username, string password, bool socialLogin)
        {
            lock (Lock)
            {
                UserRow user = FindByEmail(username);
                if (user == null)
                {
                    return null;
                }
                if (!socialLogin && user.PasswordHash != password)
                {
                    return null;
                }
                return ToWire(user);
            }
        }

        [WebMethod]
        public bool MailExists(string email)
        {
            lock (Lock)
            {
                return FindByEmail(email) != null;
            }
        }

        [WebMethod]
        public bool UserNameExists(string username)
        {
            return MailExists(username);
        }

        [WebMethod]
        public bool NickExists(string nickname)
        {
            lock (Lock)
            {
                return FindByNickname(nickname) != null;
            }
        }

        [WebMethod]
        public int SaveUser(UserInfo userInfo, string osType)
        {
            lock (Lock)
            {
                if (userInfo == null || string.IsNullOrWhiteSpace(userInfo.Email))
                {
                    return 0;
                }
                UserRow existing = FindByEmail(userInfo.Email);
                if (existing != null)
                {
                    Console.WriteLine("[user] {0} is already stored as Oid {1}", existing.Info.Email, existing.Info.Oid);
                    return existing.Info.Oid;
                }

                var user = new UserRow();
                user.Info = userInfo;
                user.Info.Oid = NextUserOid++;
                user.Info.Email = userInfo.Email.Trim();
                user.PasswordHash = userInfo.Password ?? "";
                user.Info.Password = null;
                if (string.IsNullOrEmpty(user.Info.License))
                {
                    user.Info.License = "Trial";
                }
                user.DateOfBirth = ParseClientDate(userInfo.DateOfBirth);
                user.RegistrationDate = ParseClientDate(userInfo.IOSRegistrationDate) ?? DateTime.Today;
                user.OsType = osType;
                Users.Add(user);
                Console.WriteLine("[user] stored {0} ({1}) as Oid {2}{3}", user.Info.Email, user.Info.Nickname, user.Info.Oid, user.IsSocial ? ", social sign-in" : "");
                return user.Info.Oid;
            }
        }

        [WebMethod]
        public bool UploadPurchases(UserInfo userInfo, string osType)
        {
            lock (Lock)
            {
                UserRow user = userInfo == null ? null : FindByEmail(userInfo.Email);
                if (user == null)
                {
                    return false;
                }
                UserInfo u = user.Info;
                u.Purchases = userInfo.Purchases;
                u.Info = userInfo.Info;
                u.Weight = userInfo.Weight;
                u.BikeWeight = userInfo.BikeWeight;
                u.Token = userInfo.Token;
                if (!string.IsNullOrEmpty(userInfo.FirstName) && !string.IsNullOrEmpty(userInfo.LastName))
                {
                    u.FirstName = userInfo.FirstName;
                    u.LastName = userInfo.LastName;
                }
                u.RegisteredForChampionsTour19 = userInfo.RegisteredForChampionsTour19;
                u.NumberOfPeopleChampionsTour19 = userInfo.NumberOfPeopleChampionsTour19;
                u.ChampionsTermsAccepted = userInfo.ChampionsTermsAccepted;
                u.ChampionsTermsAcceptDate = userInfo.ChampionsTermsAcceptDate;
                u.ChampionsPrivacyTermsAccepted = userInfo.ChampionsPrivacyTermsAccepted;
                u.ChampionsPrivacyTermsAcceptDate = userInfo.ChampionsPrivacyTermsAcceptDate;
                u.BillingInfoStreet = userInfo.BillingInfoStreet;
                u.BillingInfoHouseNumber = userInfo.BillingInfoHouseNumber;
                u.BillingInfoCity = userInfo.BillingInfoCity;
                u.BillingInfoProvince = userInfo.BillingInfoProvince;
                u.BillingInfoCAP = userInfo.BillingInfoCAP;
                u.BillingInfoCodiceFiscale = userInfo.BillingInfoCodiceFiscale;
                u.BillingInfoInvoiceNumber = userInfo.BillingInfoInvoiceNumber;
                u.FederationCardNumber = userInfo.FederationCardNumber;
                u.MedicalCertificate = userInfo.MedicalCertificate;
                u.ChampionsTourDiscounted = userInfo.ChampionsTourDiscounted;
                u.RegisteredToChampionsBuffet = userInfo.RegisteredToChampionsBuffet;
                Console.WriteLine("[user] updated {0} (Oid {1}): purchases \"{2}\", info \"{3}\", weight {4}, bike weight {5}, token \"{6}\", champions tour {7}",
                    u.Email, u.Oid, u.Purchases, u.Info, Num(u.Weight), Num(u.BikeWeight), u.Token, u.RegisteredForChampionsTour19);
                return true;
            }
        }

        [WebMethod]
        public void SaveCompletedTrainingsCounter(UserInfo userInfo)
        {
            lock (Lock)
            {
                UserRow user = userInfo == null ? null : FindByEmail(userInfo.Email);
                if (user != null)
                {
                    user.Info.CompletedTrainings = userInfo.CompletedTrainings;
                    Console.WriteLine("[user] {0} has completed {1} trainings", user.Info.Email, user.Info.CompletedTrainings);
                }
            }
        }

        [WebMethod]
        public string PasswordRecovery(string email)
        {
            lock (Lock)
            {
                UserRow user = FindByEmail(email);
                if (user == null)
                {
                    return "No account is registered with this e-mail address.";
                }
                string password = NewPassword();
                user.PasswordHash = Md5Hex(password);
                Send(MailOutbox, "mail", user.Info.Email, "Your new Challenger password is " + password);
                return "";
            }
        }

        [WebMethod]
        public bool IsFacebookUser(string email)
        {
            lock (Lock)
            {
                UserRow user = FindByEmail(email);
                return user != null && user.IsSocial;
            }
        }

        [WebMethod]
        public string[] GetUsers(int userId)
        {
            lock (Lock)
            {
                return Users.Where(u => u.Info.Oid != userId).Select(u => u.Info.Nickname).ToArray();
            }
        }

        #endregion

        #region Trainings: listing and download

        [WebMethod]
        public TrainingChoise[] GetTrainings(int userId, string distance, bool myTraining)
        {
            lock (Lock)
            {
                double km;
                double.TryParse(distance, NumberStyles.Float, CultureInfo.InvariantCulture, out km);
                IEnumerable<RunRow> runs = myTraining
                    ? Runs.Where(r => r.UserOid == userId)
                    : Runs.Where(r => r.UserOid != userId && r.Run.Share && !r.IsFake);
                return runs.Where(r => Near(StatOf(r).Distance, km))
                    .OrderByDescending(r => r.Start).Take(100).Select(ToChoise).ToArray();
            }
        }

        [WebMethod]
        public TrainingChoise[] GetTrainingsV2(int loggedUserID, string activityType, string opponentType, string diffAlt, string opponent, double distance, double pace, double duration)
        {
            lock (Lock)
            {
                string mode = (opponentType ?? "").ToLowerInvariant();
                IEnumerable<RunRow> runs = Runs.Where(r => string.IsNullOrEmpty(activityType) || string.Equals(r.Run.TrainingType, activityType, StringComparison.OrdinalIgnoreCase));

                if (mode.Contains("myself"))
                {
                    return runs.Where(r => r.UserOid == loggedUserID)
                        .OrderByDescending(r => r.Start).Take(100).Select(ToChoise).ToArray();
                }

                if (mode.Contains("virtual"))
                {
                    SynthesizeVirtualRun(loggedUserID, activityType, distance, pace, duration);
                    runs = runs.Where(r => r.IsFake);
                }
                else
                {
                    runs = runs.Where(r => r.UserOid != loggedUserID && r.Run.Share && !r.IsFake);
                    if (!string.IsNullOrWhiteSpace(opponent) && opponent.Trim() != "---")
                    {
                        runs = runs.Where(r => (NicknameOf(r.UserOid) ?? "").IndexOf(opponent.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                }

                return runs.Where(r => Near(StatOf(r).Distance, distance) && Near(StatOf(r).AvPace, pace) && Near(StatOf(r).TotalTime / 60, duration))
                    .OrderBy(r => Gap(StatOf(r).Distance, distance) + Gap(StatOf(r).AvPace, pace) + Gap(StatOf(r).TotalTime / 60, duration))
                    .ThenByDescending(r => r.Start)
                    .Take(100).Select(ToChoise).ToArray();
            }
        }

        [WebMethod]
        public TrainingChoise GetLastTraining(int loggedUserID)
        {
            lock (Lock)
            {
                RunRow run = Runs.Where(r => r.UserOid == loggedUserID).OrderByDescending(r => r.Start).FirstOrDefault();
                return run == null ? null : ToChoise(run);
            }
        }

        [WebMethod]
        public TrainingRunWS GetTrainingRun(string runId)
        {
            lock (Lock)
            {
                RunRow run = FindRun(runId);
                return run == null ? null : ToWire(run);
            }
        }

        [WebMethod]
        public TrainingRunWS GetTrainingRunByFileName(string fileName)
        {
            lock (Lock)
            {
                RunRow run = Runs.FirstOrDefault(r => r.OriginFileName == fileName);
                return run == null ? null : ToWire(run);
            }
        }

        [WebMethod]
        public TrainingPointWS[] GetTrainingPoints(string runId)
        {
            lock (Lock)
            {
                RunRow run = FindRun(runId);
                return run == null ? new TrainingPointWS[0] : run.Points.OrderBy(p => p.SavedOn, StringComparer.Ordinal).ToArray();
            }
        }

        [WebMethod]
        public TrainingStatWS GetTrainingStat(string runId)
        {
            lock (Lock)
            {
                RunRow run = FindRun(runId);
                return run == null ? null : run.Stat;
            }
        }

        #endregion

        #region Trainings: upload

        [WebMethod]
        public void SaveTrainingWS(TrainingWS training)
        {
            lock (Lock)
            {
                try
                {
                    if (training == null)
                    {
                        throw new ArgumentException("No training was sent.");
                    }
                    Store(training.TrainingRunWS, training.TrainingStatWS, training.TrainingPointsWS, training.OsType, training.ChgVersion);
                }
                catch (ArgumentException ex)
                {
                    // A fault tells the client to keep the training and send it again.
                    Console.WriteLine("[training] not stored: " + ex.Message);
                    throw;
                }
            }
        }

        [WebMethod]
        public int SaveTrainingV3(TrainingRunWS training, string osType, string chgVersion)
        {
            lock (Lock)
            {
                try
                {
                    return Store(training, null, null, osType, chgVersion).Id;
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("[training] not stored: " + ex.Message);
                    return 0;
                }
            }
        }

        [WebMethod]
        public void SaveTrainingPoints(int trainingOid, TrainingPointWS[] trainingPoints)
        {
            lock (Lock)
            {
                RunRow run = FindRun(trainingOid.ToString());
                if (run != null && trainingPoints != null)
                {
                    AddPoints(run, trainingPoints);
                    Console.WriteLine("[training] added {0} points to run {1}", trainingPoints.Length, run.Id);
                }
            }
        }

        [WebMethod]
        public void SaveTrainingPointsV2(TrainingPointWS[] trainingPoints)
        {
            lock (Lock)
            {
                foreach (var group in (trainingPoints ?? new TrainingPointWS[0]).Where(p => p.TrainingIdFromServer != 0).GroupBy(p => p.TrainingIdFromServer))
                {
                    RunRow run = FindRun(group.Key.ToString());
                    if (run != null)
                    {
                        AddPoints(run, group);
                        Console.WriteLine("[training] added {0} points to run {1}", group.Count(), run.Id);
                    }
                }
            }
        }

        [WebMethod]
        public bool SaveTrainingStats(TrainingRunWS training, TrainingPointWS[] trainingPoints, int weight)
        {
            lock (Lock)
            {
                try
                {
                    Store(training, ComputeStat(training, trainingPoints), trainingPoints, null, null);
                    return true;
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("[training] not stored: " + ex.Message);
                    return false;
                }
            }
        }

        [WebMethod]
        public int SaveTrainingForOfflineMode(TrainingRunWS training, TrainingPointWS[] trainingPoints, int weight)
        {
            lock (Lock)
            {
                try
                {
                    return Store(training, ComputeStat(training, trainingPoints), trainingPoints, null, null).Id;
                }
                catch (ArgumentException ex)
                {
                    Console.WriteLine("[training] not stored: " + ex.Message);
                    return -1;
                }
            }
        }

        #endregion

        #region Logs, push and champions tour

        [WebMethod]
        public void SaveLogs(LogWS[] logs)
        {
            lock (Lock)
            {
                logs = logs ?? new LogWS[0];
                Logs.AddRange(logs);
                Console.WriteLine("[logs] stored {0} log(s) from {1}", logs.Length, string.Join(", ", logs.Select(l => l.UserEmail).Distinct()));
            }
        }

        [WebMethod]
        public void SaveLoginLogs(LoginLogWS[] logs)
        {
            lock (Lock)
            {
                logs = logs ?? new LoginLogWS[0];
                LoginLogs.AddRange(logs);
                Console.WriteLine("[logs] stored {0} login log(s) of {1}", logs.Length, string.Join(", ", logs.Select(l => l.Username).Distinct()));
            }
        }

        [WebMethod]
        public void SendChallengePush(int userID, int trID, int winner)
        {
            lock (Lock)
            {
                RunRow run = FindRun(trID.ToString());
                UserRow owner = run == null ? null : FindByOid(run.UserOid);
                if (owner == null || owner.Info.Oid == userID || owner.Info.IsPC)
                {
                    return;
                }
                string challenger = NicknameOf(userID) ?? "Someone";
                string when = run.Start.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
                string text;
                if (winner == 1)
                {
                    text = challenger + " beat your training of " + when;
                }
                else if (winner == 2)
                {
                    text = challenger + " lost against your training of " + when;
                }
                else
                {
                    text = challenger + " is challenging your training of " + when;
                }
                if (string.IsNullOrEmpty(owner.Info.Token))
                {
                    Console.WriteLine("[push] not sent, {0} has no push token: {1}", owner.Info.Nickname, text);
                    return;
                }
                Send(PushOutbox, "push", owner.Info.Token, text);
            }
        }

        [WebMethod]
        public int CountAllChampionsTourRegisteredUsers()
        {
            lock (Lock)
            {
                return Users.Count(u => u.Info.RegisteredForChampionsTour19);
            }
        }

        [WebMethod]
        public bool GetDontShowChampionsTour19BannerFlag()
        {
            return DontShowChampionsTour19Banner;
        }

        #endregion

        #region Helpers

        static UserRow FindByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            return Users.FirstOrDefault(u => string.Equals(u.Info.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        static UserRow FindByNickname(string nickname)
        {
            if (string.IsNullOrWhiteSpace(nickname))
            {
                return null;
            }
            return Users.FirstOrDefault(u => string.Equals((u.Info.Nickname ?? "").Trim(), nickname.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        static UserRow FindByOid(long oid)
        {
            return Users.FirstOrDefault(u => u.Info.Oid == oid);
        }

        static string NicknameOf(long oid)
        {
            UserRow user = FindByOid(oid);
            return user == null ? null : user.Info.Nickname;
        }

        static RunRow FindRun(string runId)
        {
            int id;
            if (!int.TryParse(runId, out id))
            {
                return null;
            }
            return Runs.FirstOrDefault(r => r.Id == id);
        }

        static UserInfo ToWire(UserRow user)
        {
            UserInfo s = user.Info;
            return new UserInfo
            {
                FirstName = s.FirstName,
                LastName = s.LastName,
                Gender = s.Gender == "Male" || s.Gender == "Female" ? s.Gender : null,
                DateOfBirth = user.DateOfBirth.HasValue ? user.DateOfBirth.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) : null,
                Activity = s.Activity,
                Email = s.Email,
                Nickname = s.Nickname,
                City = s.City,
                Level = s.Level,
                Oid = s.Oid,
                License = s.License,
                IOSRegistrationDate = user.RegistrationDate.HasValue ? user.RegistrationDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null,
                CompletedTrainings = s.CompletedTrainings,
                IsPC = s.IsPC,
                Purchases = s.Purchases,
                Info = s.Info,
                Token = s.Token,
                Weight = s.Weight,
                RegisteredForChampionsTour19 = s.RegisteredForChampionsTour19,
                NumberOfPeopleChampionsTour19 = s.NumberOfPeopleChampionsTour19,
                ChampionsTermsAccepted = s.ChampionsTermsAccepted,
                ChampionsTermsAcceptDate = s.ChampionsTermsAcceptDate,
                ChampionsPrivacyTermsAccepted = s.ChampionsPrivacyTermsAccepted,
                ChampionsPrivacyTermsAcceptDate = s.ChampionsPrivacyTermsAcceptDate,
                FederationCardNumber = s.FederationCardNumber,
                MedicalCertificate = s.MedicalCertificate,
                BillingInfoStreet = s.BillingInfoStreet,
                BillingInfoHouseNumber = s.BillingInfoHouseNumber,
                BillingInfoCity = s.BillingInfoCity,
                BillingInfoProvince = s.BillingInfoProvince,
                BillingInfoCAP = s.BillingInfoCAP,
                BillingInfoCodiceFiscale = s.BillingInfoCodiceFiscale,
                BillingInfoInvoiceNumber = s.BillingInfoInvoiceNumber,
                BillingInfoInvoiceDate = s.BillingInfoInvoiceDate,
                ChampionsTourDiscounted = s.ChampionsTourDiscounted,
                RegisteredToChampionsBuffet = s.RegisteredToChampionsBuffet,
                BikeWeight = s.BikeWeight
            };
        }

        static TrainingRunWS ToWire(RunRow row)
        {
            TrainingRunWS r = row.Run;
            return new TrainingRunWS
            {
                Id = row.Id.ToString(),
                User = row.UserOid.ToString(),
                Start = row.Start.ToString(IsoFormat, CultureInfo.InvariantCulture),
                End = row.End.ToString(IsoFormat, CultureInfo.InvariantCulture),
                TrainingMode = r.TrainingMode,
                TrainingType = r.TrainingType,
                Temp = r.Temp,
                Humidity = r.Humidity,
                Wind = r.Wind,
                ChallengerWith = r.ChallengerWith,
                Title = r.Title,
                Share = r.Share,
                ChallengerNickname = NicknameOf(row.UserOid),
                Duration = r.Duration,
                AvPace = r.AvPace,
                TotalDiffAltitude = r.TotalDiffAltitude,
                MaxDiffAltitude = r.MaxDiffAltitude,
                MaxSlope = r.MaxSlope,
                CadenceSensor = r.CadenceSensor,
                HeartSensor = r.HeartSensor,
                UserWeight = r.UserWeight,
                BikeWeight = r.BikeWeight,
                OriginFileName = row.OriginFileName
            };
        }

        static TrainingChoise ToChoise(RunRow row)
        {
            TrainingStatWS stat = StatOf(row);
            return new TrainingChoise
            {
                OidFromServer = row.Id,
                Nickname = NicknameOf(row.UserOid),
                Distance = stat.Distance,
                AvSpeed = stat.AvSpeed,
                TotalTime = stat.TotalTime,
                TrainingType = row.Run.TrainingType,
                TrainingMode = row.Run.TrainingMode,
                TrainingDate = DateTime.SpecifyKind(row.Start, DateTimeKind.Local),
                AvPace = stat.AvPace,
                TotalDiffAltitude = row.Run.TotalDiffAltitude,
                MaxDiffAltitude = row.Run.MaxDiffAltitude,
                MaxSlope = row.Run.MaxSlope,
                Shared = row.Run.Share,
                IsFake = row.IsFake,
                CadenceSensor = row.Run.CadenceSensor,
                HeartSensor = row.Run.HeartSensor
            };
        }

        static TrainingStatWS StatOf(RunRow row)
        {
            return row.Stat ?? new TrainingStatWS();
        }

        // Upsert on (User, Start), the run's origin file name: the client retries until no fault
        // comes back and never learns the id, so a second upload replaces the first.
        static RunRow Store(TrainingRunWS training, TrainingStatWS stat, TrainingPointWS[] points, string osType, string chgVersion)
        {
            if (training == null)
            {
                throw new ArgumentException("No training run was sent.");
            }
            int userOid;
            int.TryParse(training.User, out userOid);
            UserRow user = FindByOid(userOid);
            if (user == null)
            {
                throw new ArgumentException("Unknown user '" + training.User + "'.");
            }
            DateTime? start = ParseClientDate(training.Start);
            if (!start.HasValue)
            {
                throw new ArgumentException("Unreadable start date '" + training.Start + "'.");
            }

            string originFileName = string.Format("{0}_{1}.xml", training.User, training.Start.Replace(':', '.'));
            RunRow row = Runs.FirstOrDefault(r => r.OriginFileName == originFileName);
            bool isNew = row == null;
            if (isNew)
            {
                row = new RunRow { Id = NextRunId++, UserOid = userOid, OriginFileName = originFileName };
                Runs.Add(row);
            }
            row.Run = training;
            row.Run.Id = row.Id.ToString();
            row.Run.OriginFileName = originFileName;
            row.Start = start.Value;
            row.End = ParseClientDate(training.End) ?? start.Value.AddSeconds(training.Duration);
            row.OsType = osType ?? row.OsType;
            row.ChgVersion = chgVersion ?? row.ChgVersion;
            if (stat != null)
            {
                stat.IdFromServer = (row.Stat != null ? row.Stat.IdFromServer : (NextStatId++).ToString());
                stat.TrainingRunId = row.Id.ToString();
                row.Stat = stat;
            }
            if (points != null)
            {
                row.Points.Clear();
                AddPoints(row, points);
            }
            Console.WriteLine("[training] {0} run {1} of {2}: {3} \"{4}\" on {5}, {6} km in {7} s, {8} points, shared {9}, challenging run {10}",
                isNew ? "stored" : "updated", row.Id, user.Info.Nickname, training.TrainingType, training.TrainingMode,
                row.Start.ToString(IsoFormat, CultureInfo.InvariantCulture), Num(StatOf(row).Distance), Num(StatOf(row).TotalTime),
                row.Points.Count, training.Share, string.IsNullOrEmpty(training.ChallengerWith) ? "0" : training.ChallengerWith);
            return row;
        }

        // The points come with the client's local run id; they belong to the run they are sent with.
        static void AddPoints(RunRow row, IEnumerable<TrainingPointWS> points)
        {
            foreach (TrainingPointWS p in points)
            {
                DateTime? savedOn = ParseClientDate(p.SavedOn);
                p.SavedOn = (savedOn ?? row.Start).ToString(IsoFormat, CultureInfo.InvariantCulture);
                p.IdFromServer = (NextPointId++).ToString();
                p.TrainingRun = row.Id.ToString();
                p.TrainingIdFromServer = row.Id;
                row.Points.Add(p);
            }
        }

        // The stat the way the app computes it: distance of the last point, duration of the run,
        // mean speed and heart rate, mean of the non-zero power readings and their peak.
        static TrainingStatWS ComputeStat(TrainingRunWS training, TrainingPointWS[] points)
        {
            if (training == null || points == null)
            {
                return null;
            }
            var stat = new TrainingStatWS();
            stat.TotalTime = training.Duration;
            stat.AvPace = training.AvPace;
            if (points.Length > 0)
            {
                stat.Distance = (float)points[points.Length - 1].ProgressiveDistance;
                stat.AvSpeed = points.Average(p => Math.Abs(p.Speed));
                stat.AvHeart = points.Average(p => p.HeartRate);
                TrainingPointWS[] powered = points.Where(p => p.Power > 0).ToArray();
                stat.AvgPower = powered.Length > 0 ? (float)powered.Average(p => p.Power) : 0;
                stat.MaxPower = (float)points.Max(p => p.Power);
            }
            return stat;
        }

        // A computer opponent made from the filters: two of distance (km), pace (min/km) and
        // duration (min) give the third. Kept like any run, since choosing it downloads it by id;
        // asked again with the same values, the same run is found. It runs north from the start of
        // the asking user's latest run, one point every 5 seconds at an even speed.
        static void SynthesizeVirtualRun(int loggedUserID, string activityType, double distance, double pace, double duration)
        {
            if (distance <= 0 && pace > 0 && duration > 0)
            {
                distance = duration / pace;
            }
            if (pace <= 0 && distance > 0 && duration > 0)
            {
                pace = duration / distance;
            }
            if (distance <= 0 || pace <= 0)
            {
                return;
            }
            distance = Math.Round(distance, 2);
            pace = Math.Round(pace, 2);
            string type = string.IsNullOrEmpty(activityType) ? "Running" : activityType;

            RunRow latest = Runs.Where(r => r.UserOid == loggedUserID && r.Points.Count > 0).OrderByDescending(r => r.Start).FirstOrDefault();
            double lat0 = latest == null ? 0 : latest.Points[0].Latitude;
            double lon0 = latest == null ? 0 : latest.Points[0].Longitude;
            string title = string.Format(CultureInfo.InvariantCulture, "Virtual {0} km at {1} min/km", distance, pace);
            if (Runs.Any(r => r.IsFake && r.Run.TrainingType == type && r.Run.Title == title && r.Points[0].Latitude == lat0 && r.Points[0].Longitude == lon0))
            {
                return;
            }

            UserRow computer = Users.FirstOrDefault(u => u.Info.IsPC);
            if (computer == null)
            {
                computer = new UserRow { Info = new UserInfo { Oid = NextUserOid++, Nickname = "Virtual", IsPC = true, License = "Complete" }, PasswordHash = "" };
                Users.Add(computer);
                Console.WriteLine("[user] stored the computer opponent \"Virtual\" as Oid {0}", computer.Info.Oid);
            }

            int seconds = (int)Math.Round(distance * pace * 60);
            float speed = (float)(60 / pace);
            DateTime start = DateTime.Now;
            start = start.AddTicks(-(start.Ticks % TimeSpan.TicksPerSecond));
            while (Runs.Any(r => r.UserOid == computer.Info.Oid && r.Start == start))
            {
                start = start.AddSeconds(1);
            }
            var points = new List<TrainingPointWS>();
            for (int t = 0; ; t += 5)
            {
                int at = Math.Min(t, seconds);
                double km = distance * at / seconds;
                points.Add(new TrainingPointWS
                {
                    SavedOn = start.AddSeconds(at).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    Latitude = lat0 + km / 111.195,
                    Longitude = lon0,
                    Speed = speed,
                    ProgressiveDistance = km
                });
                if (at == seconds)
                {
                    break;
                }
            }
            var run = new TrainingRunWS
            {
                Id = "0",
                User = computer.Info.Oid.ToString(),
                Start = start.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                End = start.AddSeconds(seconds).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                TrainingMode = "Virtual",
                TrainingType = type,
                ChallengerWith = "0",
                Title = title,
                Share = true,
                Duration = seconds,
                AvPace = (float)pace
            };
            Store(run, ComputeStat(run, points.ToArray()), points.ToArray(), null, null).IsFake = true;
        }

        static DateTime? ParseClientDate(string text)
        {
            DateTime value;
            if (!string.IsNullOrWhiteSpace(text) && DateTime.TryParseExact(text.Trim(), ClientDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            {
                return value;
            }
            return null;
        }

        // A filter of 0 means any value.
        static bool Near(double value, double wanted)
        {
            return wanted <= 0 || Math.Abs(value - wanted) <= wanted * FilterTolerance;
        }

        static double Gap(double value, double wanted)
        {
            return wanted <= 0 ? 0 : Math.Abs(value - wanted) / wanted;
        }

        static string Num(double value)
        {
            return Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
        }

        static string NewPassword()
        {
            const string chars = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var bytes = new byte[8];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return new string(bytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        static string Md5Hex(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        static void Send(List<Message> outbox, string kind, string to, string text)
        {
            outbox.Add(new Message { To = to, Text = text });
            Console.WriteLine("[{0}] to {1}: {2}", kind, to, text);
        }

        #endregion
    }
}
