using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Challenger.Droid.BridgeClass;
using Challenger.Droid.ChgService;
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
        // A biker on the server and a fresh phone with the track and the sensors, signed in, at the hub.
        static Phone AtHub(Server server)
        {
            server.Proxy().SaveUser(new UserInfo
            {
                Email = "bea@example.com",
                Nickname = "bea",
                FirstName = "Bea",
                LastName = "Rider",
                Password = new Security().MD5Hash("secret1"),
                License = "Trial",
                Gender = "Female",
                DateOfBirth = "05-14-1984",
                Activity = "bike",
                Info = "A friend",
                Weight = 60
            }, "Android");
            var phone = new Phone(serviceUrl: server.Url, environment: new Dictionary<string, string>
            {
                ["CHG_GPS_TRACK"] = Paths.Data("bike-track.txt"),
                ["CHG_BLE_SENSORS"] = Paths.Data("bike-sensors.txt")
            });
            phone.WaitScreen("StartPage");
            phone.Tap("Skip video");
            phone.WaitScreen("LoginPage");
            phone.Type("E-Mail", "bea@example.com");
            phone.Type("Password", "secret1");
            Tap(phone, "button: Log in");
            phone.WaitScreen("ActivitySelection");
            Wait(phone, 4);
            Assert.StartsWith("--- ActivitySelection", phone.Screen);
            return phone;
        }

        // hub > Biking > No challenge > Start; the sensor check finds both sensors; Next shows the dashboard.
        static string AtDashboard(Phone phone)
        {
            phone.Pick("[0 Running | 1 Biking]", 1);
            Wait(phone, 0);
            phone.Pick("[0 No challenge", 0);
            Wait(phone, 0);
            Tap(phone, "button: Start");
            phone.WaitFor("label: Check complete");
            Wait(phone, 0);
            Tap(phone, "button: Next");
            return phone.WaitScreen("BikePage");
        }

        // The item whose whole line is the text.
        static void Tap(Phone phone, string line)
        {
            var match = Regex.Match(phone.Screen, @"^(\d+)\. " + Regex.Escape(line) + "$", RegexOptions.Multiline);
            Assert.True(match.Success, phone.Screen);
            phone.Do("tap " + match.Groups[1].Value);
        }

        static int _Waits;

        // Lets the app run; the echo of a short wait of its own marks everything printed before it.
        static void Wait(Phone phone, int seconds)
        {
            string mark = "wait 0.0" + (++_Waits % 100).ToString("00");
            phone.Do("wait " + seconds);
            phone.Do(mark);
            phone.WaitFor(seconds + 20, "> " + mark);
        }

        static SQLite.SQLiteConnection Database(Phone phone) => new SQLite.SQLiteConnection(Path.Combine(phone.Home, "Challenger.db3"));

        [Fact]
        public void J23_RideWithSensorsShowsTheDashboardAndTheFinishStoresTheRide()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                string dashboard = AtDashboard(phone);
                Assert.Contains("images: BPMON.png PallinoGrigio6.png", dashboard);
                Assert.Contains("CADON.png", dashboard);
                Tap(phone, "button: Start");
                phone.WaitFor("[speech] Activity started");
                Wait(phone, 16);
                // the speed readout: 36 km/h
                Assert.Contains("Tre.png Sei.png kmh.png", phone.Screen);
                Tap(phone, "button: Pause");
                Assert.Contains("Activity paused. Complete it or resume?", phone.WaitScreen("alert"));
                phone.Do("tap 1");
                phone.WaitScreen("SnapshotPage");

                using (var db = Database(phone))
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

        [Fact]
        public void J25_VoiceCoachingFollowsTheBikeSettingsAndMuteSilencesIt()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                // running voice off, biking every 0.1 km
                Tap(phone, "image: menuIcon.png");
                phone.WaitScreen("SettingsPage");
                phone.Do("type " + (phone.Item("label: Voice help every (km) (Running)") + 1) + " 0");
                Wait(phone, 0);
                phone.Do("type " + (phone.Item("label: Voice help every (km) (Biking)") + 1) + " 0.1");
                Wait(phone, 0);
                Tap(phone, "button: Done");
                phone.WaitScreen("ActivitySelection");
                AtDashboard(phone);
                Tap(phone, "button: Start");
                phone.WaitFor("[speech] Activity started");
                phone.WaitFor(20, "[speech] You have covered 100 metres. Average speed 36 kilometres per hour.");
                Wait(phone, 0);
                Tap(phone, "image: iconMute.png");
                Wait(phone, 12);
                Assert.Contains("image: iconMuteOff.png", phone.Screen);
                Tap(phone, "button: Pause");
                phone.WaitScreen("alert");
                Assert.DoesNotContain("200 metres", phone.Output);
                Assert.DoesNotContain("[speech] Activity paused", phone.Output);
            }
        }

        [Fact]
        public void J26_TheMusicIconOpensTheMusicApp()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                AtDashboard(phone);
                Tap(phone, "image: iconMusic.png");
                phone.WaitFor("[activity] android.intent.action.MAIN com.google.android.music");
            }
        }

        [Fact]
        public void J27_LeavingARideReturnsToTheHubAndKeepsTheRideToResume()
        {
            using (var server = new Server())
            using (var phone = AtHub(server))
            {
                AtDashboard(phone);
                Tap(phone, "button: Start");
                phone.WaitFor("[speech] Activity started");
                Wait(phone, 8);
                Tap(phone, "image: menuIcon.png");
                Assert.Contains("Leave this activity?", phone.WaitScreen("alert"));
                phone.Do("tap 1");
                phone.WaitScreen("ActivitySelection");
                Wait(phone, 2);
                Assert.StartsWith("--- ActivitySelection", phone.Screen);

                using (var db = Database(phone))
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
        [InlineData("61", 4, "ZeroOFF ZeroOFF Sei Uno")]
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
