using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Challenger.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The rules the running jobs rest on (J16-J22, J24): distance, pace, auto-resume, the ghost, the modes a training
    // is stored with, the offline opponent, the runs to resume and what the finish hands to the snapshot.
    public class TrainingRuleTests
    {
        // A point adds the GPS speed over the seconds since the last saved point.
        [Fact]
        public void APointAddsTheSpeedOverTheSecondsSinceTheLastPoint()
        {
            Assert.Equal(0.016678, LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(3.3356f), 5), 5);
        }

        // The average pace shown is the time over the distance, in minutes and whole seconds per km.
        [Fact]
        public void ThePaceIsTheTimeOverTheDistance()
        {
            InProcess.Init();
            double current = 0;
            Assert.Equal("03:19", LayoutHelper.GetAvgPaceA(0, 0.105, 21, ref current));
            Assert.Equal(3.33, current, 2);
        }

        // After an auto-pause a fix resumes the run when it moves faster than 2 km/h.
        [Theory]
        [InlineData(0.5, false)]
        [InlineData(1, true)]
        public void AFixFasterThanTwoKmhResumesAnAutoPausedRun(double metresPerSecond, bool resumes)
        {
            var fix = new Plugin.Geolocator.Abstractions.Position { Latitude = 45.47, Longitude = 9.19, Speed = metresPerSecond, Accuracy = 5 };
            Assert.Equal(resumes, LocationHelper.DistanceIsChanged(fix, 0.05));
        }

        // The ghost's pace is the runner's time over the ghost's distance, while the ghost's run lasts.
        [Theory]
        [InlineData(0.0833, 30, 40, "06:00")]
        [InlineData(0.111, 45, 40, "")]
        public void TheGhostsPaceIsTheTimeSoFarOverItsDistance(double ghostKm, int seconds, int ghostDuration, string shown)
        {
            InProcess.Init();
            Assert.Equal(shown, LayoutHelper.GetAvgPaceB(new Training(), new Training { Duration = ghostDuration }, ghostKm, seconds));
        }

        // The ghost's circle goes to the first point of a run beyond a distance, or to its last point.
        [Theory]
        [InlineData(0.0, 1)]
        [InlineData(0.5, 8)]
        public void TheGhostStandsAtTheFirstPointBeyondTheDistance(double km, int index)
        {
            List<TrainingPoint> route = InProcess.Route(45.47, 9, 0.0139);
            Assert.Same(route[index], TrainingHelper.GetTrainingPointAtDistance(route, km));
            Assert.Null(TrainingHelper.GetTrainingPointAtDistance(new List<TrainingPoint>(), km));
        }

        // A new training is stored with the mode of its opponent, an offline one as "Offline"; none is to sync yet.
        [Theory]
        [InlineData(0L, false, false, "No challenge")]
        [InlineData(7L, false, false, "Challenge myself")]
        [InlineData(8L, false, false, "Challenge a real user")]
        [InlineData(9L, true, false, "Challenge a Virtual user")]
        [InlineData(8L, false, true, "Offline")]
        public void ATrainingIsStoredWithTheModeOfItsOpponent(long opponentUser, bool computer, bool offline, string mode)
        {
            User user = InProcess.SignedIn(7);
            bool wasComputer = SettingsHelper.ChgIsPC;
            SettingsHelper.ChgIsPC = computer;
            try
            {
                Training opponent = opponentUser == 0 ? null : new Training { IdFromServer = 30, UserIdFromServer = opponentUser, TrainingType = "Running" };
                long id = DatabaseHelper.CreateMyTraining(0, 0, 0, opponent == null ? 0 : 30, "Running", 0.25, opponent, offline);
                Training stored = DatabaseHelper.GetTrainingByLocalId(id);
                Assert.Equal(mode, stored.TrainingMode);
                Assert.Equal(opponent == null ? 0 : 30, stored.ChallengerWith);
                Assert.Equal(0.25, stored.InitialTotalDistance);
                Assert.Equal(user.Id, stored.UserId);
                Assert.False(stored.Completed);
                Assert.False(stored.ToSynk);
            }
            finally
            {
                SettingsHelper.ChgIsPC = wasComputer;
            }
        }

        // "Challenge offline" races the user's offline run of that activity that ended last and has a stat.
        [Fact]
        public void TheOfflineOpponentIsTheLatestOfflineRunOfTheActivity()
        {
            User user = InProcess.SignedIn(0);
            DateTime day = new DateTime(2026, 5, 4, 9, 0, 0);
            Training older = InProcess.Store(new Training { UserId = user.Id, TrainingMode = "Offline", TrainingType = "Running", EndOn = day, Completed = true });
            Training latest = InProcess.Store(new Training { UserId = user.Id, TrainingMode = "Offline", TrainingType = "Running", EndOn = day.AddDays(1), Completed = true });
            InProcess.Store(new Training { UserId = user.Id, TrainingMode = "Offline", TrainingType = "Running", EndOn = day.AddDays(2) });
            InProcess.Store(new Training { UserId = user.Id, TrainingMode = "No challenge", TrainingType = "Running", EndOn = day.AddDays(3) });
            Training ride = InProcess.Store(new Training { UserId = user.Id, TrainingMode = "Offline", TrainingType = "Biking", EndOn = day.AddDays(4) });
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                foreach (Training t in new[] { older, latest, ride })
                {
                    connection.Insert(new TrainingStat { TrainingId = t.Id, Distance = 0.25f, TotalTime = 90 });
                }
                // the run without a stat (not finished) and the online one do not count
                connection.Insert(new TrainingStat { TrainingId = latest.Id + 2, Distance = 1, TotalTime = 1 });
            }

            Assert.Equal(latest.Id, DatabaseHelper.GetLatestOfflineTraining("Running").Id);
            Assert.Equal(ride.Id, DatabaseHelper.GetLatestOfflineTraining("Biking").Id);
        }

        // The runs to resume are the user's unfinished ones with some distance; each row carries the local id.
        [Fact]
        public void TheRunsToResumeAreTheUnfinishedOnesWithADistance()
        {
            User user = InProcess.SignedIn(0);
            Training left = InProcess.Store(new Training { UserId = user.Id, TrainingMode = "No challenge", TrainingType = "Running", ChallengerNickname = "me", Duration = 14, LastDistance = 0.04, LastPace = 5.8 });
            InProcess.Store(new Training { UserId = user.Id, TrainingMode = "No challenge", TrainingType = "Running", Duration = 3, LastDistance = 0 });
            InProcess.Store(new Training { UserId = user.Id, TrainingMode = "No challenge", TrainingType = "Running", Duration = 30, LastDistance = 0.1, Completed = true });

            ITrainingChoise row = Assert.Single(TrainingHelper.GetTrainingToResume());
            Assert.Equal(left.Id, row.OidFromServer);
            Assert.Equal(14, row.TotalTime);
            Assert.Equal(0.04, row.Distance, 3);
            Assert.Equal("Running", row.TrainingType);
        }

        // The finish hands SnapshotPage the training as completed: against one's own earlier run, a lost race draws
        // the earlier run's route (the winner's would draw the runner's own).
        [Fact]
        public void TheFinishHandsTheCompletedTrainingToTheSnapshot()
        {
            User user = InProcess.SignedIn(7);
            List<TrainingPoint> earlierRoute = InProcess.Route(45.47, 9, 0.01);
            Training earlier = InProcess.Store(new Training { IdFromServer = 31, UserId = user.Id, UserIdFromServer = 7, TrainingMode = "No challenge", TrainingType = "Running", Duration = 40, Completed = true, ChallengerNickname = "me" }, earlierRoute);
            SettingsHelper.SelectedTrainingId = 0;
            var page = new TrainingPage(0, 0, 0, "0.08", 0, earlier, new TrainingStat { Distance = 0.08f, TotalTime = 40 }, earlierRoute, 0, "Running", false, 0, 0, false, 0, false, 0, false, null, false, null, false);
            List<TrainingPoint> myRoute = InProcess.Route(45.48, 6, 0.01);
            Type type = typeof(TrainingPage);
            BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            type.GetField("SavedPoints", field).SetValue(page, myRoute);
            type.GetField("_CurrentDistanceA", field).SetValue(page, 0.05);
            type.GetField("_CurrentDistanceB", field).SetValue(page, 0.08);

            ((Task)type.GetMethod("ActivityCompleted", field).Invoke(page, null)).Wait();

            var snapshot = (SnapshotPage)type.GetField("_SnapshotPage", field).GetValue(page);
            var map = (CustomMap)typeof(SnapshotPage).GetField("_Map", field).GetValue(snapshot);
            Xamarin.Forms.GoogleMaps.Polyline route = Assert.Single(map.Polylines);
            Assert.Equal(earlierRoute.Select(p => p.Latitude), route.Positions.Select(p => p.Latitude));
            Training mine = DatabaseHelper.GetTrainingByLocalId((long)type.GetField("_MyTrainingId", field).GetValue(page));
            Assert.True(mine.Completed);
            Assert.Equal(0.05, mine.MyDistance, 3);
            Assert.Equal(0.08, mine.OppoDistance, 3);
        }
    }
}
