/*
 * End-to-end account tests start a Server and one or more Phone processes, seed accounts, then tap
 * and type on the phone and wait for a named screen or an answer before each next step. Each
 * answer (an error or a notice) is followed by a WaitScreen for the page that comes back, so input
 * never goes to a page that is still being printed. J8 and J2 keep the first phone's Home and
 * start a second Phone on it with the same server URL, to see what the next start does with what
 * the first left behind. The last two tests check the same rules in-process: InProcess.Init comes
 * first, then DatabaseHelper is called directly.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Challenger.Tests.Driver;
using Xunit;

namespace Challenger.Tests
{
    // The account jobs: sign in (J3), Facebook sign-in (J4), password recovery (J6), registration (J7),
    // log off (J8) and the automatic sign-in of the remembered user (J2).
    public class AccountTests
    {
        // Signs in as mario, then logs off from the settings: the login page again.
        static void SignInAndLogOff(Phone phone)
        {
            // Only the e-mail is passed, and the seeded account signs in with it, so the seeded
            // password is secret1, the one J3 types and J6 finds refused once it has been
            // replaced.
            phone.SignIn("mario.rossi@example.com");
            phone.WaitScreen("ActivitySelection");
            phone.Wait(4);
            phone.Tap("menuIcon.png");
            phone.WaitScreen("SettingsPage");
            phone.Tap("Log off");
            phone.WaitScreen("LoginPage");
        }

        [Fact]
        public void J3_SignInChecksFieldsRefusesAWrongPasswordAndShowsThePassword()
        {
            using (var server = new Server())
            {
                server.Seed("mario.rossi@example.com", "mario");
                using (var phone = Phone.AtLogin(server))
                {
                    // Tapping Log in with both fields empty gives the missing-fields message, not
                    // the wrong-password one.
                    phone.TapLine("button: Log in");
                    Assert.Contains("Please enter your username and password.", phone.Answer());

                    phone.WaitScreen("LoginPage");
                    // The e-mail is typed in mixed case, and only the password is wrong, so this
                    // failure comes from the password.
                    phone.SignIn("Mario.Rossi@example.com", "wrong");
                    Assert.Contains("Wrong username or password.", phone.Answer());

                    phone.WaitScreen("LoginPage");
                    phone.Type("Password", "secret1");
                    phone.Tap("Show password");
                    string shown = phone.WaitScreen("LoginPage");
                    Assert.Contains("button: Hide password", shown);
                    // The e-mail typed as Mario.Rossi at the failed sign-in now shows in lower
                    // case, so the login page lowers it.
                    Assert.Contains("entry: E-Mail = mario.rossi@example.com", shown);
                    Assert.Contains("entry: Password = secret1", shown);
                    // The password typed while shown (secret1) signs in with the lower-cased
                    // e-mail still in the field.
                    phone.TapLine("button: Log in");
                    phone.WaitScreen("ActivitySelection");
                }
            }
        }

        [Fact]
        public void J7_RegistrationRefusesTakenNicknameAndMailThenTheAccountReachesTheServer()
        {
            using (var server = new Server())
            {
                server.Seed("mario.rossi@example.com", "mario");
                using (var phone = Phone.AtLogin(server))
                {
                    phone.Tap("Sign up");
                    phone.WaitScreen("MandatoryFieldsPage");
                    // The nickname Mario differs from the seeded mario only in case and is still
                    // refused, and the nickname is checked before the e-mail: only after it is
                    // changed does the taken e-mail show up.
                    phone.FillMandatoryFields("mario.rossi@example.com", "Mario", "pw12345", "Anna", "Bianchi", 0);
                    phone.Tap("Next");
                    Assert.Contains("Username already registered: Mario", phone.Answer());

                    phone.WaitScreen("MandatoryFieldsPage");
                    phone.TypeBelow("Username*", "anna");
                    phone.Tap("Next");
                    Assert.Contains("Email already registered: mario.rossi@example.com", phone.Answer());

                    phone.WaitScreen("MandatoryFieldsPage");
                    // The mixed-case address is stored in lower case, as the server line awaited
                    // below shows.
                    phone.TypeBelow("Email*", "Anna.Bianchi@example.com");
                    phone.Tap("Next");
                    phone.WaitScreen("OptionalFieldsPage");
                    // Index 1 is Female, which the stored account returns below.
                    phone.Pick("Male | 1 Female", 1);
                    // The date is typed year first (1948-03-05), and the server returns it day
                    // first as 05/03/1948.
                    phone.Do("date " + phone.Item("date:") + " 1948-03-05");
                    phone.Wait(0);
                    phone.TypeBelow("Weight in kg (optional)", "61.5");
                    phone.TypeBelow("Bike weight in kg (optional)", "7.2");
                    phone.Pick("Biking | 1 Running", 0);
                    phone.Tap("Subscribe");
                    phone.WaitScreen("ActivitySelection");

                    // Waiting for the server's stored line first means the query below runs only
                    // once the account is there; the query uses the server's own hash of the plain
                    // password.
                    server.WaitFor("[user] stored anna.bianchi@example.com (anna)");
                    var stored = server.Proxy().LoginForMobile("anna.bianchi@example.com", Server.Hash("pw12345"), false);
                    Assert.Equal("05/03/1948", stored.DateOfBirth);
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
                server.Seed("mario.rossi@example.com", "mario");
                // luigi is seeded as a social account, so recovery must refuse his address.
                server.Seed("luigi.verdi@example.com", "luigi", social: true);
                using (var phone = Phone.AtLogin(server))
                {
                    // signed in once, so the phone knows the old password
                    SignInAndLogOff(phone);

                    // The three requests run in this order: an unknown address, the
                    // Facebook-linked one, then the valid one, which alone sends a mail and
                    // returns to the login page.
                    phone.Tap("Forgot your password?");
                    phone.WaitScreen("PasswordRecoveryPage");
                    phone.Type("E-Mail", "nobody@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("No account is registered with this e-mail address.", phone.Answer());
                    phone.WaitScreen("PasswordRecoveryPage");
                    phone.Type("E-Mail", "luigi.verdi@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("linked to a Facebook account", phone.Answer());
                    phone.WaitScreen("PasswordRecoveryPage");
                    phone.Type("E-Mail", "mario.rossi@example.com");
                    phone.Tap("Send request");
                    Assert.Contains("A new password has been sent to your email address.", phone.Answer());
                    phone.WaitScreen("LoginPage");

                    string mail = server.WaitFor("[mail] to mario.rossi@example.com");
                    // The new password is read from the mailed text; Groups[1] is empty if the
                    // line is missing, and the sign-in with it below would then fail.
                    string password = Regex.Match(mail, @"Your new Challenger password is (\S+)").Groups[1].Value;
                    Assert.DoesNotContain("[mail] to luigi", mail);

                    // The old password secret1, which the phone knew from the first sign-in, is
                    // now refused: after recovery the sign-in goes to the server, as
                    // LocalSignInNeedsThePasswordAndStopsOnceRecoveryForcesTheServer checks
                    // in-process.
                    phone.SignIn("mario.rossi@example.com", "secret1");
                    Assert.Contains("Wrong username or password.", phone.Answer());
                    phone.WaitScreen("LoginPage");
                    phone.SignIn("mario.rossi@example.com", password);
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
                server.Seed("mario.rossi@example.com", "mario");
                string home;
                using (var phone = Phone.AtLogin(server))
                {
                    // The home folder is kept so that the second phone starts on the same stored
                    // data.
                    home = phone.Home;
                    SignInAndLogOff(phone);
                    // Back on the login page reached by log off closes the app rather than
                    // returning to the previous screen.
                    phone.Do("back");
                    phone.WaitFor("[app] closed by back");
                }
                using (var phone = new Phone(home, server.Url))
                {
                    // The next start asks again, with only the e-mail filled in from the last
                    // user.
                    Assert.Contains("entry: E-Mail = mario.rossi@example.com", phone.WaitScreen("LoginPage"));
                }
            }
        }

        [Fact]
        public void J2_TheRememberedUserIsSignedInAtTheNextStart()
        {
            using (var server = new Server())
            {
                server.Seed("mario.rossi@example.com", "mario");
                string home;
                using (var phone = Phone.AtLogin(server))
                {
                    home = phone.Home;
                    phone.SignIn("mario.rossi@example.com");
                    phone.WaitScreen("ActivitySelection");
                    // The phone quits without logging off, so the user stays remembered for the
                    // next start on the same home.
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
            // The account is e-mail;first name;last name;gender;birthday, with the birthday month
            // first: 05/31/1980 later shows as the date 1980-05-31.
            const string account = "luigi.verdi@example.com;Luigi;Verdi;male;05/31/1980";
            using (var server = new Server())
            {
                using (var phone = Phone.AtLogin(server, socialAccount: account))
                {
                    phone.Tap("Log in with Facebook");
                    string page = phone.WaitScreen("MandatoryFieldsPage");
                    // The entries have no label; the nickname is the part of the e-mail before the
                    // @ (luigi.verdi), and the page has no password field for a Facebook account.
                    Assert.Contains("entry:  = luigi.verdi@example.com", page);
                    Assert.Contains("entry:  = luigi.verdi", page);
                    Assert.Contains("entry:  = Luigi", page);
                    Assert.DoesNotContain("Password", page);
                    // The country and the second picker are chosen by index before Next is tapped.
                    phone.Pick("IT - Italy", 20);
                    phone.Pick("Eurosport", 1);
                    phone.Tap("Next");
                    Assert.Contains("date: 1980-05-31", phone.WaitScreen("OptionalFieldsPage"));
                    phone.Tap("Subscribe");
                    phone.WaitScreen("ActivitySelection");
                    server.WaitFor("[user] stored luigi.verdi@example.com (luigi.verdi)", "social sign-in");
                }
                // The same social account signs in again straight to ActivitySelection, without
                // passing through the registration page.
                using (var phone = Phone.AtLogin(server, socialAccount: account))
                {
                    phone.Tap("Log in with Facebook");
                    phone.WaitScreen("ActivitySelection");
                    Assert.DoesNotContain("MandatoryFieldsPage", phone.Output);
                }
                // a birthday of the year alone leaves the date to the user
                using (var phone = Phone.AtLogin(server, socialAccount: "anna.neri@example.com;Anna;Neri;female;1985"))
                {
                    phone.Tap("Log in with Facebook");
                    phone.WaitScreen("MandatoryFieldsPage");
                    phone.Pick("IT - Italy", 20);
                    phone.Pick("Eurosport", 1);
                    phone.Tap("Next");
                    // The gender female still selects Female, index 1, although the year-only
                    // birthday fills no date.
                    Assert.Contains("picker:  [0 Male | 1 Female] = Female", phone.WaitScreen("OptionalFieldsPage"));
                }
            }
        }

        // The rules the jobs rest on, in-process.

        // the registration writes the date day first, as the server returns it
        [Fact]
        public void DateOfBirthIsReadDayFirst()
        {
            InProcess.Init();
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under it-IT, 05/03/1990 must be read as 5 March 1990; the thread's culture is
            // restored in finally so later tests on this thread keep theirs.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("it-IT");
            try
            {
                // A new GUID address each run keeps this row from meeting one left in the
                // in-process store by an earlier run.
                string email = Guid.NewGuid().ToString("N") + "@example.com";
                DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, License = "Trial", DateOfBirth = "05/03/1990" }, email, "");
                var user = DatabaseHelper.GetUser(email, "", true);
                Assert.Equal(new DateTime(1990, 3, 5), user.DateOfBirth);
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
            // The user is stored with the MD5 hash of secret1, and the lookups below pass the
            // plain password.
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, License = "Trial" }, email, DatabaseHelper.MD5Hash("secret1"));

            Assert.NotNull(DatabaseHelper.GetUser(email, "secret1"));
            Assert.Null(DatabaseHelper.GetUser(email, "wrong"));

            // Once the force-login flag is set, even the right password finds no local user, so
            // the sign-in has to go to the server.
            DatabaseHelper.SetForceLoginFlag(email);
            Assert.Null(DatabaseHelper.GetUser(email, "secret1"));
        }
    }
}
