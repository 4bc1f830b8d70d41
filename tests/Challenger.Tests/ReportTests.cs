/*
 * Drives a phone through the end of a recorded training and checks the screens and messages that
 * follow: the result snapshot, the activity report, the text shared on Save and the list of
 * earlier trainings. The end-to-end tests start a Server and a Phone, seed users, and read back
 * what the phone shows, prints and stores. The helpers Record, RunAlone and NextAndSave chain taps
 * in the order the app needs: run, wait out the snapshot's countdown, Next, then Save. The last
 * tests build pages and grids in process with InProcess.Init and generated routes, so the map, the
 * report table and the winner rule are checked without a phone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Droid.ChgService;
using Challenger.Tests.Driver;
using Challenger.UserTrainings;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // After a finished training: the result snapshot (J29), the activity report (J30), the share after Save (J31)
    // and browsing my previous trainings (J32); then the snapshot map, the per-km table and the winner they rest on.
    // Runs use Data/run-report.txt (3.3 m/s) or Data/run-long.txt (500 m a second, 40 points).
    public class ReportTests
    {
        // From the training page: Start, run for a while, Pause > Complete; returns the snapshot page.
        static string Record(Phone phone, int seconds)
        {
            phone.StartRun();
            phone.Wait(seconds);
            // Finish returns the snapshot's screen text at once, so a caller can assert on it
            // while Next is still disabled.
            return phone.Finish();
        }

        // hub > No challenge > Start, a run, then the snapshot's countdown.
        static void RunAlone(Phone phone, int seconds)
        {
            phone.StartFromHub(0);
            Record(phone, seconds);
            // Next stays disabled during the snapshot's wait ("Please wait" in J29); 13 seconds
            // lets that run out so the caller can tap Next.
            phone.Wait(13);
        }

        // Next on the snapshot, then Save on the report: back at the hub; returns the shared text, all its lines.
        static string NextAndSave(Phone phone)
        {
            phone.TapLine("button: Next");
            phone.WaitScreen("ActivityReport");
            phone.Wait(1);
            phone.TapLine("button: Save");
            phone.WaitScreen("ActivitySelection");
            // Also waiting for "Avg power" means the share's later line has been printed before
            // the text is returned, not only the SEND line.
            return phone.WaitFor("[activity] android.intent.action.SEND", "Avg power");
        }

        /// <summary>
        /// The photo argument presets what the phone's media picker returns. Next starts disabled,
        /// the picked image replaces the route as a StreamImageSource, and Next writes a
        /// byte-identical PNG to the gallery before the report opens.
        /// </summary>
        [Fact]
        public void J29_APickedPhotoReplacesTheRouteAndNextSavesItAndOpensTheReport()
        {
            using (var server = new Server())
            {
                server.Seed("anna@example.org", "anna");
                using (var phone = Phone.AtHub(server, "anna@example.org", "run-report.txt", photo: "finish-photo.png"))
                {
                    phone.StartFromHub(0);
                    string snapshot = Record(phone, 10);
                    Assert.Contains("button: Next (disabled)", snapshot);
                    Assert.Contains("label: Please wait", snapshot);
                    phone.Wait(13);
                    phone.TapLine("button: Take photo");
                    phone.WaitFor("[media] picked " + Paths.Data("finish-photo.png"));
                    phone.Wait(1);
                    Assert.Contains("images: Xamarin.Forms.StreamImageSource", phone.Screen);
                    phone.TapLine("button: Next");
                    // The gallery line names the saved file; the group takes everything up to
                    // ".png" as its path.
                    string saved = Regex.Match(phone.WaitFor("[gallery] saved "), @"\[gallery\] saved (.*\.png)").Groups[1].Value;
                    Assert.Equal(File.ReadAllBytes(Paths.Data("finish-photo.png")), File.ReadAllBytes(saved));
                    string report = phone.WaitScreen("ActivityReport");
                    Assert.Contains("label: Activity type: No challenge", report);
                    Assert.Contains("label: A / You", report);
                }
            }
        }

        [Fact]
        public void J30_TheChallengeReportShowsTheWinnerAndTheKmTableAndTellsTheRival()
        {
            using (var server = new Server())
            {
                // The rival's run is stored straight through the service proxy: 7 points, 5
                // seconds and 0.011 km apart, so 0.066 km in 30 s. The runner then covers about 14
                // km in 28 s at 500 m a second and must win.
                int rita = server.Seed("rita@example.org", "rita", token: "rita-phone");
                var points = new List<TrainingPointWS>();
                for (int i = 0; i < 7; i++)
                {
                    // The seconds field is i*5 with two digits (00, 05 … 30), spanning the run's
                    // 30-second Start to End.
                    points.Add(new TrainingPointWS { TrainingRun = "0", IdFromServer = "0", SavedOn = $"05-04-2025 09:00:{i * 5:00}", Latitude = 45 + i * 0.0001, Longitude = 7.68, Altitude = 200, Speed = 8, ProgressiveDistance = i * 0.011 });
                }
                server.Proxy().SaveTrainingWS(new TrainingWS
                {
                    TrainingRunWS = new TrainingRunWS { Id = "0", User = rita.ToString(), Start = "05-04-2025 09:00:00", End = "05-04-2025 09:00:30", TrainingMode = "No challenge", TrainingType = "Running", ChallengerWith = "0", Share = true, Duration = 30 },
                    TrainingStatWS = new TrainingStatWS { IdFromServer = "0", TrainingRunId = "0", Distance = 0.066f, TotalTime = 30, AvSpeed = 8, AvPace = 7.5f },
                    TrainingPointsWS = points.ToArray(),
                    OsType = "Android"
                });
                server.Seed("anna@example.org", "anna");
                using (var phone = Phone.AtHub(server, "anna@example.org", "run-long.txt"))
                {
                    phone.StartFromHub(2, opponent: "rita");
                    phone.TapLine("label: rita");
                    phone.Wait(0);
                    phone.TapLine("button: Start");
                    phone.WaitScreen("TrainingPage");
                    Record(phone, 28);
                    phone.Wait(13);
                    phone.TapLine("button: Next");
                    phone.WaitScreen("ActivityReport");
                    // Waiting for the "Km 10" row means the per-km table has been filled; 28 s at
                    // 500 m a second reaches about 14 km.
                    string report = phone.WaitFor("label: Km 10");
                    Assert.Contains("label: You won!", report);
                    Assert.Contains("label: Activity type: Challenge a real user", report);
                    Assert.Contains("label: B / RITA (5/4/2025)", report);
                    // The rival is told through the push token seeded with the rival's account.
                    server.WaitFor("[push] to rita-phone: anna beat your training of 04/05/2025 09:00");
                    phone.Wait(0);
                    phone.TapLine("button: Save");
                    phone.WaitScreen("ActivitySelection");
                    // The runner's run is the server's second, linked to the rival's run 1 that
                    // was raced.
                    server.WaitFor("[training] stored run 2 of anna", "challenging run 1");
                }
            }
        }

        [Fact]
        public void J31_SaveSharesTheTrainingAsTextAndTheSyncSendsItOnce()
        {
            using (var server = new Server())
            {
                server.Seed("nina@example.org", "nina");
                using (var phone = Phone.AtHub(server, "nina@example.org", "run-report.txt"))
                {
                    // Unit index 1 switches to miles, so the share, the report summary and the
                    // stored run all use Mi.
                    phone.ChangeSettings(("Unit of measure", "1"));
                    RunAlone(phone, 10);
                    string shared = NextAndSave(phone);
                    // 10 s at 3.3 m/s is about 33 m, roughly 0.02 Mi, hence "0.0" and one digit,
                    // and "0m" since it is under a minute.
                    string miles = Regex.Match(shared, @"\[clipboard\] Nina Rossi ran (0\.0\d)Mi in 0m").Groups[1].Value;
                    // Carriage returns are dropped so the pattern's \n matches whatever the line
                    // ending.
                    Assert.Matches(@"\[activity\] android.intent.action.SEND Nina Rossi ran 0\.0\dMi in 0m\n Pace \d\d:\d\d min/Mi Avg power \d+w", shared.Replace("\r", ""));
                    // the report's summary gives the same miles
                    Assert.Matches(@"label: Avg power \(W\)\n\d+\. label: " + Regex.Escape(miles) + "\n", phone.Output.Replace("\r", ""));
                    // the sync sends the training and the count of completed ones
                    server.WaitFor("[training] stored run 1 of nina", "shared True", "[user] nina@example.org has completed 1 trainings");
                    // sent with its stat: nothing is left for the next visit of the hub
                    phone.Wait(2);
                    using (var db = phone.Database())
                    {
                        // Training's flag is spelled ToSynk and TrainingStat's ToSync; both must
                        // be cleared.
                        Assert.False(db.Table<Training>().Single().ToSynk);
                        Assert.False(db.Table<TrainingStat>().Single().ToSync);
                    }
                }
            }
        }

        /// <summary>
        /// Runs of 6 and 28 seconds at 500 m a second give about 3 km and 14 km. The training shown
        /// first has two table pages with "&lt;" disabled; "&gt;" moves on to rows from 11. Picking
        /// the other training leaves a single page, so "1/2" disappears.
        /// </summary>
        [Fact]
        public void J32_MyTrainingsPagesThroughTheKmTableOfThePickedTraining()
        {
            using (var server = new Server())
            {
                server.Seed("olga@example.org", "olga");
                using (var phone = Phone.AtHub(server, "olga@example.org", "run-long.txt"))
                {
                    RunAlone(phone, 6);
                    NextAndSave(phone);
                    phone.Wait(4);
                    RunAlone(phone, 28);
                    NextAndSave(phone);
                    phone.Wait(4);
                    phone.TapLine("button: My trainings");
                    string page = phone.WaitScreen("UserPreviousTrainings");
                    Assert.True(page.Contains("label: 1/2"), page);
                    Assert.Contains("button: < (disabled)", page);
                    phone.TapLine("button: >");
                    phone.Wait(0);
                    Assert.Contains("label: 2/2", phone.Screen);
                    Assert.Matches(@"\n\d+\. label: 11\n", phone.Screen);
                    phone.Pick("picker:", 1);
                    Assert.DoesNotContain("1/2", phone.Screen);
                    // The picked training's distance shows one digit before the point, as about 3
                    // km does.
                    Assert.True(Regex.IsMatch(phone.Screen, @"label: Distance \(Km\)\n\d+\. label: \d\.\d"), phone.Screen);
                }
            }
        }

        [Fact]
        public void TheSnapshotOfASoloRunDrawsItsRouteAndAChallengeKeepsBothStarts()
        {
            InProcess.Init();
            var mine = InProcess.Route(45, 5, 0.1);
            // A solo snapshot has one polyline, its own route, and no circles.
            var solo = (CustomMap)InProcess.Views(new SnapshotPage(new Training { MyDistance = 0.4 }, null, mine, null, 0.4, 0, SnapshotType.Alone)).First(v => v is CustomMap);
            Assert.Empty(solo.Circles);
            Assert.Equal(mine.Select(p => p.Latitude), solo.Polylines.Single().Positions.Select(p => p.Latitude));

            var ghost = InProcess.Route(45.5, 5, 0.1);
            // With a rival, two circles mark the starts; the polyline is still the leader's route.
            var race = (CustomMap)InProcess.Views(new SnapshotPage(new Training { MyDistance = 0.4, OppoDistance = 0.3 }, new Training(), mine, ghost, 0.4, 0.3, SnapshotType.MySelf)).First(v => v is CustomMap);
            Assert.Equal(2, race.Circles.Count);
            // the winner's route, with the rival's marker where the rival got to on it
            Assert.Equal(mine.Select(p => p.Latitude), race.Polylines.Single().Positions.Select(p => p.Latitude));
            // The rival's 0.3 against my 0.4 is three of the route's four steps, each about 0.0009
            // degrees of latitude, so 45.0027 to four places.
            Assert.Equal(45.0027, race.Circles[1].Center.Latitude, 4);
        }

        [Theory]
        // unit, step, whole distance in that unit, with a rival, the first-column labels
        [InlineData("Km", 2, 5, false, "Km 1|Km 3|Km 5")]
        [InlineData("Mi", 1, 2, false, "Mi 1|Mi 2")]
        [InlineData("Km", 1, 2, true, "Km 1|Km 2")]
        public void TheReportTableHasARowPerStepWithTheRivalBesideMe(string um, int step, int total, bool rival, string labels)
        {
            InProcess.Init();
            var points = InProcess.Route(45, 60, 0.1);
            // Each cell comes back with Row, Col and View; the final flag is true only without a
            // rival.
            var rows = LayoutHelper.GetReportDistanceGrid(new Training(), rival ? new Training() : null, 0, 30, um, Color.White, Color.White, total, step, points, rival ? InProcess.Route(45.5, 60, 0.1) : null, !rival);
            // Labels start at 1 and add the step while they stay within the total: step 2 over 5
            // gives 1, 3, 5; step 1 over 2 gives 1, 2.
            Assert.Equal(labels, string.Join("|", rows.Where(r => r.Col == 0).Select(r => ((Label)r.View).Text)));
            // Each row has 7 cells alone and 13 with a rival beside them.
            Assert.All(rows.GroupBy(r => r.Row), row => Assert.Equal(rival ? 13 : 7, row.Count()));
        }

        [Theory]
        [InlineData(5.0, 4.0, "You won!")]
        [InlineData(5.0, 5.0, "You won!")]
        [InlineData(4.0, 5.0, "You lost")]
        public void TheWinnerIsWhoeverCoveredAtLeastTheRivalsDistance(double mine, double rival, string box)
        {
            InProcess.Init();
            var training = new Training { MyDistance = mine, OppoDistance = rival };
            // A tie counts as a win: 5.0 against 5.0 shows "You won!", and AmIWinner must agree
            // with the label in every case.
            Assert.Equal(box, ((Label)LayoutHelper.GetWinnerBox(training, new Training())).Text);
            Assert.Equal(box == "You won!", TrainingHelper.AmIWinner(training, new Training()));
        }

        [Theory]
        [InlineData("0", "1|2|3|4|5|6|7|8|9|10", 2)]
        [InlineData("1", "1|2|3|4|5|6|7|8", 1)]
        public void MyTrainingsTableCountsStepsInTheChosenUnitTenRowsAPage(string miles, string firstPage, int pages)
        {
            User user = InProcess.SignedIn();
            // 133 points make 132 steps of 0.1, matching MyDistance 13.2.
            InProcess.Store(new Training { UserId = user.Id, TrainingType = "Running", StartOn = new DateTime(2025, 5, 4, 9, 0, 0), Duration = 3600, MyDistance = 13.2, Completed = true }, InProcess.Route(45, 133, 0.1));
            // In km, 13 steps at ten rows a page give two pages starting 1–10; with Miles "1",
            // 13.2 km is about 8.2 Mi, so rows 1–8 on one page.
            DatabaseHelper.SaveSettings(new Dictionary<string, string> { ["Miles"] = miles });
            try
            {
                var page = new UserPreviousTrainings();
                var grid = page.FindByName<Grid>("TrainingStepGrid");
                // Only column-0 cells, ordered by row, hold the step labels.
                Assert.Equal(firstPage, string.Join("|", grid.Children.Where(c => Grid.GetColumn(c) == 0).OrderBy(Grid.GetRow).Select(c => ((Label)c).Text)));
                Assert.Equal("1/" + pages, page.FindByName<Label>("PageTableNumberLabel").Text);
            }
            finally
            {
                // The unit is put back even when an assertion fails, so the miles setting doesn't
                // reach later in-process tests.
                DatabaseHelper.SaveSettings(new Dictionary<string, string> { ["Miles"] = "0" });
            }
        }
    }
}
