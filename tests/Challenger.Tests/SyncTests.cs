/*
 * Tests what the sync sends to the service and what it leaves behind. The J tests run a phone
 * against a Server and watch both sides: a new account and a later profile change, an unreachable
 * service that keeps changes and error logs for the next try, the heard-about-us answer and the
 * rating prompt. The rest work in process on SincroHelper and DatabaseHelper. Finished stores a
 * training with its points and an optional stat; the theories check which trainings are picked for
 * upload. The last tests point CHG_SERVICE_URL at a refusing port to see what stays unsent.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The automatic sync on reaching the hub (J12), the "how did you hear about us" popup after it (J13) and the
    // rating prompt (J14); then what the sync selects, sends, marks as sent and skips.
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// xUnit builds one instance per test, so this holds the process's value from before each
        /// test for Dispose to restore.
        /// </summary>
        readonly string _ServiceUrl = Environment.GetEnvironmentVariable("CHG_SERVICE_URL");

        // The process is shared with other tests (and the phones they start inherit its environment).
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", _ServiceUrl);
            SincroHelper.Skip = false;
        }

        // Settings > "Activity selection" opens a new hub, which checks the sync again; returns what it printed.
        static string NewHub(Phone phone)
        {
            phone.TapLine("image: menuIcon.png");
            phone.WaitScreen("SettingsPage");
            // Only output after this point is returned, so earlier sync lines don't count in the
            // caller's checks.
            int start = phone.Output.Length;
            phone.TapLine("button: Activity selection");
            phone.WaitScreen("ActivitySelection");
            // Four seconds lets the new hub's sync, and any popup it shows, run before the output
            // is cut.
            phone.Wait(4);
            return phone.Output.Substring(start);
        }

        [Fact]
        public void J12_TheHubSendsTheNewAccountAndAProfileChangeThenHasNothingLeftToSend()
        {
            // The sign-up's sync stores the account; the server's Oid becomes the local user's
            // IdFromServer and ToSync is cleared. A weight change brings the loader back and sends
            // weight 64; the next hub has nothing to send and shows no loader.
            using (var server = new Server())
            using (var phone = new Phone(serviceUrl: server.Url))
            {
                phone.WaitScreen("StartPage");
                phone.Tap("Skip video");
                phone.WaitScreen("LoginPage");
                phone.Tap("Sign up");
                phone.WaitScreen("MandatoryFieldsPage");
                phone.FillMandatoryFields("dora@example.org", "dora", "secret1", "Dora", "Neri", 3);
                phone.TapLine("button: Next");
                phone.WaitScreen("OptionalFieldsPage");
                phone.TypeBelow("Weight in kg (optional)", "61");
                phone.PickBelow("Running or biking", 1);
                phone.TapLine("button: Subscribe");

                phone.WaitScreen("popup LoaderPopupPage");
                // The group captures the digits of the Oid the server assigned.
                var stored = Regex.Match(server.WaitFor("[user] stored dora@example.org (dora) as Oid"), @"as Oid (\d+)");
                server.WaitFor("[logs] stored 1 login log(s) of dora@example.org");
                phone.Wait(4);
                Assert.StartsWith("--- ActivitySelection", phone.Screen);
                using (var db = phone.Database())
                {
                    User user = db.Table<User>().Single();
                    Assert.Equal(int.Parse(stored.Groups[1].Value), user.IdFromServer);
                    Assert.False(user.ToSync);
                }

                phone.ChangeSettings(("Weight", "64"));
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
                server.Seed("erin@example.org", "erin");
                string home;
                using (var phone = Phone.AtHub(server, "erin@example.org"))
                {
                    home = phone.Home;
                    phone.ChangeSettings(("Weight", "66"));
                    phone.Quit();
                }
                // Same home, but a service on port 9 of the local machine, where the connection is
                // refused: the loader still runs, the user stays ToSync, and a Log row records the
                // failed UploadPurchases call.
                using (var phone = new Phone(home, "http://127.0.0.1:9/ChgService.asmx"))
                {
                    phone.WaitScreen("popup LoaderPopupPage");
                    phone.Wait(4);
                    phone.Quit();
                    using (var db = phone.Database())
                    {
                        Assert.True(db.Table<User>().Single().ToSync);
                        Assert.Contains(db.Table<Log>().ToList(), l => l.Text.Contains("UploadPurchases") && l.Text.Contains("Connection refused"));
                    }
                }
                // The server never saw the change while unreachable.
                Assert.DoesNotContain("weight 66", server.Output);
                using (var phone = new Phone(home, server.Url))
                {
                    // Started again with the real URL, the pending update and the stored logs are
                    // sent; afterwards ToSync is false and the Log table empty.
                    server.WaitFor("[user] updated erin@example.org", "weight 66", "[logs] stored");
                    phone.Wait(4);
                    using (var db = phone.Database())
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
                // Seeding with no info makes sign-in ask how the user heard about the app.
                server.Seed("gina@example.org", "gina", info: null);
                using (var phone = Phone.AtLogin(server))
                {
                    phone.SignIn("gina@example.org");
                    Assert.Contains("How did you hear about us?", phone.WaitScreen("popup InfoPopupPage"));
                    phone.Pick("[0 On Facebook", 5);
                    // The free-text entry is the item right after the picker; its text is what
                    // gets stored as Info.
                    phone.Do("type " + (phone.Item("picker:") + 1) + " Running club Torino");
                    phone.Wait(0);
                    phone.TapLine("button: Confirm");
                    phone.WaitScreen("ActivitySelection");
                    using (var db = phone.Database())
                    {
                        User user = db.Table<User>().Single();
                        Assert.Equal("Running club Torino", user.Info);
                        Assert.True(user.ToSync);
                    }
                    // The answer waits locally with ToSync until the next hub's sync sends it.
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
                // A user with completed trainings is sent to the store exactly once;
                // LastRatingDate is set to about now, and the next hub opens nothing.
                server.Seed("hugo@example.org", "hugo", completedTrainings: 2);
                using (var phone = Phone.AtHub(server, "hugo@example.org"))
                {
                    Assert.Single(Regex.Matches(phone.Output, Regex.Escape("[open] market://details/?id=challenger.droid")));
                    using (var db = phone.Database())
                    {
                        Assert.InRange(db.Table<User>().Single().LastRatingDate, DateTime.Now.AddMinutes(-2), DateTime.Now);
                    }
                    Assert.DoesNotContain("[open] market:", NewHub(phone));
                }
            }
        }

        // A finished run of 3 points (0.2 km in 60 s), with or without its stat.
        static Training Finished(User user, bool withStat = true, bool completed = true, bool toSynk = true, bool skipped = false, string mode = "No challenge")
        {
            // A random offset of up to 100000 minutes almost always gives each stored training a
            // different start.
            var start = new DateTime(2025, 5, 4, 9, 0, 0).AddMinutes(new Random().Next(100000));
            var training = new Training
            {
                UserId = user.Id,
                UserIdFromServer = user.IdFromServer,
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
            // Three points, two steps of 0.1, matching MyDistance 0.2.
            InProcess.Store(training, InProcess.Route(45.07, 3, 0.1));
            if (withStat)
            {
                using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    // The stat is inserted directly with ToSync true, as an unsent stat.
                    connection.Insert(new TrainingStat { TrainingId = training.Id, Distance = 0.2f, TotalTime = 60, AvSpeed = 12, AvPace = 5, ToSync = true });
                }
            }
            return training;
        }

        static Training Reload(Training training) => DatabaseHelper.GetTrainingByLocalId(training.Id);

        /// <summary>
        /// Only the first row is picked; each other row changes one condition (not completed,
        /// already sent, skipped, Offline mode, or a user whose IdFromServer is 0) and drops the
        /// training.
        /// </summary>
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
            User user = InProcess.SignedIn(serverUser ? 7 : 0);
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
                int owner = server.Seed("ivo@example.org", "ivo");
                int rival = server.Seed("lea@example.org", "lea");
                // Set before anything is sent so the SincroHelper calls reach this server; Dispose
                // restores it.
                Environment.SetEnvironmentVariable("CHG_SERVICE_URL", server.Url);
                Training training = Finished(InProcess.SignedIn(owner), withStat, mode: mode);
                LoaderPopupPage dialog = null;

                // SyncAll's steps for trainings: the package of each online one, then the stats of offline ones
                SincroHelper.UploadAllTrainingsInfo(ref dialog);
                // UploadTrainingStats is private and static, so it is invoked by reflection with
                // the dialog from the first step.
                typeof(SincroHelper).GetMethod("UploadTrainingStats", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { dialog });

                server.WaitFor("[training] stored run 1 of ivo: Running \"" + mode + "\"", "0.2 km in 60 s, 3 points");
                if (mode == "Offline")
                {
                    // An Offline training gets the server's id (run 1); an online one has its
                    // ToSynk cleared instead.
                    Assert.Equal(1, Reload(training).IdFromServer);
                }
                else
                {
                    Assert.False(Reload(training).ToSynk);
                }
                TrainingStat stat = DatabaseHelper.GetTrainingStatByLocalId(training.Id);
                Assert.False(stat.ToSync);
                Assert.DoesNotContain(DatabaseHelper.GetOfflineTrainingStatsToUpload(), s => s.TrainingId == training.Id);
                // The rival's search for challengeable Running runs, filtered by the owner's name,
                // must return exactly this training with its 0.2 km and 3 points.
                var run = server.Proxy().GetTrainingsV2(rival, "Running", "Challenge a real user", "", "ivo", 0, 0, 0).Single();
                Assert.Equal(0.2, run.Distance, 3);
                Assert.Equal(3, server.Proxy().GetTrainingPoints(run.OidFromServer.ToString()).Length);
            }
        }

        // Points of a sent training that the server could not take stay to send with the next sync.
        [Fact]
        public void PointsTheServerDidNotTakeStayToSend()
        {
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", "http://127.0.0.1:9/ChgService.asmx");
            Training training = Finished(InProcess.SignedIn(7));
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                // The points are given server training id 1, as after a sent training, so
                // UploadTrainingPoints tries to send them.
                connection.Execute("UPDATE TrainingPoint SET TrainingIdFromServer = 1 WHERE TrainingId = ?", training.Id);
            }
            LoaderPopupPage dialog = null;

            SincroHelper.UploadTrainingPoints(ref dialog);

            // With the connection refused, none of them is marked Synked.
            Assert.All(DatabaseHelper.GetPointsForTraining(training.Id), p => Assert.False(p.Synked));
        }

        [Fact]
        public void AfterSkipTheRemainingTrainingsAreMarkedSkippedAndNotSent()
        {
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", "http://127.0.0.1:9/ChgService.asmx");
            Training training = Finished(InProcess.SignedIn(7));
            LoaderPopupPage dialog = null;
            // With Skip set, UploadAllTrainingsInfo marks the training and its points Skipped
            // instead of sending them. ToSynk stays true, yet the Skipped flag keeps the training
            // out of GetTrainingsToUpload.
            SincroHelper.Skip = true;

            SincroHelper.UploadAllTrainingsInfo(ref dialog);

            Assert.True(Reload(training).Skipped);
            Assert.True(Reload(training).ToSynk);
            Assert.All(DatabaseHelper.GetPointsForTraining(training.Id), p => Assert.True(p.Skipped));
            Assert.DoesNotContain(DatabaseHelper.GetTrainingsToUpload(false), t => t.Id == training.Id);
        }
    }
}
