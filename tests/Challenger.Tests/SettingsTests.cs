using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Challenger.Droid.BridgeClass;
using Challenger.Droid.ChgService;
using Challenger.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The settings page: change and save the settings (J10), its links and the button back to the hub (J11).
    public class SettingsTests
    {
        // A user on the server, and a fresh phone signed in as that user, at the hub once the sync and the ad
        // that follow it are gone.
        internal static Phone SignedIn(Server server, string email, string activity = "Race")
        {
            server.Proxy().SaveUser(new UserInfo
            {
                Email = email,
                Nickname = email.Split('@')[0],
                FirstName = "Anna",
                LastName = "Rossi",
                Password = new Security().MD5Hash("secret1"),
                License = "Trial",
                Gender = "Female",
                DateOfBirth = "04-20-1985",
                Activity = activity,
                Info = "A friend",
                Weight = 60
            }, "Android");
            var phone = new Phone(serviceUrl: server.Url);
            phone.WaitScreen("StartPage");
            phone.Tap("Skip video");
            phone.WaitScreen("LoginPage");
            string logIn = Regex.Match(phone.Screen, @"^(\d+)\. button: Log in$", RegexOptions.Multiline).Groups[1].Value;
            int password = phone.Item("Password");
            phone.Type("E-Mail", email);
            phone.Do("type " + password + " secret1");
            phone.Do("tap " + logIn);
            phone.WaitScreen("ActivitySelection");
            phone.WaitFor("[loading] hidden");
            phone.Do("wait 3");
            phone.Do("wait 0");
            phone.WaitFor("> wait 0");
            Assert.StartsWith("--- ActivitySelection", phone.Screen);
            return phone;
        }

        // The entry, picker or switch printed below a label.
        internal static int Below(Phone phone, string label)
        {
            var match = Regex.Match(phone.Screen, @"^(\d+)\. label: " + Regex.Escape(label) + "$", RegexOptions.Multiline);
            Assert.True(match.Success, phone.Screen);
            return int.Parse(match.Groups[1].Value) + 1;
        }

        internal static SQLite.SQLiteConnection Database(Phone phone) => new SQLite.SQLiteConnection(Path.Combine(phone.Home, "Challenger.db3"));

        [Fact]
        public void ChangedSettingsAreSavedOnDoneAndReadBack()
        {
            using (var server = new Server())
            using (var phone = SignedIn(server, "anna.settings@example.com"))
            {
                phone.Tap("menuIcon.png");
                phone.WaitScreen("SettingsPage");
                // the items keep their numbers while the page is changed
                var commands = new[]
                {
                    "pick " + Below(phone, "Report distance step") + " 2",
                    "pick " + Below(phone, "Unit of measure") + " 1",
                    "pick " + Below(phone, "Voice help type (Running)") + " 0",
                    "type " + Below(phone, "Voice help every (minutes) (Running)") + " 3",
                    "type " + Below(phone, "Voice help every (km) (Biking)") + " 2",
                    "type " + Below(phone, "Auto pause after standing still (seconds)") + " 8",
                    "toggle " + Below(phone, "Auto pause"),
                    "type " + Below(phone, "Cadence min") + " 40",
                    "type " + Below(phone, "Cadence max") + " 120",
                    "date " + Below(phone, "Date of birth") + " 1990-01-15",
                    "type " + Below(phone, "Weight") + " 72.5",
                    "type " + Below(phone, "Bike weight"),
                    "type " + Below(phone, "Max heart rate coefficient"),
                    "pick " + Below(phone, "Activity type") + " 1",
                };
                foreach (string command in commands)
                {
                    phone.Do(command);
                }
                phone.WaitScreen("SettingsPage");
                phone.Tap("button: Done");
                phone.WaitScreen("ActivitySelection");

                using (var db = Database(phone))
                {
                    var settings = db.Table<Settings>().First();
                    Assert.Equal(10, settings.ReportDistanceFrequency);
                    Assert.True(settings.Miles);
                    Assert.Equal(new object[] { "Minutes", 3, 0f }, new object[] { settings.VocalType, settings.Minutes, settings.Km });
                    Assert.Equal(new object[] { "Km", 0, 2f }, new object[] { settings.VocalTypeB, settings.MinutesB, settings.KmB });
                    Assert.Equal(new object[] { 8, 30, false }, new object[] { settings.AutoMapPause, settings.AutoMapPauseStart, settings.AutoMapPauseStartBike });
                    Assert.Equal(new[] { 40, 60, 80, 100, 120 }, new[] { settings.Pallino2ON, settings.Pallino3ON, settings.Pallino4ON, settings.Pallino5ON, settings.Pallino6ON });
                    Assert.Equal((DateTime.Now - new DateTime(1990, 1, 15)).Days / 365, settings.Eta);
                    // the empty fields as the code takes them: no number
                    Assert.Equal(new object[] { 72.5, 0.0, 0 }, new object[] { settings.Weight, settings.BikeWeight, settings.BpmCoeff });
                    Assert.Equal("Running", settings.ActivityType);
                    var user = db.Table<User>().Single();
                    Assert.Equal(new DateTime(1990, 1, 15), user.DateOfBirth);
                    Assert.Equal(72.5, user.Weight);
                    Assert.True(user.ToSync);
                }

                phone.Tap("menuIcon.png");
                string page = phone.WaitScreen("SettingsPage");
                Assert.Contains("[0 1 | 1 5 | 2 10 | 3 20] = 10", page);
                Assert.Contains("[0 Km | 1 Miles] = Miles", page);
                Assert.Contains(Below(phone, "Voice help every (minutes) (Running)") + ". entry:  = 3\n", page);
                Assert.Contains(Below(phone, "Auto pause after standing still (seconds)") + ". entry:  = 8\n", page);
                Assert.Contains(Below(phone, "Auto pause") + ". switch: off", page);
                Assert.Contains(Below(phone, "Cadence max") + ". entry:  = 120\n", page);
                Assert.Contains("date: 1990-01-15", page);
                Assert.Contains(Below(phone, "Weight") + ". entry:  = 72.5\n", page);
                // an empty bike weight and heart rate coefficient come back as their defaults
                Assert.Contains(Below(phone, "Bike weight") + ". entry:  = 8\n", page);
                Assert.Contains(Below(phone, "Max heart rate coefficient") + ". entry:  = 220\n", page);
                Assert.Contains("[0 Biking | 1 Running] = Running", page);
            }
        }

        [Fact]
        public void LinksOpenAndTheHubButtonSavesAndOpensTheHub()
        {
            using (var server = new Server())
            using (var phone = SignedIn(server, "anna.links@example.com"))
            {
                phone.Tap("menuIcon.png");
                phone.WaitScreen("SettingsPage");
                phone.Do("type " + Below(phone, "Weight") + " 68");
                phone.WaitScreen("SettingsPage");
                phone.Tap("fb1.png");
                phone.WaitFor("[open] https://www.facebook.com/sportapppage");
                phone.Tap("tw1.png");
                phone.WaitFor("[open] https://www.twitter.com/sportapp1");
                phone.Tap("insta1.png");
                phone.WaitFor("[open] https://www.instagram.com/sportapppage/");
                phone.Tap("yt1.png");
                phone.WaitFor("[open] https://www.youtube.com/channel/");
                phone.Tap("home1.png");
                phone.WaitFor("[open] http://www.sportapp.example");

                phone.Tap("button: Activity selection");
                phone.WaitScreen("ActivitySelection");
                // the settings were saved on leaving, and the new hub's sync sends the weight
                server.WaitFor("[user] updated anna.links@example.com", "weight 68,");
            }
        }

        // The settings page of a signed-in user of the in-process database.
        static SettingsPage Page(string gender)
        {
            InProcess.Init();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, Nickname = email.Substring(0, 8), License = "Trial", Gender = gender, Weight = 70 }, email, "x");
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                SettingsHelper.LoggedUserId = connection.Query<User>("SELECT * FROM User WHERE UserName = ?", email).First().Id;
            }
            return new SettingsPage();
        }

        static Entry Field(SettingsPage page, string name) => (Entry)typeof(SettingsPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

        [Theory]
        [InlineData("Male", "", 75)]
        [InlineData("Female", "", 55)]
        [InlineData("Female", "9", 55)]
        [InlineData("Male", "80.5", 80.5)]
        public void AWeightOfTenOrLessTakesTheGenderDefault(string gender, string typed, double saved)
        {
            var page = Page(gender);
            Field(page, "_Weight").Text = typed;
            page.SaveSettings();

            Assert.Equal(saved.ToString(), DatabaseHelper.GetSetting("Weight"));
            Assert.Equal(saved, DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId).Weight);
        }

        [Theory]
        [InlineData("40", "120", "40 60 80 100 120")]
        [InlineData("25", "120", "25 48 71 94 120")]
        [InlineData("130", "60", "25 50 75 100 125")]
        [InlineData("", "abc", "25 50 75 100 125")]
        public void CadenceLedsSplitMinToMaxInFourAndResetWhenCrossed(string min, string max, string leds)
        {
            var page = Page("Male");
            Field(page, "_P2").Text = min;
            Field(page, "_P6").Text = max;
            page.SaveSettings();

            Assert.Equal(leds, string.Join(" ", new[] { 2, 3, 4, 5, 6 }.Select(p => DatabaseHelper.GetSetting("Pallino" + p + "ON"))));
        }

        [Theory]
        [InlineData(0, "Km")]
        [InlineData(1, "Mi")]
        public void TheUnitSavedIsTheOneThePagesShow(int unit, string shown)
        {
            var page = Page("Male");
            ((Picker)typeof(SettingsPage).GetField("_UnitOfMeasure", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)).SelectedIndex = unit;
            page.SaveSettings();

            Assert.Equal(shown, DatabaseHelper.GetUm());
        }

        [Fact]
        public void TheVoiceTriggerNotChosenIsSavedAsZeroAndACommaIsAPoint()
        {
            var page = Page("Male");
            var running = (Picker)typeof(SettingsPage).GetField("_VocalType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            running.SelectedItem = "Minutes";
            Field(page, "_HelpMinute").Text = "4";
            running.SelectedItem = "Km";
            Field(page, "_HelpKm").Text = "1,5";
            page.SaveSettings();

            Assert.Equal(new[] { "Km", "0", "1.5" }, new[] { DatabaseHelper.GetSetting("VocalType"), DatabaseHelper.GetSetting("Minutes"), DatabaseHelper.GetSetting("Km") });
            Assert.True(TrainingHelper.GetVocalHelpState());
        }
    }
}
