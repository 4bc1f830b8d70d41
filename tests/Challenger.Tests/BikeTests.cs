using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Challenger.NonPersistent;
using Challenger.Tests.Driver;
using FFImageLoading.Forms;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The bike page: the ride with the dashboard and the BLE sensors, its sensor check (J23), voice coaching and
    // mute (J25), the music icon (J26) and leaving a ride for the hub (J27). The phone rides Data/bike-track.txt
    // (36 km/h, 3 % up) with Data/bike-sensors.txt (135 bpm, 120 rpm).
    public class BikeTests
    {
        // A biker on the server, and a fresh phone with the track and the sensors signed in as her, at the hub.
        static Phone AtHub(Server server)
        {
            server.Seed("bea@example.com", "bea", activity: "bike");
            return Phone.AtHub(server, "bea@example.com", "bike-track.txt", "bike-sensors.txt");
        }

        // Running voice off, biking every 0.1 km (or the interval and unit given); then a ride from the hub, started.
        static void RideWithBikeVoice(Phone phone, string km = "0.1", string unit = "0")
        {
            phone.ChangeSettings(("Unit of measure", unit), ("Voice help every (km) (Running)", "0"), ("Voice help every (km) (Biking)", km));
            phone.StartFromHubOnBike();
            phone.StartRun();
        }

        [Fact]
        public void J23_RideWithSensorsShowsTheDashboardAndTheFinishStoresTheRide()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                string dashboard = phone.StartFromHubOnBike();
                Assert.Contains("images: BPMON.png PallinoGrigio6.png", dashboard);
                Assert.Contains("CADON.png", dashboard);
                phone.StartRun();
                phone.Wait(16);
                // the cadence and speed readouts: 120 rpm, 36 km/h
                Assert.Contains("Uno.png Due.png Zero.png CADON.png Tre.png Sei.png kmh.png", phone.Screen);
                phone.Finish();

                using (var db = phone.Database())
                {
                    Training ride = db.Table<Training>().Single();
                    Assert.Equal("Biking", ride.TrainingType);
                    Assert.True(ride.Completed);
                    Assert.True(ride.HeartSensor && ride.CadenceSensor);
                    Assert.InRange(ride.Duration, 12, 24);
                    var points = db.Table<TrainingPoint>().OrderBy(p => p.Id).ToList();
                    Assert.InRange(points.Count, 3, 6);
                    // the distance grows 10 m a second, the crank count 2 a second
                    Assert.Equal(ride.MyDistance, points.Last().ProgressiveDistance, 3);
                    double seconds = (points.Last().SavedOn - points[0].SavedOn).TotalSeconds;
                    Assert.InRange(points.Last().ProgressiveDistance - points[0].ProgressiveDistance, (seconds - 1) * 0.01, (seconds + 1) * 0.01);
                    Assert.InRange(points.Last().RealCadence - points[0].RealCadence, 2 * seconds - 2, 2 * seconds + 2);
                    // the heart rate is stored as a share of the maximum: 135 bpm of 220 less the age
                    int age = db.ExecuteScalar<int>("SELECT Eta FROM Settings");
                    Assert.All(points.Skip(1), p => Assert.Equal((float)Convert.ToInt32(135d / (220 - age) * 100), p.HeartRate));
                    TrainingStat stat = db.Table<TrainingStat>().Single();
                    Assert.Equal(ride.Id, stat.TrainingId);
                    Assert.Equal(ride.MyDistance, (double)stat.Distance, 4);
                }
            }
        }

        [Theory]
        [InlineData("0", "0.1", "100 metres. Average speed 36 kilometres per hour.", "200 metres")]
        // in miles: 0.2 km is about 0.1 mi, told in feet, and 36 km/h is 22.4 mph
        [InlineData("1", "0.2", "528 feet. Average speed 22.4 miles per hour.", "1056 feet")]
        public void J25_VoiceCoachingFollowsTheBikeSettingsAndMuteSilencesIt(string unit, string km, string said, string muted)
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                RideWithBikeVoice(phone, km, unit);
                phone.WaitFor(30, "[speech] You have covered " + said);
                phone.Wait(0);
                phone.TapLine("image: iconMute.png");
                phone.Wait(12);
                Assert.Contains("image: iconMuteOff.png", phone.Screen);
                phone.TapLine("button: Pause");
                phone.WaitScreen("alert");
                Assert.DoesNotContain(muted, phone.Output);
                Assert.DoesNotContain("[speech] Activity paused", phone.Output);
            }
        }

        // A ride shown on the map page (BikePage's map icon) speaks by the biking voice keys and keeps its sensors'
        // readings in the first point it saves there.
        [Fact]
        public void J25_ARideOnTheMapPageSpeaksByTheBikeKeysAndSavesItsSensorReadings()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                RideWithBikeVoice(phone);
                phone.Wait(2);
                phone.TapLine("image: icon3.png");
                phone.WaitScreen("TrainingPage");
                phone.WaitFor(25, "[speech] You have covered 0.2 Km.");

                using (var db = phone.Database())
                {
                    List<TrainingPoint> points = db.Table<TrainingPoint>().OrderBy(p => p.Id).ToList();
                    Assert.True(points.Count >= 4);
                    Assert.All(points, p => Assert.InRange(p.Cadence, 0, 130));
                    Assert.All(points.Skip(1), p => Assert.True(p.HeartRate > 0));
                }
            }
        }

        [Fact]
        public void J26_TheMusicIconOpensTheMusicApp()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                phone.StartFromHubOnBike();
                phone.TapLine("image: iconMusic.png");
                phone.WaitFor("[activity] android.intent.action.MAIN com.google.android.music");
            }
        }

        [Fact]
        public void J27_LeavingARideReturnsToTheHubAndKeepsTheRideToResume()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                phone.StartFromHubOnBike();
                phone.StartRun();
                phone.Wait(8);
                phone.TapLine("image: menuIcon.png");
                Assert.Contains("Leave this activity?", phone.Answer());
                phone.WaitScreen("ActivitySelection");
                phone.Wait(2);
                Assert.StartsWith("--- ActivitySelection", phone.Screen);

                using (var db = phone.Database())
                {
                    Training ride = db.Table<Training>().Single();
                    Assert.False(ride.Completed);
                    Assert.InRange(ride.Duration, 5, 12);
                    Assert.True(ride.LastDistance > 0.05);
                    Assert.Empty(db.Table<TrainingStat>().ToList());
                }
            }
        }

        // The sensors of Data/ble-wrap.txt through the BLE stand-in: the heart rate is byte 1 of the measurement;
        // the crank revolutions count from the first packet, across two wraps of their low byte (250 to 514).
        [Fact]
        public void BLEDeviceReadsTheHeartRateAndCountsCrankRevolutionsAcrossTheWrap()
        {
            InProcess.Init();
            var current = typeof(CrossBluetoothLE).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = current.GetValue(null);
            string sensors = Environment.GetEnvironmentVariable("CHG_BLE_SENSORS");
            var context = SynchronizationContext.Current;
            try
            {
                // a Bluetooth of its own, fed by this test's file; no main loop runs here
                Environment.SetEnvironmentVariable("CHG_BLE_SENSORS", Paths.Data("ble-wrap.txt"));
                Type bluetooth = typeof(CrossBluetoothLE).Assembly.GetType("Plugin.BLE.SensorFileBluetooth");
                current.SetValue(null, new Lazy<IBluetoothLE>(() => (IBluetoothLE)Activator.CreateInstance(bluetooth, true)));
                SynchronizationContext.SetSynchronizationContext(null);

                var device = new BLEDevice();
                device.ScanForDevicesAsync().Wait();
                for (int i = 0; i < 50 && (device.LastCadRate == null || device.LastCadRate[2] != 2 || device.LastHeartRate?[1] != 150); i++)
                {
                    Thread.Sleep(100);
                }

                Assert.NotNull(device.HeartRate);
                Assert.NotNull(device.Cadence);
                Assert.Equal(150, device.LastHeartRate[1]);
                Assert.Equal(514 - 250, device.TotalRotationCounter);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
                current.SetValue(null, saved);
                Environment.SetEnvironmentVariable("CHG_BLE_SENSORS", sensors);
            }
        }

        // Voice coaching is on when the ride type's own minutes or km interval is set ("B" keys for biking).
        [Theory]
        [InlineData("0", "0", "0", "0.1", "B", true)]
        [InlineData("0", "0.5", "0", "0", "B", false)]
        [InlineData("0", "0.5", "0", "0", "", true)]
        [InlineData("0", "0", "2", "0", "B", true)]
        public void VoiceHelpIsOnWhenTheRideTypeHasAnInterval(string minutes, string km, string minutesB, string kmB, string suffix, bool on)
        {
            InProcess.Init();
            var keys = new[] { "Minutes", "Km", "MinutesB", "KmB" };
            var before = keys.ToDictionary(k => k, k => DatabaseHelper.GetSetting(k));
            try
            {
                DatabaseHelper.SaveSettings(new Dictionary<string, string> { ["Minutes"] = minutes, ["Km"] = km, ["MinutesB"] = minutesB, ["KmB"] = kmB });
                Assert.Equal(on, TrainingHelper.GetVocalHelpState(suffix));
            }
            finally
            {
                DatabaseHelper.SaveSettings(before);
            }
        }

        // The dashboard draws a number as digit images padded on the left with unlit zeros to its width.
        [Theory]
        [InlineData("7", 3, "ZeroOFF ZeroOFF Sette")]
        [InlineData("36", 2, "Tre Sei")]
        [InlineData("0.1", 3, "Zero DecimalSeparator Uno")]
        public void BikeNumbersAreDigitImagesPaddedToTheirWidth(string number, int width, string images)
        {
            InProcess.Init();
            Grid grid = LayoutHelper.GetNumberGrid();
            LayoutHelper.UpdateNumberImageForBikePage(number, width, ref grid);
            var files = grid.Children.Cast<CachedImage>().Select(i => ((FileImageSource)i.Source).File.Replace(".png", ""));
            Assert.Equal(images, string.Join(" ", files));
        }
    }
}
