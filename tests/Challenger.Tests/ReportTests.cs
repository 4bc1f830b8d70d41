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
using static Challenger.Tests.SyncTests;

namespace Challenger.Tests
{
    // After a finished training: the result snapshot (J29), the activity report (J30), the share after Save (J31)
    // and browsing my previous trainings (J32); then the snapshot map, the per-km table and the winner they rest on.
    // Runs use Data/run-report.txt (3.3 m/s) or Data/run-long.txt (500 m a second, 40 points).
    public class ReportTests
    {
        static Dictionary<string, string> Track(string file, string photo = null)
        {
            var env = new Dictionary<string, string> { ["CHG_GPS_TRACK"] = Paths.Data(file) };
            if (photo != null)
            {
                env["CHG_MEDIA_FILE"] = Paths.Data(photo);
            }
            return env;
        }

        // From the training page: Start, run for a while, Pause > Complete; returns the snapshot page.
        static string Record(Phone phone, int seconds)
        {
            phone.WaitScreen("TrainingPage");
            Tap(phone, "button: Start");
            Wait(phone, seconds);
            Tap(phone, "button: Pause");
            phone.WaitScreen("alert");
            phone.Do("tap 1");
            return phone.WaitScreen("SnapshotPage");
        }

        // hub: Running, and the opponent type (0 no challenge, 2 a real user).
        static void Opponent(Phone phone, int type)
        {
            phone.Pick("[0 Running | 1 Biking]", 0);
            Wait(phone, 0);
            phone.Pick("[0 No challenge", type);
            Wait(phone, 0);
        }

        // hub > No challenge > Start, a run, then the snapshot's countdown.
        static void RunAlone(Phone phone, int seconds)
        {
            Opponent(phone, 0);
            Tap(phone, "button: Start");
            Record(phone, seconds);
            Wait(phone, 13);
        }

        // Next on the snapshot, then Save on the report: back at the hub.
        static string NextAndSave(Phone phone)
        {
            Tap(phone, "button: Next");
            phone.WaitScreen("ActivityReport");
            Wait(phone, 1);
            Tap(phone, "button: Save");
            phone.WaitScreen("ActivitySelection");
            return phone.WaitFor("[activity] android.intent.action.SEND");
        }

