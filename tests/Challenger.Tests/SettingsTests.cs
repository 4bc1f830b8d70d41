/*
 * Checks how the settings page reads and saves the user's preferences. The two end-to-end tests
 * drive a phone: one fills every field, taps Done, and reads the Settings and User rows from the
 * phone's database and then from the reopened page; the other opens each link and leaves through
 * the hub button, expecting the sync to send the changed weight. The theories build a SettingsPage
 * for an in-process signed-in user, set its private controls by reflection, call SaveSettings and
 * read the stored values back. They cover the weight default, the cadence split, the unit and the
 * voice trigger.
 */
using System;
using System.Linq;
using System.Reflection;
using Challenger.Tests.Driver;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The settings page: change and save the settings (J10), its links and the button back to the hub (J11).
    public class SettingsTests
    {
        // A user on the server, and a fresh phone signed in as that user, at the hub.
        static Phone AtHub(Server server, string email)
        {
            // The user name is the part of the email before "@".
            server.Seed(email, email.Split('@')[0]);
            return Phone.AtHub(server, email);
        }

        [Fact]
        public void ChangedSettingsAreSavedOnDoneAndReadBack()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "anna.settings@example.com"))
            {
                phone.Tap("menuIcon.png");
                phone.WaitScreen("SettingsPage");
                // the items keep their numbers while the page is changed
                var commands = new[]
                {
                    "pick " + phone.Below("Report distance step") + " 2",
                    "pick " + phone.Below("Unit of measure") + " 1",
                    "pick " + phone.Below("Voice help type (Running)") + " 0",
                    "type " + phone.Below("Voice help every (minutes) (Running)") + " 3",
                    "type " + phone.Below("Voice help every (km) (Biking)") + " 2",
                    "type " + phone.Below("Auto pause after standing still (seconds)") + " 8",
                    "toggle " + phone.Below("Auto pause"),
                    "type " + phone.Below("Cadence min") + " 40",
                    "type " + phone.Below("Cadence max") + " 120",
                    "date " + phone.Below("Date of birth") + " 1990-01-15",
                    "type " + phone.Below("Weight") + " 72.5",
                    "type " + phone.Below("Bike weight"),
                    "type " + phone.Below("Max heart rate coefficient"),
                    "pick " + phone.Below("Activity type") + " 1",
                };
                // A "type" command with no value empties the field; that is how Bike weight and
                // Max heart rate coefficient are cleared.
                foreach (string command in commands)
                {
                    phone.Do(command);
                }
                phone.Wait(0);
                phone.Tap("button: Done");
                phone.WaitScreen("ActivitySelection");

                using (var db = phone.Database())
                {
                    var settings = db.Table<Settings>().First();
                    // Index 2 of the step picker, whose items are 1, 5, 10 and 20, stores 10.
                    Assert.Equal(10, settings.ReportDistanceFrequency);
                    Assert.True(settings.Miles);
                    // Running voice help by minutes keeps 3 and zeroes its km; biking stays on Km
                    // with 2 and zeroes its minutes.
                    Assert.Equal(new object[] { "Minutes", 3, 0f }, new object[] { settings.VocalType, settings.Minutes, settings.Km });
                    Assert.Equal(new object[] { "Km", 0, 2f }, new object[] { settings.VocalTypeB, settings.MinutesB, settings.KmB });
                    // The typed 8 goes to AutoMapPause, AutoMapPauseStart stays 30, and the
                    // toggled switch leaves AutoMapPauseStartBike false.
                    Assert.Equal(new object[] { 8, 30, false }, new object[] { settings.AutoMapPause, settings.AutoMapPauseStart, settings.AutoMapPauseStartBike });
                    // Min 40 and max 120 are split into four equal gaps of 20.
                    Assert.Equal(new[] { 40, 60, 80, 100, 120 }, new[] { settings.Pallino2ON, settings.Pallino3ON, settings.Pallino4ON, settings.Pallino5ON, settings.Pallino6ON });
                    // Eta is whole days since birth divided by 365.
                    Assert.Equal((DateTime.Now - new DateTime(1990, 1, 15)).Days / 365, settings.Eta);
                    // the empty fields as the code takes them: no number
                    Assert.Equal(new object[] { 72.5, 0.0, 0 }, new object[] { settings.Weight, settings.BikeWeight, settings.BpmCoeff });
                    Assert.Equal("Running", settings.ActivityType);
                    var user = db.Table<User>().Single();
                    Assert.Equal(new DateTime(1990, 1, 15), user.DateOfBirth);
                    Assert.Equal(72.5, user.Weight);
                    // Changing date of birth and weight marks the user for the next sync.
                    Assert.True(user.ToSync);
                }

                phone.Tap("menuIcon.png");
                string page = phone.WaitScreen("SettingsPage");
                // The reopened page shows the stored values again, each picker with its selected
                // item.
                Assert.Contains("[0 1 | 1 5 | 2 10 | 3 20] = 10", page);
                Assert.Contains("[0 Km | 1 Miles] = Miles", page);
                Assert.Contains(phone.Below("Voice help every (minutes) (Running)") + ". entry:  = 3\n", page);
                Assert.Contains(phone.Below("Auto pause after standing still (seconds)") + ". entry:  = 8\n", page);
                Assert.Contains(phone.Below("Auto pause") + ". switch: off", page);
                Assert.Contains(phone.Below("Cadence max") + ". entry:  = 120\n", page);
                Assert.Contains("date: 1990-01-15", page);
                Assert.Contains(phone.Below("Weight") + ". entry:  = 72.5\n", page);
                // an empty bike weight and heart rate coefficient come back as their defaults
                Assert.Contains(phone.Below("Bike weight") + ". entry:  = 8\n", page);
                Assert.Contains(phone.Below("Max heart rate coefficient") + ". entry:  = 220\n", page);
                Assert.Contains("[0 Biking | 1 Running] = Running", page);
            }
        }

        [Fact]
        public void LinksOpenAndTheHubButtonSavesAndOpensTheHub()
        {
            using (var server = new Server())
            using (var phone = AtHub(server, "anna.links@example.com"))
            {
                phone.Tap("menuIcon.png");
                phone.WaitScreen("SettingsPage");
                phone.TypeBelow("Weight", "68");
                // Weight is typed before leaving, so the hub button, not Done, has to save it.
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
            InProcess.SignedIn(gender: gender);
            return new SettingsPage();
        }

        /// <summary>
        /// Reads a private instance field of SettingsPage by name so the theories can reach its
        /// controls; a name that isn't found makes GetValue fail on null.
        /// </summary>
        static T Field<T>(SettingsPage page, string name) => (T)typeof(SettingsPage).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

        /// <summary>
        /// A weight of 10 or less, empty included, becomes 75 for Male and 55 for Female; 80.5 is
        /// kept. The same value goes to the Weight setting and to the user's row.
        /// </summary>
        [Theory]
        [InlineData("Male", "", 75)]
        [InlineData("Female", "9", 55)]
        [InlineData("Male", "80.5", 80.5)]
        public void AWeightOfTenOrLessTakesTheGenderDefault(string gender, string typed, double saved)
        {
            var page = Page(gender);
            Field<Entry>(page, "_Weight").Text = typed;
            page.SaveSettings();

            Assert.Equal(saved.ToString(), DatabaseHelper.GetSetting("Weight"));
            Assert.Equal(saved, DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId).Weight);
        }

        /// <summary>
        /// The gap is (max − min) / 4 in whole numbers: 25 to 120 gives 95 / 4 = 23, so 48, 71, 94,
        /// then 120. A min not below max, or text that isn't a number, gives 25 50 75 100 125.
        /// </summary>
        [Theory]
        [InlineData("25", "120", "25 48 71 94 120")]
        [InlineData("130", "60", "25 50 75 100 125")]
        [InlineData("", "abc", "25 50 75 100 125")]
        public void CadenceLedsSplitMinToMaxInFourAndResetWhenCrossed(string min, string max, string leds)
        {
            var page = Page("Male");
            Field<Entry>(page, "_P2").Text = min;
            Field<Entry>(page, "_P6").Text = max;
            page.SaveSettings();

            Assert.Equal(leds, string.Join(" ", new[] { 2, 3, 4, 5, 6 }.Select(p => DatabaseHelper.GetSetting("Pallino" + p + "ON"))));
        }

        [Theory]
        [InlineData(0, "Km")]
        [InlineData(1, "Mi")]
        public void TheUnitSavedIsTheOneThePagesShow(int unit, string shown)
        {
            var page = Page("Male");
            // Index 0 stores km and 1 miles; GetUm returns the short unit the pages show.
            Field<Picker>(page, "_UnitOfMeasure").SelectedIndex = unit;
            page.SaveSettings();

            Assert.Equal(shown, DatabaseHelper.GetUm());
        }

        /// <summary>
        /// After switching the running trigger from Minutes to Km only the km value is saved:
        /// Minutes becomes 0, and "1,5" is stored as 1.5. With that trigger set, GetVocalHelpState
        /// is true.
        /// </summary>
        [Fact]
        public void TheVoiceTriggerNotChosenIsSavedAsZeroAndACommaIsAPoint()
        {
            var page = Page("Male");
            var running = Field<Picker>(page, "_VocalType");
            running.SelectedItem = "Minutes";
            Field<Entry>(page, "_HelpMinute").Text = "4";
            running.SelectedItem = "Km";
            Field<Entry>(page, "_HelpKm").Text = "1,5";
            page.SaveSettings();

            Assert.Equal(new[] { "Km", "0", "1.5" }, new[] { DatabaseHelper.GetSetting("VocalType"), DatabaseHelper.GetSetting("Minutes"), DatabaseHelper.GetSetting("Km") });
            Assert.True(TrainingHelper.GetVocalHelpState());
        }
    }
}
