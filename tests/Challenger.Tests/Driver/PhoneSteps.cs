using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Challenger.Tests.Driver
{
    // The paths through the app that many tests take: the sign-in up to the hub, the settings, the hub to a
    // training and the finish of a training.
    partial class Phone
    {
        // A fresh phone past the intro ("Don't show again"), on the login page; track, sensors and photo name
        // files in Data/.
        public static Phone AtLogin(Server server, string track = null, string sensors = null, string photo = null, string socialAccount = null)
        {
            var files = new Dictionary<string, string> { ["CHG_GPS_TRACK"] = track, ["CHG_BLE_SENSORS"] = sensors, ["CHG_MEDIA_FILE"] = photo };
            var env = files.Where(f => f.Value != null).ToDictionary(f => f.Key, f => Paths.Data(f.Value));
            if (socialAccount != null)
            {
                env["CHG_SOCIAL_ACCOUNT"] = socialAccount;
            }
            var phone = new Phone(serviceUrl: server.Url, environment: env);
            phone.WaitScreen("StartPage");
            phone.Tap("Don't show again");
            phone.WaitScreen("LoginPage");
            return phone;
        }

        public void SignIn(string email, string password = "secret1")
        {
            Type("E-Mail", email);
            Type("Password", password);
            TapLine("button: Log in");
        }

        // On the registration's first page: the fields, Italy and how the user heard of the app.
        public void FillMandatoryFields(string email, string username, string password, string firstName, string lastName, int heardOfUs)
        {
            TypeBelow("Email*", email);
            TypeBelow("Username*", username);
            TypeBelow("Password*", password);
            TypeBelow("Confirm password*", password);
            TypeBelow("First name*", firstName);
            TypeBelow("Last name*", lastName);
            Pick("IT - Italy", 20);
            PickBelow("How did you hear about us?*", heardOfUs);
        }

        // A fresh phone signed in as a user of the server (Server.Seed), at the hub once the sync and the
        // popups that follow it are gone.
        public static Phone AtHub(Server server, string email, string track = null, string sensors = null, string photo = null)
        {
            var phone = AtLogin(server, track, sensors, photo);
            phone.SignIn(email);
            phone.WaitForHub();
            return phone;
        }

        // The hub once its sync and the popups that follow it are gone.
        public void WaitForHub()
        {
            WaitScreen("ActivitySelection");
            WaitFor("[loading] hidden");
            Wait(3);
            // the ad popup, if it is still there
            while (Screen.StartsWith("--- popup"))
            {
                Do("back");
                Wait(1);
            }
            Assert.StartsWith("--- ActivitySelection", Screen);
        }

        // From the hub: types each value into the entry below its label on the settings page (or picks that index
        // of the picker there), then Done.
        public void ChangeSettings(params (string Label, string Value)[] fields)
        {
            TapLine("image: menuIcon.png");
            WaitScreen("SettingsPage");
            foreach (var field in fields)
            {
                int item = Below(field.Label);
                Change(Screen.Contains("\n" + item + ". picker:") ? "pick" : "type", item, field.Value);
            }
            TapLine("button: Done");
            WaitScreen("ActivitySelection");
        }

        // hub > opponent mode (0 no challenge, 1 myself, 2 a real user, 3 virtual, 4 offline, 5 my offline run,
        // 6 resume) with the typed filters > Start (or Find opponent ...); returns the page that opens.
        public string StartFromHub(int mode, string opponent = null, string pace = null, string distance = null)
        {
            Pick("[0 No challenge", mode);
            var filters = new Dictionary<string, string> { ["Opponent"] = opponent, ["Pace"] = pace, ["Distance (Km)"] = distance };
            foreach (var filter in filters.Where(f => f.Value != null))
            {
                TypeBelow(filter.Key, filter.Value);
            }
            TapLine(Regex.Match(Screen, @"^\d+\. (button: (Start|Find opponent|Load my training|Resume Activity))$", RegexOptions.Multiline).Groups[1].Value);
            if (mode == 0 || mode == 4 || mode == 5)
            {
                return WaitScreen("TrainingPage");
            }
            // WelcomePage greets with an alert
            Answer();
            return WaitScreen("WelcomePage");
        }

        // hub > Biking > No challenge > Start; the sensor check finds the sensors; Next shows the dashboard.
        public string StartFromHubOnBike()
        {
            Pick("[0 Running | 1 Biking]", 1);
            Pick("[0 No challenge", 0);
            TapLine("button: Start");
            WaitFor("label: Check complete");
            Wait(0);
            TapLine("button: Next");
            return WaitScreen("BikePage");
        }

        // Start on the training or bike page.
        public void StartRun()
        {
            TapLine("button: Start");
            WaitFor("[speech] Activity started");
        }

        // Pause, then Complete in the pause dialog; returns the snapshot page that follows.
        public string Finish()
        {
            TapLine("button: Pause");
            Assert.Contains("Activity paused. Complete it or resume?", Answer());
            return WaitScreen("SnapshotPage");
        }
    }
}
