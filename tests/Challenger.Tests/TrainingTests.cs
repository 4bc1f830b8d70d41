/*
 * Tests the running flows end to end: each test starts a test server and a simulated phone that is
 * signed in at the hub and replays a GPS track file. The test moves through screens by picking
 * modes, tapping lines of the screen dump and answering alerts. It waits for screen names or for
 * lines the driver writes to its output log, such as speech, pushes and launched activities. It
 * then opens the phone's local database to check the Training, TrainingStat and TrainingPoint
 * rows. SeedRun puts another user's run on the server, so that seeding must happen before the
 * phone searches. Each database handle is disposed before the phone goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Droid.ChgService;
using Challenger.Tests.Driver;
using Xunit;

namespace Challenger.Tests
{
    // Running from the hub (J9): a free run (J16), offline (J17), racing the latest offline run (J18), racing a past run
    // found on the server (J19), resuming (J21), the map screen (J22), the bars (J24), voice (J25), music (J26) and
    // leaving a run (J27). The phone runs the tracks in Data/: run-25s (12 km/h), run-fast-24s (18 km/h), run-stop-go
    // (12 km/h with a 10 s stop), run-stop-run (12 km/h, a 12 s stop after 40 s and one 15 s later), run-long (500 m a second); bob-40s
    // and bob-90s (10 km/h) are the runs another user uploaded.
    public class TrainingTests
    {
        // A run stored on the server as its owner's app uploads it after a sync: a point every 5 s of the track, each
        // with the distance so far (km) and the speed (km/h).
        static void SeedRun(Server server, int userOid, string track, DateTime start)
        {
            // Track rows are comma-separated latitude, longitude and altitude, read with the
            // invariant culture so a comma locale cannot break the parse; blank lines and lines
            // starting with # are skipped. Each kept row stands for one second, which is why row i
            // is stamped start + i seconds.
            var positions = File.ReadAllLines(Paths.Data(track)).Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
            var points = new List<TrainingPointWS>();
            // Running total in km, built from the distance between each pair of consecutive rows,
            // so every stored point carries the distance covered so far.
            double km = 0;
            for (int i = 0; i < positions.Count; i++)
            {
                if (i > 0)
                {
                    km += LocationHelper.LatLonToKm(positions[i - 1][0], positions[i - 1][1], positions[i][0], positions[i][1]);
                }
                // Keeps row 0, every fifth row and the last row, so there is one point per 5 s.
                // Example: 41 rows (0..40) give points 0, 5, ..., 40, which is 9 points; the last
                // row is already a multiple of 5 and is not added twice.
                if (i % 5 == 0 || i == positions.Count - 1)
                {
                    // Speed is the average speed so far in km/h, km / i s * 3600, for example 0.05
                    // km after 18 s gives 10 km/h. The first row gets 0 because no time has passed
                    // yet.
                    points.Add(new TrainingPointWS
                    {
                        TrainingRun = "1",
                        SavedOn = start.AddSeconds(i).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                        Latitude = positions[i][0],
                        Longitude = positions[i][1],
                        Altitude = positions[i][2],
                        RealAltitude = positions[i][2],
                        Speed = i == 0 ? 0 : (float)(km / i * 3600),
                        ProgressiveDistance = km
                    });
                }
            }
            // The first row is time 0, so n rows make n - 1 seconds. The track has to cover some
            // distance, because km is the divisor of the pace.
            int seconds = positions.Count - 1;
            // Pace in minutes per km. Example: 40 s over 0.111 km is 0.667 / 0.111, about 6.0
            // min/km, which is the 06'00" the search list shows in the download test.
            float pace = (float)(seconds / 60.0 / km);
            // One upload carries the run header, its stat and its points, with dates in the
            // MM-dd-yyyy HH:mm:ss form used elsewhere in this file. The run is shared, which lets
            // other users find it in a search.
            server.Proxy().SaveTrainingWS(new TrainingWS
            {
                TrainingRunWS = new TrainingRunWS
                {
                    Id = "0",
                    User = userOid.ToString(),
                    Start = start.ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    End = start.AddSeconds(seconds).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    TrainingMode = "No challenge",
                    TrainingType = "Running",
                    ChallengerWith = "0",
                    Share = true,
                    Duration = seconds,
                    AvPace = pace
                },
                TrainingStatWS = new TrainingStatWS { Distance = (float)km, TotalTime = seconds, AvSpeed = (float)(km / seconds * 3600), AvPace = pace },
                TrainingPointsWS = points.ToArray(),
                OsType = "Android",
                ChgVersion = "Free(test)"
            });
        }

        // ann on the server, and a fresh phone running the track, signed in as ann, at the hub.
        static Phone AtHub(Server server, string track)
        {
            // Seed returns the new user's server id; SeedBob uses that return value as the owner
            // of the uploaded run.
            server.Seed("ann@example.com", "ann");
            return Phone.AtHub(server, "ann@example.com", track);
        }

        // bob on the server, with a run of the track three hours ago.
        static void SeedBob(Server server, string track)
        {
            // The run is dated three hours back, so in the search theory it is older than the
            // phone user's own run seeded two hours back.
            SeedRun(server, server.Seed("bob@example.com", "bob"), track, DateTime.Now.AddHours(-3));
        }

        // hub > a real user > bob's run > Start: the training page of the race.
        static void RaceBob(Phone phone)
        {
            // Mode index 2 is the one whose hub fields include Opponent and Find opponent, as the
            // first test checks. The opponent run must already be seeded, or the list has no bob
            // row to tap.
            phone.StartFromHub(2, opponent: "bob");
            phone.TapLine("label: bob");
            phone.TapLine("button: Start");
            phone.WaitScreen("TrainingPage");
        }

        /// <summary>
        /// Screen dumps list one element per line as "N. kind: text", which is why the patterns
        /// passed in start each line with \d+\.
        /// </summary>
        static void Shows(string screen, string pattern)
        {
            // The failure message carries both the pattern and the whole dump, so a failed match
            // shows what was on screen.
            Assert.True(Regex.IsMatch(screen, pattern), "no [" + pattern + "] on\n" + screen);
        }

        [Fact]
        public void J9_TheHubShowsTheFieldsOfEachOpponentModeAndOpensMyTrainings()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                string hub = phone.Screen;
                // The picker dump lists its options with their indices and ends with "= " and the
                // current choice.
                Assert.Contains("picker:  [0 Running | 1 Biking] = Running", hub);
                Assert.Contains("= No challenge", hub);
                // The trailing \n makes the check match the Opponent label on its own line and not
                // a longer label that starts the same way.
                Assert.DoesNotContain("label: Opponent\n", hub);
                Assert.Contains("button: Start", hub);

                // Picks option 2 of the picker whose dump starts with "[0 No challenge".
                phone.Pick("[0 No challenge", 2);
                string real = phone.Screen;
                Assert.Contains("label: Opponent\n", real);
                Assert.Contains("label: Pace", real);
                Assert.Contains("label: Duration", real);
                Assert.Contains("label: Distance (Km)", real);
                Assert.Contains("button: Find opponent", real);

                phone.Pick("[0 No challenge", 1);
                string myself = phone.Screen;
                Assert.DoesNotContain("label: Opponent\n", myself);
                Assert.Contains("button: Load my training", myself);
                // ann's last run on the server has no stat to race: the error, then the hub again
                server.Proxy().SaveTrainingV3(new TrainingRunWS { Id = "0", User = "1", Start = DateTime.Now.AddHours(-1).ToString("MM-dd-yyyy HH:mm:ss", CultureInfo.InvariantCulture), TrainingMode = "No challenge", TrainingType = "Running", ChallengerWith = "0", Duration = 40 }, "Android", "Free(test)");
                // The stored run has no stat, so two alerts follow in turn: Answer returns the
                // confirmation text and answers it, then the download error, and after that the
                // hub comes back.
                phone.TapLine("button: Race my last training");
                Assert.Contains("Race against your last training?", phone.Answer());
                Assert.Contains("The training could not be downloaded.", phone.Answer());
                phone.WaitScreen("ActivitySelection");

                // Option 6 swaps the Start button for Resume Activity.
                phone.Pick("[0 No challenge", 6);
                Assert.Contains("button: Resume Activity", phone.Screen);

                phone.TapLine("button: My trainings");
                Assert.Contains("label: Select a training", phone.WaitScreen("UserPreviousTrainings"));
            }
        }

        [Fact]
        public void J16_AFreeRunShowsDistancePaceAndTimeAndItsFinishStoresTheRun()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-fast-24s.txt"))
            {
                phone.StartFromHub(0);
                phone.StartRun();
                phone.Wait(16);
                // time, speed (km/h) and average pace (min/km) of the runner, none for an opponent
                string running = phone.Screen;
                // Each block is three consecutive lines: the runner's value, the caption and the
                // opponent's value. The opponent's value stays at zero in a free run.
                Shows(running, @"\d+\. label: 0:00:1\d\n\d+\. label: Duration \(h:mm:ss\)\n\d+\. label: 0:00:00");
                // 18 km/h is the speed of this track. At that speed the pace is 3:20 min/km, so
                // the pace pattern accepts 03 or 04 minutes while the average settles.
                Shows(running, @"\d+\. label: 018\.0\n\d+\. label: Speed \(Kmh\)\n\d+\. label: 00\.00");
                Shows(running, @"\d+\. label: 0[34]:\d\d\n\d+\. label: Avg pace \(min/Km\)\n\d+\. label: 00:00");
                phone.Wait(10);
                // and the distance (km), a tenth shown once passed
                Shows(phone.Screen, @"\d+\. label: 000\.1\n\d+\. label: Distance \(Km\)\n\d+\. label: 000\.0");
                Assert.Contains("[screen] kept on", phone.Output);
                phone.Finish();
                Assert.Contains("[speech] Finish", phone.Output);

                using (var db = phone.Database())
                {
                    Training run = db.Table<Training>().Single();
                    Assert.True(run.Completed);
                    Assert.Equal("No challenge", run.TrainingMode);
                    Assert.Equal("Running", run.TrainingType);
                    Assert.Equal(0, run.ChallengerWith);
                    // The track lasts 24 s; the upper bound leaves room for the time it takes to
                    // tap Finish.
                    Assert.InRange(run.Duration, 24, 31);
                    // At 18 km/h, 24 s of track is 0.12 km.
                    Assert.InRange(run.MyDistance, 0.1, 0.125);
                    TrainingStat stat = db.Table<TrainingStat>().Single();
                    Assert.Equal(run.Id, stat.TrainingId);
                    // The stat row is written at finish and must agree with the run row on
                    // distance and time, and its TrainingId links it to that run.
                    Assert.Equal(run.MyDistance, stat.Distance, 3);
                    Assert.Equal(run.Duration, stat.TotalTime);
                    // a point about every 5 s, each with the distance so far
                    List<TrainingPoint> points = db.Table<TrainingPoint>().Where(p => p.TrainingId == run.Id).ToList();
                    // About 25 to 30 s with a point every 5 s gives 5 to 7 points.
                    Assert.InRange(points.Count, 5, 7);
                    Assert.Equal(run.MyDistance, points.Max(p => p.ProgressiveDistance), 6);
                    // The first point is skipped because its speed can still be 0 at the start.
                    Assert.All(points.Skip(1), p => Assert.Equal(18.0, p.Speed, 0));
                }
            }
        }

        [Fact]
        public void J17_AnOfflineRunIsStoredAsOffline()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                // Option 4 is the offline mode; 8 s at 12 km/h is about 0.027 km, which clears the
                // 0.02 check.
                phone.StartFromHub(4);
                phone.StartRun();
                phone.Wait(8);
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training run = db.Table<Training>().Single();
                    Assert.True(run.Completed);
                    Assert.Equal("Offline", run.TrainingMode);
                    Assert.True(run.MyDistance > 0.02);
                    Assert.Single(db.Table<TrainingStat>().ToList());
                }
            }
        }

        [Fact]
        public void J18_RacingTheLatestOfflineRunStartsItsGhostAtTheStart()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                // the latest offline run: 0.25 km in 90 s
                using (var db = phone.Database())
                {
                    User ann = db.Table<User>().Single();
                    // A completed offline run of 0.25 km in 90 s, which is 10 km/h; a slower pace
                    // than the 12 km/h track lets the phone win.
                    var earlier = new Training { UserId = ann.Id, UserIdFromServer = ann.IdFromServer, TrainingMode = "Offline", TrainingType = "Running", StartOn = DateTime.Now.AddDays(-1), EndOn = DateTime.Now.AddDays(-1).AddSeconds(90), Duration = 90, MyDistance = 0.25, LastDistance = 0.25, ChallengerNickname = "ann", Completed = true };
                    db.Insert(earlier);
                    for (int i = 0; i <= 18; i++)
                    {
                        // 19 points, 5 s apart from 0 to 90 s, whose ProgressiveDistance climbs
                        // evenly to 0.25 km at i = 18, so the ghost has a distance for each step
                        // of its replay.
                        db.Insert(new TrainingPoint { TrainingId = earlier.Id, SavedOn = earlier.StartOn.AddSeconds(i * 5), Latitude = 45.47 + i * 0.000125, Longitude = 9.19, Altitude = 118, Speed = 10, ProgressiveDistance = i * 0.25 / 18 });
                    }
                    db.Insert(new TrainingStat { TrainingId = earlier.Id, Distance = 0.25f, TotalTime = 90, AvSpeed = 10, AvPace = 6 });
                }
                // Option 5 races the latest offline run, and that is the run just inserted.
                phone.StartFromHub(5);
                phone.StartRun();
                phone.Wait(7);
                phone.Finish();
                // 7 s at 12 km/h against 7 s at 10 km/h
                Assert.Contains("[speech] You won!", phone.Output);

                using (var db = phone.Database())
                {
                    // Ids grow with each insert, so the highest Id is the race row and not the
                    // earlier run.
                    Training race = db.Table<Training>().OrderByDescending(t => t.Id).First();
                    Assert.True(race.Completed);
                    Assert.Equal("Offline", race.TrainingMode);
                    // InitialTotalDistance copies the ghost run's full 0.25 km. OppoDistance
                    // starts from the ghost's start: after 7 s at 10 km/h that is about 0.019 km,
                    // well below 0.03.
                    Assert.Equal(0.25, race.InitialTotalDistance, 3);
                    Assert.InRange(race.OppoDistance, 0, 0.03);
                    Assert.True(race.MyDistance >= race.OppoDistance);
                }
            }
        }

        [Fact]
        public void J19_RacingAnotherUsersRunDownloadsItAndRacesItsGhost()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                SeedBob(server, "bob-40s.txt");
                string found = phone.StartFromHub(2, opponent: "bob");
                // One result row is the name, then a date / time line, then the distance 0.11 and
                // the pace 06'00". The doubled quote is a single quote in the verbatim string.
                Shows(found, @"\d+\. label: bob\n\d+\. label: \d\d\.\d\d\.\d\d / \d\d:\d\d\n\d+\. label: 0\.11\n\d+\. label: 06'00""");
                phone.TapLine("label: bob");
                phone.TapLine("button: Start");
                string page = phone.WaitScreen("TrainingPage");
                Assert.Contains("label: bob / ", page);

                using (var db = phone.Database())
                {
                    // the download: bob's run, its 9 points and its stat; the race points at it
                    Training ghost = db.Table<Training>().Single(t => t.IdFromServer == 1);
                    Assert.Equal("bob", ghost.ChallengerNickname);
                    // Nine points and 0.111 km match what SeedRun builds from this track (see its
                    // every-fifth-row rule).
                    Assert.Equal(9, db.Table<TrainingPoint>().Count(p => p.TrainingId == ghost.Id));
                    Assert.Equal(0.111, db.Table<TrainingStat>().Single(s => s.TrainingId == ghost.Id).Distance, 3);
                    Training race = db.Table<Training>().Single(t => t.Id != ghost.Id);
                    // ChallengerWith holds the server id of the raced run, and the race's
                    // InitialTotalDistance is copied from that run's stat.
                    Assert.Equal(1, race.ChallengerWith);
                    Assert.Equal("Challenge a real user", race.TrainingMode);
                    Assert.Equal(0.111, race.InitialTotalDistance, 3);
                }

                phone.StartRun();
                // Starting the race makes the server try to notify the run's owner. The seeded
                // owner has no push token, so only the log line appears.
                server.WaitFor("[push] not sent, bob has no push token: ann is challenging your training");
                phone.Wait(16);
                // the ghost's speed and its pace so far
                Shows(phone.Screen, @"\d+\. label: 012\.0\n\d+\. label: Speed \(Kmh\)\n\d+\. label: 010\.0");
                Shows(phone.Screen, @"\d+\. label: Avg pace \(min/Km\)\n\d+\. label: 0[56]:\d\d");
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training race = db.Table<Training>().Single(t => t.ChallengerWith == 1);
                    Assert.True(race.Completed);
                    // bob after about 16 s
                    Assert.InRange(race.OppoDistance, 0.03, 0.06);
                    // Whichever way the race went, the spoken result must agree with the stored
                    // distances.
                    Assert.Contains(race.MyDistance >= race.OppoDistance ? "[speech] You won!" : "[speech] You lost", phone.Output);
                }
            }
        }

        /// <summary>
        /// The rows are: the real-user mode with an opponent name; the same mode with only a 5 km
        /// distance, which no seeded run reaches; option 3 with a pace and distance, which lists a
        /// Virtual row; and option 1, which lists the phone user's own run.
        /// </summary>
        [Theory]
        [InlineData(2, "bob", null, null, "label: bob")]
        [InlineData(2, null, null, "5", "label: No trainings found")]
        [InlineData(3, null, "6", "0.1", "label: Virtual")]
        [InlineData(1, null, null, null, "label: ann")]
        public void J19_TheSearchListsTheRunsOfTheChosenOpponent(int mode, string opponent, string pace, string distance, string row)
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                SeedBob(server, "bob-40s.txt");
                // A run for user 1, the id this file also gives the phone user's server run in the
                // first test, so the own-run search has a result.
                SeedRun(server, 1, "run-25s.txt", DateTime.Now.AddHours(-2));
                string found = phone.StartFromHub(mode, opponent, pace, distance);
                Assert.Contains(row, found);
                // Counts whole lines ending in "label: bob": exactly one when bob's run is the
                // expected row, and none in the other modes.
                Assert.Equal(row == "label: bob" ? 1 : 0, Regex.Matches(found, "label: bob$", RegexOptions.Multiline).Count);
            }
        }

        [Fact]
        public void J21_AnInterruptedRunResumesWithItsTimeAndDistanceAndFinishesInTheSameRow()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                // a run left after 14 s and 0.04 km, as leaving the map page keeps it (J27)
                Training left;
                using (var db = phone.Database())
                {
                    User ann = db.Table<User>().Single();
                    DateTime start = DateTime.Now.AddMinutes(-10);
                    // Not Completed and holding its last distance, pace and time, so the resume
                    // list offers it and the run picks up from those values.
                    left = new Training { UserId = ann.Id, UserIdFromServer = ann.IdFromServer, TrainingMode = "No challenge", TrainingType = "Running", StartOn = start, EndOn = start.AddSeconds(14), Duration = 14, LastDistance = 0.04, LastPace = 5.8, ChallengerNickname = "ann", Share = true, ToSynk = true };
                    db.Insert(left);
                    for (int i = 0; i < 3; i++)
                    {
                        // Three points spread over the first 14 s, with distances rising toward
                        // the 0.04 km stored on the row.
                        db.Insert(new TrainingPoint { TrainingId = left.Id, SavedOn = start.AddSeconds(1 + i * 5), Latitude = 45.469 + i * 0.00015, Longitude = 9.19, Altitude = 118, Speed = 12, ProgressiveDistance = 0.0033 + i * 0.0167 });
                    }
                }

                // the voice every minute: the run started 10 minutes ago, so the first refresh tells the distance
                phone.ChangeSettings(("Voice help type (Running)", "0"), ("Voice help every (minutes) (Running)", "1"));
                // Option 6 lists runs that can be resumed; a row shows the name, a date line and
                // the last distance.
                string list = phone.StartFromHub(6);
                Shows(list, @"\d+\. label: ann\n\d+\. label: .*\n\d+\. label: 0\.04");
                phone.TapLine("label: ann");
                // The first Start opens the chosen run on the training page, and the Start on that
                // page resumes the clock.
                phone.TapLine("button: Start");
                phone.WaitScreen("TrainingPage");
                phone.TapLine("button: Start");
                phone.WaitFor("[speech] Activity resumed");
                phone.WaitFor(10, "[speech] You have covered");
                phone.Wait(6);
                // the clock goes on from the 14 s already run
                Shows(phone.Screen, @"\d+\. label: 0:00:(19|2\d)\n\d+\. label: Duration");
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training run = db.Table<Training>().Single();
                    // Finishing a resumed run updates the same row; it does not add a second one.
                    Assert.Equal(left.Id, run.Id);
                    Assert.True(run.Completed);
                    Assert.InRange(run.Duration, 19, 25);
                    Assert.True(run.MyDistance > 0.04);
                    Assert.True(db.Table<TrainingPoint>().Count() > 3);
                }
            }
        }

        [Fact]
        public void J22_TheGhostKeepsItsPaceThroughAPauseAndTheResultIsStored()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                // The 90 s track keeps the ghost moving for the whole race.
                SeedBob(server, "bob-90s.txt");
                RaceBob(phone);
                phone.StartRun();
                phone.Wait(3);
                phone.TapLine("button: Pause");
                // Answer(2) picks the second button of the pause alert, and the run goes on as the
                // resumed speech shows.
                phone.Answer(2);
                phone.WaitFor("[speech] Activity resumed");
                phone.Wait(22);
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training race = db.Table<Training>().Single(t => t.ChallengerWith == 1);
                    Assert.True(race.Completed);
                    // About 3 s before the pause plus 22 s after it gives 25 s, with room for the
                    // taps.
                    Assert.InRange(race.Duration, 23, 30);
                    // bob's run replayed a point every 5 s: about 0.07-0.09 km after 25 s, not twice that
                    Assert.InRange(race.OppoDistance, 0.05, 0.1);
                    // At 12 km/h, 25 s is about 0.083 km.
                    Assert.InRange(race.MyDistance, 0.05, 0.09);
                }
            }
        }

        // A free run of run-stop-go, until standing still pauses it.
        static void RunUntilPaused(Phone phone)
        {
            // no auto pause in the first 5 s (default 30)
            phone.ChangeSettings(("No auto pause in the first (seconds)", "5"));
            phone.StartFromHub(0);
            phone.StartRun();
            // Waits up to 30 s for the auto-pause speech and the Finish button. The stop in the
            // track comes after the 5 s grace set above, so the pause is allowed to start.
            phone.WaitFor(30, "[speech] Activity paused", "button: Finish");
        }

        [Fact]
        public void J22_StandingStillPausesTheRunAndMovingOnResumesIt()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-stop-go.txt"))
            {
                RunUntilPaused(phone);
                // The track moves again after its 10 s stop, and that must resume the run by
                // itself.
                phone.WaitFor(20, "[speech] Activity resumed", "button: Pause");
                phone.Wait(6);
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training run = db.Table<Training>().Single();
                    List<TrainingPoint> points = db.Table<TrainingPoint>().ToList();
                    // the seconds stood still while paused are not counted
                    Assert.InRange(run.Duration, 18, 26);
                    Assert.InRange(run.MyDistance, 0.05, 0.075);
                    // The points recorded while standing carry a speed of 0.
                    Assert.Contains(points, p => p.Speed == 0);
                }
            }
        }

        [Fact]
        public void J24_TheBarsPageShowsTheRaceAndItsStartIconStartsWithoutAskingToPause()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-stop-run.txt"))
            {
                SeedBob(server, "bob-40s.txt");
                RaceBob(phone);
                phone.StartRun();
                phone.Wait(1);
                // icon4 opens the bars page; it shows the ghost run's 0.11 km total and the race
                // name.
                phone.TapLine("image: icon4.png");
                string bars = phone.WaitScreen("TrainingBarPage");
                Assert.Contains("label: 0.11 Km", bars);
                Assert.Contains("label: bob / ", bars);
                Assert.Contains("image: iconPause.png", bars);

                phone.TapLine("button: Pause");
                phone.WaitFor("[speech] Activity paused");
                phone.Wait(1);
                // icon1 restarts a paused race straight away; the check below finds no alert shown
                // after the resume.
                phone.TapLine("image: icon1.png");
                phone.WaitFor("[speech] Activity resumed");
                phone.Wait(2);
                // Only the output after the last resume is searched, so alerts from earlier steps
                // do not count.
                Assert.DoesNotContain("--- alert", phone.Output.Substring(phone.Output.LastIndexOf("Activity resumed", StringComparison.Ordinal)));
                Assert.Contains("button: Pause", phone.Screen);

                phone.TapLine("image: iconPause.png");
                // The pause icon on the bars page asks first, and Answer(2) chooses to resume.
                Assert.Contains("Activity paused. Complete it or resume?", phone.Answer(2));
                phone.WaitFor("[speech] Activity resumed");
                // standing still after 40 s pauses the race here too, and running on resumes it
                phone.WaitFor(50, "[speech] Activity paused");
                phone.Wait(0);
                phone.WaitFor(20, "[speech] Activity resumed", "button: Pause");
                phone.Wait(0);
                // standing again: the map page opened while the race is paused is the only one that resumes it
                phone.WaitFor(40, "[speech] Activity paused");
                phone.Wait(0);
                phone.TapLine("image: icon3.png");
                phone.WaitScreen("TrainingPage");
                // Marks the output length when the map page opens, so the count below covers only
                // what happened after it.
                int map = phone.Output.Length;
                phone.WaitFor(30, "[speech] Activity resumed");
                phone.Wait(3);
                // Exactly one resume after opening the map page, so the page did not resume the
                // race twice.
                Assert.Single(Regex.Matches(phone.Output.Substring(map), Regex.Escape("[speech] Activity resumed")).Cast<Match>());
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training race = db.Table<Training>().Single(t => t.ChallengerWith == 1);
                    Assert.True(race.Completed);
                    Assert.True(race.MyDistance > 0.02);
                }
            }
        }

        [Fact]
        public void J25_TheVoiceTellsEachStepOfDistanceUntilMuted()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-long.txt"))
            {
                // in miles: every 0.5 km (the default), the distance in miles
                phone.ChangeSettings(("Unit of measure", "1"));
                phone.StartFromHub(0);
                phone.TapLine("button: Start");
                // This track moves 500 m a second, so the first 0.5 km step is reached almost at
                // once.
                phone.WaitFor(20, "[speech] You have covered 0.3 Miles.\n[speech] Average pace ");
                phone.Wait(0);
                phone.TapLine("image: iconMute.png");
                string muted = phone.WaitScreen("TrainingPage");
                Assert.Contains("image: iconMuteOff.png", muted);
                phone.Wait(12);
                // In 12 s at 500 m a second the track passes several more 0.5 km steps. No speech
                // may appear after the mute-off icon first shows in the output.
                Assert.DoesNotContain("[speech]", phone.Output.Substring(phone.Output.IndexOf("iconMuteOff.png", StringComparison.Ordinal)));
            }
        }

        [Fact]
        public void J26_TheMusicIconOpensTheMusicApp()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                phone.StartFromHub(0);
                phone.TapLine("image: iconMusic.png");
                // The music icon only asks the system to launch the music app, and that shows up
                // as an activity line in the output.
                phone.WaitFor("[activity] android.intent.action.MAIN com.google.android.music");
            }
        }

        // A run left while standing auto-paused stays as it was left while the next run moves.
        [Fact]
        public void J27_ARunLeftWhileAutoPausedIsNotResumedByTheNextRun()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-stop-go.txt"))
            {
                RunUntilPaused(phone);
                phone.TapLine("image: menuIcon.png");
                Assert.Contains("Leave this activity?", phone.Answer());
                phone.WaitForHub();
                int left;
                using (var db = phone.Database())
                {
                    // The number of points saved before a second run starts. Since this is the
                    // only run, it is also the left run's count.
                    left = db.Table<TrainingPoint>().Count();
                }
                int hub = phone.Output.Length;

                phone.StartFromHub(0);
                phone.StartRun();
                // If the left run were resumed, it would gain points or say so while the new run
                // moves.
                phone.Wait(12);
                Assert.DoesNotContain("[speech] Activity resumed", phone.Output.Substring(hub));
                using (var db = phone.Database())
                {
                    // The lowest Id is the run that was left, because the new run is inserted
                    // after it.
                    long leftId = db.Table<Training>().OrderBy(t => t.Id).First().Id;
                    Assert.Equal(left, db.Table<TrainingPoint>().Count(p => p.TrainingId == leftId));
                }
            }
        }

        [Fact]
        public void J27_LeavingARunReturnsToTheHubAndKeepsTheRunToResume()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "run-25s.txt"))
            {
                phone.StartFromHub(0);
                phone.StartRun();
                phone.Wait(8);
                phone.TapLine("image: menuIcon.png");
                Assert.Contains("Leave this activity?", phone.Answer());
                phone.WaitScreen("ActivitySelection");

                using (var db = phone.Database())
                {
                    Training run = db.Table<Training>().Single();
                    Assert.False(run.Completed);
                    // About 8 s of running, with leeway for the taps on the way in and out.
                    Assert.InRange(run.Duration, 7, 12);
                    // 8 s at 12 km/h is about 0.027 km, kept in LastDistance for a later resume.
                    Assert.True(run.LastDistance > 0.02);
                    // The stat row is only written when a run is finished, so leaving a run stores
                    // none.
                    Assert.Empty(db.Table<TrainingStat>().ToList());
                }
            }
        }
    }
}