        [Fact]
        public void J29_APickedPhotoReplacesTheRouteAndNextSavesItAndOpensTheReport()
        {
            using (var server = new Server())
            {
                Seed(server, "anna@example.org", "anna");
                using (var phone = SignedIn(server, "anna@example.org", Track("run-report.txt", "finish-photo.png")))
                {
                    Opponent(phone, 0);
                    Tap(phone, "button: Start");
                    string snapshot = Record(phone, 10);
                    Assert.Contains("button: Next (disabled)", snapshot);
                    Assert.Contains("label: Please wait", snapshot);
                    Wait(phone, 13);
                    Tap(phone, "button: Take photo");
                    phone.WaitFor("[media] picked " + Paths.Data("finish-photo.png"));
                    Wait(phone, 1);
                    Assert.Contains("images: Xamarin.Forms.StreamImageSource", phone.Screen);
                    Tap(phone, "button: Next");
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
                int rita = Seed(server, "rita@example.org", "rita", token: "rita-phone");
                var points = new List<TrainingPointWS>();
                for (int i = 0; i < 7; i++)
                {
                    points.Add(new TrainingPointWS { TrainingRun = "0", IdFromServer = "0", SavedOn = $"05-04-2025 09:00:{i * 5:00}", Latitude = 45 + i * 0.0001, Longitude = 7.68, Altitude = 200, Speed = 8, ProgressiveDistance = i * 0.011 });
                }
                server.Proxy().SaveTrainingWS(new TrainingWS
                {
                    TrainingRunWS = new TrainingRunWS { Id = "0", User = rita.ToString(), Start = "05-04-2025 09:00:00", End = "05-04-2025 09:00:30", TrainingMode = "No challenge", TrainingType = "Running", ChallengerWith = "0", Share = true, Duration = 30 },
                    TrainingStatWS = new TrainingStatWS { IdFromServer = "0", TrainingRunId = "0", Distance = 0.066f, TotalTime = 30, AvSpeed = 8, AvPace = 7.5f },
                    TrainingPointsWS = points.ToArray(),
                    OsType = "Android"
                });
                Seed(server, "anna@example.org", "anna");
                using (var phone = SignedIn(server, "anna@example.org", Track("run-long.txt")))
                {
                    Opponent(phone, 2);
                    Below(phone, "type", "Opponent", "rita");
                    Tap(phone, "button: Find opponent");
                    phone.WaitScreen("alert");
                    phone.Do("tap 1");
                    phone.WaitScreen("WelcomePage");
                    Tap(phone, "label: rita");
                    Wait(phone, 0);
                    Tap(phone, "button: Start");
                    Record(phone, 28);
                    Wait(phone, 13);
                    Tap(phone, "button: Next");
                    phone.WaitScreen("ActivityReport");
                    string report = phone.WaitFor("label: Km 10");
                    Assert.Contains("label: You won!", report);
                    Assert.Contains("label: Activity type: Challenge a real user", report);
                    Assert.Contains("label: B / RITA (5/4/2025)", report);
                    server.WaitFor("[push] to rita-phone: anna beat your training of 04/05/2025 09:00");
                    Tap(phone, "button: Save");
                    phone.WaitScreen("ActivitySelection");
                    server.WaitFor("[training] stored run 2 of anna", "challenging run 1");
                }
            }
        }

        [Fact]
        public void J31_SaveSharesTheTrainingAsTextAndTheSyncSendsItOnce()
        {
            using (var server = new Server())
            {
                Seed(server, "nina@example.org", "nina");
                using (var phone = SignedIn(server, "nina@example.org", Track("run-report.txt")))
                {
                    RunAlone(phone, 10);
                    string shared = NextAndSave(phone);
                    Assert.Matches(@"\[clipboard\] Nina Rossi ran 0\.0\dKm in 0m", shared);
                    Assert.Matches(@"\[activity\] android.intent.action.SEND Nina Rossi ran 0\.0\dKm in 0m\n Pace \d\d:\d\d min/Km Avg power \d+w", shared.Replace("\r", ""));
                    server.WaitFor("[training] stored run 1 of nina", "shared True");
                    // sent with its stat: nothing is left for the next visit of the hub
                    Wait(phone, 2);
                    using (var db = Database(phone))
                    {
                        Assert.False(db.Table<Training>().Single().ToSynk);
                        Assert.False(db.Table<TrainingStat>().Single().ToSync);
                    }
                }
            }
        }

        [Fact]
        public void J32_MyTrainingsPagesThroughTheKmTableOfThePickedTraining()
        {
            using (var server = new Server())
            {
                Seed(server, "olga@example.org", "olga");
                using (var phone = SignedIn(server, "olga@example.org", Track("run-long.txt")))
                {
                    RunAlone(phone, 6);
                    NextAndSave(phone);
                    Wait(phone, 4);
                    RunAlone(phone, 28);
                    NextAndSave(phone);
                    Wait(phone, 4);
                    Tap(phone, "button: My trainings");
                    string page = phone.WaitScreen("UserPreviousTrainings");
                    Assert.True(page.Contains("label: 1/2"), page);
                    Assert.Contains("button: < (disabled)", page);
                    Tap(phone, "button: >");
                    Wait(phone, 0);
                    Assert.Contains("label: 2/2", phone.Screen);
                    Assert.Matches(@"\n\d+\. label: 11\n", phone.Screen);
                    phone.Pick("picker:", 1);
                    Wait(phone, 0);
                    Assert.DoesNotContain("1/2", phone.Screen);
                    Assert.True(Regex.IsMatch(phone.Screen, @"label: Distance \(Km\)\n\d+\. label: \d\.\d"), phone.Screen);
                }
            }
        }

        static IEnumerable<Element> Views(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                foreach (var view in Views(child))
                {
                    yield return view;
                }
            }
        }

