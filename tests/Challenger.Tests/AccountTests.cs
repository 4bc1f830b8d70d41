using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Challenger.Droid.BridgeClass;
using Challenger.Droid.ChgService;
using Challenger.Tests.Driver;
using Xunit;

namespace Challenger.Tests
{
    // The account jobs: sign in (J3), Facebook sign-in (J4), password recovery (J6), registration (J7),
    // log off (J8) and the automatic sign-in of the remembered user (J2).
    public class AccountTests
    {
        static string Hash(string password) => new Security().MD5Hash(password);

        // An account already on the server; a null password makes it a social (Facebook) one.
        static void Seed(Server server, string email, string nickname, string password, double weight = 75)
        {
            server.Proxy().SaveUser(new UserInfo
            {
                Email = email,
                Nickname = nickname,
                FirstName = "First",
                LastName = "Last",
                Password = password == null ? "" : Hash(password),
                License = "Trial",
                Info = "A friend",
                Weight = weight
            }, "Android");
        }

        // A fresh phone past the intro, on the login page.
        static Phone AtLogin(Server server, string socialAccount = null)
        {
            var env = new System.Collections.Generic.Dictionary<string, string>();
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

        // The button whose whole text is the given one ("Log in" is also part of "Log in with Facebook").
        static void TapButton(Phone phone, string text)
        {
            var match = Regex.Match(phone.Screen, @"^(\d+)\. button: " + Regex.Escape(text) + "$", RegexOptions.Multiline);
            Assert.True(match.Success, phone.Screen);
            phone.Do("tap " + match.Groups[1].Value);
        }

        // Each change reprints the screen before the next command runs: a no-op command's echo marks the
        // whole new screen as printed.
        static void Settle(Phone phone)
        {
            phone.Do("wait 0");
            phone.WaitFor("> wait 0");
        }

        static void Type(Phone phone, string text, string value)
        {
            phone.Type(text, value);
            Settle(phone);
        }

        static void Pick(Phone phone, string text, int index)
        {
            phone.Pick(text, index);
            Settle(phone);
        }

        // The entry right below a label (the registration entries have no placeholder).
        static void TypeBelow(Phone phone, string label, string value)
        {
            phone.Do("type " + (phone.Item("label: " + label) + 1) + " " + value);
            Settle(phone);
        }

        static string Alert(Phone phone)
        {
            string alert = phone.WaitScreen("alert");
            phone.Do("tap 1");
            return alert;
        }

        static void SignIn(Phone phone, string email, string password)
        {
            Type(phone, "E-Mail", email);
            Type(phone, "Password", password);
            TapButton(phone, "Log in");
        }

        // Lets the popups that follow the hub (sync loader, ads) come and go.
        static void Pause(Phone phone, int seconds)
        {
            phone.Do("wait " + seconds);
            phone.Do("wait 0");
            phone.WaitFor(seconds + 20, "> wait 0");
        }

        [Fact]
        public void J3_SignInChecksFieldsRefusesAWrongPasswordAndShowsThePassword()
        {
            using (var server = new Server())
            {
                Seed(server, "mario.rossi@example.com", "mario", "secret1", 72.5);
                using (var phone = AtLogin(server))
                {
                    TapButton(phone, "Log in");
                    Assert.Contains("Please enter your username and password.", Alert(phone));

                    phone.WaitScreen("LoginPage");
                    SignIn(phone, "Mario.Rossi@example.com", "wrong");
                    Assert.Contains("Wrong username or password.", Alert(phone));

                    phone.WaitScreen("LoginPage");
                    Type(phone, "Password", "secret1");
                    phone.Tap("Show password");
                    string shown = phone.WaitScreen("LoginPage");
                    Assert.Contains("button: Hide password", shown);
                    Assert.Contains("entry: E-Mail = mario.rossi@example.com", shown);
                    Assert.Contains("entry: Password = secret1", shown);
                    TapButton(phone, "Log in");
                    phone.WaitScreen("ActivitySelection");
                }
            }
        }

        [Fact]
        public void J7_RegistrationRefusesTakenNicknameAndMailThenTheAccountReachesTheServer()
        {
            using (var server = new Server())
            {
                Seed(server, "mario.rossi@example.com", "mario", "secret1");
                using (var phone = AtLogin(server))
                {
                    phone.Tap("Sign up");
                    phone.WaitScreen("MandatoryFieldsPage");
                    TypeBelow(phone, "Email*", "mario.rossi@example.com");
                    TypeBelow(phone, "Username*", "Mario");
                    TypeBelow(phone, "Password*", "pw12345");
                    TypeBelow(phone, "Confirm password*", "pw12345");
                    TypeBelow(phone, "First name*", "Anna");
                    TypeBelow(phone, "Last name*", "Bianchi");
                    Pick(phone, "IT - Italy", 20);
                    Pick(phone, "Eurosport", 0);
                    phone.Tap("Next");
                    Assert.Contains("Username already registered: Mario", Alert(phone));

                    phone.WaitScreen("MandatoryFieldsPage");
                    TypeBelow(phone, "Username*", "anna");
                    phone.Tap("Next");
                    Assert.Contains("Email already registered: mario.rossi@example.com", Alert(phone));

                    phone.WaitScreen("MandatoryFieldsPage");
                    TypeBelow(phone, "Email*", "Anna.Bianchi@example.com");
                    phone.Tap("Next");
                    phone.WaitScreen("OptionalFieldsPage");
                    Pick(phone, "Male | 1 Female", 1);
                    phone.Do("date " + phone.Item("date:") + " 1990-03-05");
                    Settle(phone);
                    TypeBelow(phone, "Weight in kg (optional)", "61.5");
                    TypeBelow(phone, "Bike weight in kg (optional)", "7.2");
                    Pick(phone, "Biking | 1 Running", 0);
                    phone.Tap("Subscribe");
                    phone.WaitScreen("ActivitySelection");

                    server.WaitFor("[user] stored anna.bianchi@example.com (anna)");
                    var stored = server.Proxy().LoginForMobile("anna.bianchi@example.com", Hash("pw12345"), false);
                    Assert.Equal("05/03/1990", stored.DateOfBirth);
                    Assert.Equal("Female", stored.Gender);
                    Assert.Equal(61.5, stored.Weight);
                }
            }
        }

        [Fact]
        public void J6_RecoveryRefusesUnknownAndFacebookMailAndTheMailedPasswordSignsInOnline()
        {
            using (var server = new Server())
            {
                Seed(server, "mario.rossi@example.com", "mario", "secret1", 72.5);
                Seed(server, "luigi.verdi@example.com", "luigi", null);
                using (var phone = AtLogin(server))
                {
                    // signed in once, so the phone knows the old password; then logged off
                    SignIn(phone, "mario.rossi@example.com", "secret1");
                    phone.WaitScreen("ActivitySelection");
                    Pause(phone, 4);
                    phone.Tap("menuIcon.png");
                    phone.WaitScreen("SettingsPage");
                    phone.Tap("Log off");
                    phone.WaitScreen("LoginPage");

                    phone.Tap("Forgot your password?");
                    phone.WaitScreen("PasswordRecoveryPage");
                    Type(phone, "E-Mail", "nobody@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("No account is registered with this e-mail address.", Alert(phone));
                    phone.WaitScreen("PasswordRecoveryPage");
                    Type(phone, "E-Mail", "luigi.verdi@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("linked to a Facebook account", Alert(phone));
                    phone.WaitScreen("PasswordRecoveryPage");
                    Type(phone, "E-Mail", "mario.rossi@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("A new password has been sent to your email address.", Alert(phone));
                    phone.WaitScreen("LoginPage");

                    string mail = server.WaitFor("[mail] to mario.rossi@example.com");
                    string password = Regex.Match(mail, @"Your new Challenger password is (\S+)").Groups[1].Value;
                    Assert.DoesNotContain("[mail] to luigi", mail);

                    SignIn(phone, "mario.rossi@example.com", "secret1");
                    Assert.Contains("Wrong username or password.", Alert(phone));
                    phone.WaitScreen("LoginPage");
                    SignIn(phone, "mario.rossi@example.com", password);
                    phone.WaitScreen("ActivitySelection");
                    Assert.DoesNotContain("[app] crashed", phone.Output);
                }
            }
        }

        [Fact]
        public void J8_LogOffShowsTheLoginPageAloneAndTheNextStartAsksAgain()
        {
            using (var server = new Server())
            {
                Seed(server, "mario.rossi@example.com", "mario", "secret1");
                string home;
                using (var phone = AtLogin(server))
                {
                    home = phone.Home;
                    SignIn(phone, "mario.rossi@example.com", "secret1");
                    phone.WaitScreen("ActivitySelection");
                    Pause(phone, 4);
                    phone.Tap("menuIcon.png");
                    phone.WaitScreen("SettingsPage");
                    phone.Tap("Log off");
                    phone.WaitScreen("LoginPage");
                    phone.Do("back");
                    phone.WaitFor("[app] closed by back");
                }
                using (var phone = new Phone(home, server.Url))
                {
                    Assert.Contains("entry: E-Mail = mario.rossi@example.com", phone.WaitScreen("LoginPage"));
                }
            }
        }

        [Fact]
        public void J2_TheRememberedUserIsSignedInAtTheNextStart()
        {
            using (var server = new Server())
            {
                Seed(server, "mario.rossi@example.com", "mario", "secret1");
                string home;
                using (var phone = AtLogin(server))
                {
                    home = phone.Home;
                    SignIn(phone, "mario.rossi@example.com", "secret1");
                    phone.WaitScreen("ActivitySelection");
                    phone.Quit();
                }
                using (var phone = new Phone(home, server.Url))
                {
                    phone.WaitScreen("ActivitySelection");
                    Assert.DoesNotContain("LoginPage", phone.Output);
                }
            }
        }

        [Fact]
        public void J4_FacebookSignInRegistersAnUnknownAccountAndSignsInAKnownOne()
        {
            const string account = "luigi.verdi@example.com;Luigi;Verdi;male;05/31/1980";
            using (var server = new Server())
            {
                using (var phone = AtLogin(server, account))
                {
                    phone.Tap("Log in with Facebook");
                    string page = phone.WaitScreen("MandatoryFieldsPage");
                    Assert.Contains("entry:  = luigi.verdi@example.com", page);
                    Assert.Contains("entry:  = luigi.verdi", page);
                    Assert.Contains("entry:  = Luigi", page);
                    Assert.DoesNotContain("Password", page);
                    Pick(phone, "IT - Italy", 20);
                    Pick(phone, "Eurosport", 1);
                    phone.Tap("Next");
                    Assert.Contains("date: 1980-05-31", phone.WaitScreen("OptionalFieldsPage"));
                    phone.Tap("Subscribe");
                    phone.WaitScreen("ActivitySelection");
                    server.WaitFor("[user] stored luigi.verdi@example.com (luigi.verdi)", "social sign-in");
                }
                using (var phone = AtLogin(server, account))
                {
                    phone.Tap("Log in with Facebook");
                    phone.WaitScreen("ActivitySelection");
                    Assert.DoesNotContain("MandatoryFieldsPage", phone.Output);
                }
            }
        }

        // The rules the jobs rest on, in-process.

        [Theory]
        // the registration writes the date day first, as the server returns it
        [InlineData("05/03/1990", 1990, 3, 5)]
        [InlineData("31/05/1980", 1980, 5, 31)]
        public void DateOfBirthIsReadDayFirst(string dateOfBirth, int year, int month, int day)
        {
            InProcess.Init();
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en");
            try
            {
                string email = Guid.NewGuid().ToString("N") + "@example.com";
                DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, License = "Trial", DateOfBirth = dateOfBirth }, email, "");
                var user = DatabaseHelper.GetUser(email, "", true);
                Assert.Equal(new DateTime(year, month, day), user.DateOfBirth);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void LocalSignInNeedsThePasswordAndStopsOnceRecoveryForcesTheServer()
        {
            InProcess.Init();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, License = "Trial" }, email, DatabaseHelper.MD5Hash("secret1"));

            Assert.NotNull(DatabaseHelper.GetUser(email, "secret1"));
            Assert.Null(DatabaseHelper.GetUser(email, "wrong"));

            DatabaseHelper.SetForceLoginFlag(email);
            Assert.Null(DatabaseHelper.GetUser(email, "secret1"));
        }
    }
}
