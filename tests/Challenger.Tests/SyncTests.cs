using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Droid.BridgeClass;
using Challenger.Droid.ChgService;
using Challenger.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The automatic sync on reaching the hub (J12), the "how did you hear about us" popup after it (J13) and the
    // rating prompt (J14); then what the sync selects, sends, marks as sent and skips.
    public class SyncTests : IDisposable
    {
        readonly string _ServiceUrl = Environment.GetEnvironmentVariable("CHG_SERVICE_URL");

        // The process is shared with other tests (and the phones they start inherit its environment).
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", _ServiceUrl);
            SincroHelper.Skip = false;
        }

        internal static int Seed(Server server, string email, string nickname, string info = "A friend", int completedTrainings = 0, string token = null)
        {
            return server.Proxy().SaveUser(new UserInfo
            {
                Email = email,
                Nickname = nickname,
                FirstName = char.ToUpper(nickname[0]) + nickname.Substring(1),
                LastName = "Rossi",
                Token = token,
                Password = new Security().MD5Hash("secret1"),
                License = "Trial",
                Info = info,
                Weight = 60,
                CompletedTrainings = completedTrainings
            }, "Android");
        }

        // A fresh phone signed in as a server user, at the hub once the sync and the popups after it are done.
        internal static Phone SignedIn(Server server, string email, IDictionary<string, string> environment = null)
        {
            var phone = new Phone(serviceUrl: server.Url, environment: environment);
            phone.WaitScreen("StartPage");
            phone.Tap("Don't show again");
            phone.WaitScreen("LoginPage");
            phone.Type("E-Mail", email);
            phone.Type("Password", "secret1");
            Tap(phone, "button: Log in");
            phone.WaitScreen("ActivitySelection");
            Wait(phone, 4);
            return phone;
        }

        // The item whose whole line is the text.
        internal static void Tap(Phone phone, string line)
        {
            var match = Regex.Match(phone.Screen, @"^(\d+)\. " + Regex.Escape(line) + "$", RegexOptions.Multiline);
            Assert.True(match.Success, phone.Screen);
            phone.Do("tap " + match.Groups[1].Value);
        }

        // Lets the app run; the echo of the no-op command marks everything printed before it.
        internal static void Wait(Phone phone, int seconds)
        {
            phone.Do("wait " + seconds);
            phone.Do("wait 0");
            phone.WaitFor(seconds + 20, "> wait 0");
        }

        // The entry or picker right below a label.
        internal static void Below(Phone phone, string verb, string label, string value)
        {
            phone.Do(verb + " " + (phone.Item("label: " + label) + 1) + " " + value);
            Wait(phone, 0);
        }

        // Settings > "Activity selection" opens a new hub, which checks the sync again; returns what it printed.
        internal static string NewHub(Phone phone)
        {
            Tap(phone, "image: menuIcon.png");
            phone.WaitScreen("SettingsPage");
            int start = phone.Output.Length;
            Tap(phone, "button: Activity selection");
            phone.WaitScreen("ActivitySelection");
            Wait(phone, 4);
            return phone.Output.Substring(start);
        }

        internal static SQLite.SQLiteConnection Database(Phone phone) => new SQLite.SQLiteConnection(Path.Combine(phone.Home, "Challenger.db3"));

        [Fact]
        public void J12_TheHubSendsTheNewAccountAndAProfileChangeThenHasNothingLeftToSend()
        {
            using (var server = new Server())
            using (var phone = new Phone(serviceUrl: server.Url))
            {
                phone.WaitScreen("StartPage");
                phone.Tap("Skip video");
                phone.WaitScreen("LoginPage");
                phone.Tap("Sign up");
                phone.WaitScreen("MandatoryFieldsPage");
                Below(phone, "type", "Email*", "dora@example.org");
                Below(phone, "type", "Username*", "dora");
                Below(phone, "type", "Password*", "secret1");
                Below(phone, "type", "Confirm password*", "secret1");
                Below(phone, "type", "First name*", "Dora");
                Below(phone, "type", "Last name*", "Neri");
                Below(phone, "pick", "Country*", "20");
                Below(phone, "pick", "How did you hear about us?*", "3");
                Tap(phone, "button: Next");
                phone.WaitScreen("OptionalFieldsPage");
                Below(phone, "type", "Weight in kg (optional)", "61");
                Below(phone, "pick", "Running or biking", "1");
                Tap(phone, "button: Subscribe");

                phone.WaitScreen("popup LoaderPopupPage");
                var stored = Regex.Match(server.WaitFor("[user] stored dora@example.org (dora) as Oid"), @"as Oid (\d+)");
                Wait(phone, 4);
                Assert.StartsWith("--- ActivitySelection", phone.Screen);
                using (var db = Database(phone))
                {
                    User user = db.Table<User>().Single();
                    Assert.Equal(int.Parse(stored.Groups[1].Value), user.IdFromServer);
                    Assert.False(user.ToSync);
                }

                Tap(phone, "image: menuIcon.png");
                phone.WaitScreen("SettingsPage");
                Below(phone, "type", "Weight", "64");
                Tap(phone, "button: Done");
                phone.WaitScreen("ActivitySelection");
                string hub = NewHub(phone);
                Assert.Contains("popup LoaderPopupPage", hub);
                server.WaitFor("[user] updated dora@example.org", "weight 64");

                Assert.DoesNotContain("LoaderPopupPage", NewHub(phone));
            }
        }

        [Fact]
        public void J12_AnUnreachableServerLeavesTheChangeAndTheLogForTheNextSync()
        {
            using (var server = new Server())
            {
                Seed(server, "erin@example.org", "erin");
                string home;
                using (var phone = SignedIn(server, "erin@example.org"))
                {
                    home = phone.Home;
                    Tap(phone, "image: menuIcon.png");
                    phone.WaitScreen("SettingsPage");
                    Below(phone, "type", "Weight", "66");
                    Tap(phone, "button: Done");
                    phone.WaitScreen("ActivitySelection");
                    phone.Quit();
                }
                using (var phone = new Phone(home, "http://127.0.0.1:9/ChgService.asmx"))
                {
                    phone.WaitScreen("popup LoaderPopupPage");
                    Wait(phone, 4);
                    phone.Quit();
                    using (var db = Database(phone))
                    {
                        Assert.True(db.Table<User>().Single().ToSync);
                        Assert.Contains(db.Table<Log>().ToList(), l => l.Text.Contains("UploadPurchases") && l.Text.Contains("Connection refused"));
                    }
                }
                Assert.DoesNotContain("weight 66", server.Output);
                using (var phone = new Phone(home, server.Url))
                {
                    server.WaitFor("[user] updated erin@example.org", "weight 66", "[logs] stored");
                    Wait(phone, 4);
                    using (var db = Database(phone))
                    {
                        Assert.False(db.Table<User>().Single().ToSync);
                        Assert.Empty(db.Table<Log>().ToList());
                    }
                }
            }
        }

        [Fact]
        public void J13_TheHeardAboutUsAnswerAfterASyncIsStoredAndSentWithTheNextSync()
        {
            using (var server = new Server())
            {
                Seed(server, "gina@example.org", "gina", info: null);
                using (var phone = new Phone(serviceUrl: server.Url))
                {
                    phone.WaitScreen("StartPage");
                    phone.Tap("Skip video");
                    phone.WaitScreen("LoginPage");
                    phone.Type("E-Mail", "gina@example.org");
                    phone.Type("Password", "secret1");
                    Tap(phone, "button: Log in");
                    Assert.Contains("How did you hear about us?", phone.WaitScreen("popup InfoPopupPage"));
                    phone.Pick("[0 On Facebook", 5);
                    Wait(phone, 0);
                    phone.Do("type " + (phone.Item("picker:") + 1) + " Running club Torino");
                    Wait(phone, 0);
                    Tap(phone, "button: Confirm");
                    phone.WaitScreen("ActivitySelection");
                    using (var db = Database(phone))
                    {
                        User user = db.Table<User>().Single();
                        Assert.Equal("Running club Torino", user.Info);
                        Assert.True(user.ToSync);
                    }
                    NewHub(phone);
                    server.WaitFor("[user] updated gina@example.org", "info \"Running club Torino\"");
                }
            }
        }

        [Fact]
        public void J14_TheRatingPromptOpensTheStoreOnceForAUserWithCompletedTrainings()
        {
            using (var server = new Server())
            {
                Seed(server, "hugo@example.org", "hugo", completedTrainings: 2);
                using (var phone = SignedIn(server, "hugo@example.org"))
                {
                    Assert.Single(Regex.Matches(phone.Output, Regex.Escape("[open] market://details/?id=challenger.droid")));
                    using (var db = Database(phone))
                    {
                        Assert.InRange(db.Table<User>().Single().LastRatingDate, DateTime.Now.AddMinutes(-2), DateTime.Now);
                    }
                    Assert.DoesNotContain("[open] market:", NewHub(phone));
                }
            }
        }

        // In-process: a user of the local database known to the server under the given id.
        internal static User LocalUser(long idFromServer)
        {
            InProcess.Init();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, Nickname = email.Substring(0, 8), License = "Trial", Activity = "race", Weight = 70 }, email, "x");
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                User user = connection.Query<User>("SELECT * FROM User WHERE UserName = ?", email).First();
                user.IdFromServer = idFromServer;
                connection.Update(user);
                return user;
            }
        }

        // A finished run of 3 points (0.2 km in 60 s), with or without its stat.
        static Training Finished(User user, bool withStat = true, bool completed = true, bool toSynk = true, bool skipped = false, string mode = "No challenge", long userIdFromServer = -1)
        {
            var start = new DateTime(2025, 5, 4, 9, 0, 0).AddMinutes(new Random().Next(100000));
            var training = new Training
            {
                UserId = user.Id,
                UserIdFromServer = userIdFromServer < 0 ? user.IdFromServer : userIdFromServer,
                TrainingMode = mode,
                TrainingType = "Running",
                StartOn = start,
                EndOn = start.AddSeconds(60),
                Duration = 60,
                MyDistance = 0.2,
                Completed = completed,
                ToSynk = toSynk,
                Skipped = skipped,
                Share = true
            };
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                connection.Insert(training);
                for (int i = 0; i < 3; i++)
                {
                    connection.Insert(new TrainingPoint { TrainingId = training.Id, SavedOn = start.AddSeconds(i * 30), Latitude = 45.07 + i * 0.0009, Longitude = 7.68, Altitude = 240, Speed = 12, ProgressiveDistance = i * 0.1 });
                }
                if (withStat)
                {
                    connection.Insert(new TrainingStat { TrainingId = training.Id, Distance = 0.2f, TotalTime = 60, AvSpeed = 12, AvPace = 5, ToSync = true });
                }
            }
            return training;
        }

        static Training Reload(Training training) => DatabaseHelper.GetTrainingByLocalId(training.Id);

        [Theory]
        // completed, to send, skipped, mode, known to the server
        [InlineData(true, true, false, "No challenge", true, true)]
        [InlineData(false, true, false, "No challenge", true, false)]
        [InlineData(true, false, false, "No challenge", true, false)]
        [InlineData(true, true, true, "No challenge", true, false)]
        [InlineData(true, true, false, "Offline", true, false)]
        [InlineData(true, true, false, "No challenge", false, false)]
        public void TheSyncSelectsFinishedUnsentTrainingsOfAServerUser(bool completed, bool toSynk, bool skipped, string mode, bool serverUser, bool selected)
        {
            User user = LocalUser(serverUser ? 7 : 0);
            Training training = Finished(user, completed: completed, toSynk: toSynk, skipped: skipped, mode: mode);
            Assert.Equal(selected, DatabaseHelper.GetTrainingsToUpload(false).Any(t => t.Id == training.Id));
        }

        [Theory]
        [InlineData("No challenge", true)]
        [InlineData("No challenge", false)]
        [InlineData("Offline", true)]
        public void ASentTrainingAndItsStatAreMarkedSentAndAnotherUserCanRaceIt(string mode, bool withStat)
        {
            using (var server = new Server())
            {
                int owner = Seed(server, "ivo@example.org", "ivo");
                int rival = Seed(server, "lea@example.org", "lea");
                Environment.SetEnvironmentVariable("CHG_SERVICE_URL", server.Url);
                Training training = Finished(LocalUser(owner), withStat, mode: mode);
                LoaderPopupPage dialog = null;

                // SyncAll's steps for trainings: the package of each online one, then the stats of offline ones
                SincroHelper.UploadAllTrainingsInfo(ref dialog);
                typeof(SincroHelper).GetMethod("UploadTrainingStats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { dialog });

                server.WaitFor("[training] stored run 1 of ivo: Running \"" + mode + "\"", "0.2 km in 60 s, 3 points");
                if (mode == "Offline")
                {
                    Assert.Equal(1, Reload(training).IdFromServer);
                }
                else
                {
                    Assert.False(Reload(training).ToSynk);
                }
                TrainingStat stat = DatabaseHelper.GetTrainingStatByLocalId(training.Id);
                Assert.False(stat.ToSync);
                Assert.DoesNotContain(DatabaseHelper.GetOfflineTrainingStatsToUpload(), s => s.TrainingId == training.Id);
                var run = server.Proxy().GetTrainingsV2(rival, "Running", "Challenge a real user", "", "ivo", 0, 0, 0).Single();
                Assert.Equal(0.2, run.Distance, 3);
                Assert.Equal(3, server.Proxy().GetTrainingPoints(run.OidFromServer.ToString()).Length);
            }
        }

        [Fact]
        public void AfterSkipTheRemainingTrainingsAreMarkedSkippedAndNotSent()
        {
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", "http://127.0.0.1:9/ChgService.asmx");
            Training training = Finished(LocalUser(7));
            LoaderPopupPage dialog = null;
            SincroHelper.Skip = true;

            SincroHelper.UploadAllTrainingsInfo(ref dialog);

            Assert.True(Reload(training).Skipped);
            Assert.True(Reload(training).ToSynk);
            Assert.All(DatabaseHelper.GetPointsForTraining(training.Id), p => Assert.True(p.Skipped));
            Assert.DoesNotContain(DatabaseHelper.GetTrainingsToUpload(false), t => t.Id == training.Id);
        }
    }
}