        // Points going north, 100 m apart.
        static List<TrainingPoint> Route(double lat, int count)
        {
            return Enumerable.Range(0, count).Select(i => new TrainingPoint { Latitude = lat + i * 0.0009, Longitude = 7.68, Altitude = 200 + i, Speed = 12, ProgressiveDistance = i * 0.1, SavedOn = new DateTime(2025, 5, 4, 9, 0, 0).AddSeconds(i * 30) }).ToList();
        }

        [Fact]
        public void TheSnapshotOfASoloRunDrawsItsRouteAndAChallengeKeepsBothStarts()
        {
            InProcess.Init();
            var mine = Route(45, 5);
            var solo = (CustomMap)Views(new SnapshotPage(new Training { MyDistance = 0.4 }, null, mine, null, 0.4, 0, SnapshotType.Alone)).First(v => v is CustomMap);
            Assert.Empty(solo.Circles);
            Assert.Equal(mine.Select(p => p.Latitude), solo.Polylines.Single().Positions.Select(p => p.Latitude));

            var ghost = Route(45.5, 5);
            var race = (CustomMap)Views(new SnapshotPage(new Training { MyDistance = 0.4, OppoDistance = 0.3 }, new Training(), mine, ghost, 0.4, 0.3, SnapshotType.MySelf)).First(v => v is CustomMap);
            Assert.Equal(2, race.Circles.Count);
            // the winner's route, with the rival's marker where the rival got to on it
            Assert.Equal(mine.Select(p => p.Latitude), race.Polylines.Single().Positions.Select(p => p.Latitude));
            Assert.Equal(45.0027, race.Circles[1].Center.Latitude, 4);
        }

        [Theory]
        // unit, step, whole distance in that unit, with a rival, the first-column labels
        [InlineData("Km", 1, 3, false, "Km 1|Km 2|Km 3")]
        [InlineData("Km", 2, 5, false, "Km 1|Km 3|Km 5")]
        [InlineData("Mi", 1, 2, false, "Mi 1|Mi 2")]
        [InlineData("Km", 1, 2, true, "Km 1|Km 2")]
        public void TheReportTableHasARowPerStepWithTheRivalBesideMe(string um, int step, int total, bool rival, string labels)
        {
            InProcess.Init();
            var points = Route(45, 60);
            var rows = LayoutHelper.GetReportDistanceGrid(new Training(), rival ? new Training() : null, 0, 30, um, Color.White, Color.White, total, step, points, rival ? Route(45.5, 60) : null, !rival);
            Assert.Equal(labels, string.Join("|", rows.Where(r => r.Col == 0).Select(r => ((Label)r.View).Text)));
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
            Assert.Equal(box, ((Label)LayoutHelper.GetWinnerBox(training, new Training())).Text);
            Assert.Equal(box == "You won!", TrainingHelper.AmIWinner(training, new Training()));
        }

        [Theory]
        [InlineData("0", "1|2|3|4|5|6|7|8|9|10", 2)]
        [InlineData("1", "1|2|3|4|5|6|7|8", 1)]
        public void MyTrainingsTableCountsStepsInTheChosenUnitTenRowsAPage(string miles, string firstPage, int pages)
        {
            User user = LocalUser(0);
            var start = new DateTime(2025, 5, 4, 9, 0, 0);
            var training = new Training { UserId = user.Id, TrainingType = "Running", StartOn = start, Duration = 3600, MyDistance = 13.2, Completed = true };
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                connection.Insert(training);
                foreach (var point in Route(45, 133))
                {
                    point.TrainingId = training.Id;
                    connection.Insert(point);
                }
            }
            SettingsHelper.LoggedUserId = user.Id;
            DatabaseHelper.SaveSettings(new Dictionary<string, string> { ["Miles"] = miles });
            try
            {
                var page = new UserPreviousTrainings();
                var grid = page.FindByName<Grid>("TrainingStepGrid");
                Assert.Equal(firstPage, string.Join("|", grid.Children.Where(c => Grid.GetColumn(c) == 0).OrderBy(Grid.GetRow).Select(c => ((Label)c).Text)));
                Assert.Equal("1/" + pages, page.FindByName<Label>("PageTableNumberLabel").Text);
            }
            finally
            {
                DatabaseHelper.SaveSettings(new Dictionary<string, string> { ["Miles"] = "0" });
            }
        }
    }
}
