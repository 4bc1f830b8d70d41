using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Challenger.Tests.Driver;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // The pages nothing in the app opens: PurchasePage (J33), WeightPopupPage (J37), TestPage (J38) and
    // RegistrationPage (J39). The test is their caller: it opens each in-process, as a page of the app would,
    // and works its controls. Then the ad popup, tour sign-up and upgrade banner as far as the app reaches them
    // (J34-J36).
    public class PagesTests : IDisposable
    {
        readonly Application _App = Application.Current;
        readonly string _ServiceUrl = Environment.GetEnvironmentVariable("CHG_SERVICE_URL");
        readonly string _Sensors = Environment.GetEnvironmentVariable("CHG_BLE_SENSORS");

        // The process is shared with other tests (and the phones they start inherit its environment).
        public void Dispose()
        {
            Application.Current = _App;
            Environment.SetEnvironmentVariable("CHG_SERVICE_URL", _ServiceUrl);
            Environment.SetEnvironmentVariable("CHG_BLE_SENSORS", _Sensors);
        }

        // An app whose main page is a navigation page: the caller's page, with the page under test pushed on it.
        static NavigationPage Open(Page page)
        {
            var navigation = new NavigationPage(new ContentPage());
            Application.Current = new Application { MainPage = navigation };
            if (!(page is Rg.Plugins.Popup.Pages.PopupPage))
            {
                navigation.PushAsync(page).Wait();
            }
            return navigation;
        }

        static T View<T>(Page page, Func<T, bool> match) where T : Element
        {
            return InProcess.Views(page).OfType<T>().First(match);
        }

        static void Click(Button button)
        {
            ((IButtonController)button).SendClicked();
        }

        [Fact]
        public void PurchasePageListsTheStoreItemsAndAPurchaseStaysUnpaid()
        {
            InProcess.SignedIn();
            var page = new PurchasePage();
            var navigation = Open(page);

            var prices = InProcess.Views(page).OfType<CustomButton>().ToList();
            Assert.Equal(new[] { "com.challenger.test5", "com.challenger.testacq3", "com.challenger.test4", "com.brilarex.maratonany" }, prices.Select(b => b.Name));
            Click(prices[0]);

            Assert.Null(DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId).Purchases);
            Assert.False(DatabaseHelper.ItemIsPurchased("com.challenger.test5"));
            Assert.Same(page, navigation.CurrentPage);
        }

        [Theory]
        [InlineData("purchase", true)]
        [InlineData("AlreadyOwned", true)]
        [InlineData("PaymentInvalid", false)]
        public void OnlyAStorePurchaseOrAnOwnedItemCountsAsBought(string answer, bool bought)
        {
            InProcess.SignedIn();
            CrossInAppBilling.PurchaseAnswer = id =>
            {
                if (answer == "purchase")
                {
                    return new InAppBillingPurchase();
                }
                throw new InAppBillingPurchaseException((PurchaseError)Enum.Parse(typeof(PurchaseError), answer));
            };
            try
            {
                var page = new PurchasePage();
                var navigation = Open(page);
                Click(View<CustomButton>(page, b => b.Name == "com.challenger.test4"));

                Assert.Equal(bought, DatabaseHelper.ItemIsPurchased("com.challenger.test4"));
                Assert.Equal(bought, navigation.CurrentPage != page);
                var again = new PurchasePage();
                Assert.Equal(bought, InProcess.Views(again).OfType<Label>().Any(l => l.Text == "Purchased"));
                Assert.Equal(bought ? 3 : 4, InProcess.Views(again).OfType<CustomButton>().Count());
            }
            finally
            {
                CrossInAppBilling.PurchaseAnswer = null;
            }
        }

        [Theory]
        [InlineData("68.5", 68.5)]
        [InlineData("heavy", 70)]
        public async Task WeightPopupStoresANumberAndKeepsAskingOtherwise(string typed, double stored)
        {
            User user = InProcess.SignedIn();
            var popup = new WeightPopupPage();
            var navigation = Open(popup);
            await PopupNavigation.PushAsync(popup);

            View<Entry>(popup, e => true).Text = typed;
            Click(View<Button>(popup, b => b.Text == "Confirm"));

            User after = InProcess.UserNamed(user.UserName);
            Assert.Equal(stored, after.Weight);
            Assert.Equal(typed == "68.5", after.ToSync);
            Assert.Equal(typed == "68.5", navigation.Navigation.ModalStack.Count == 0);
            Assert.Equal(typed == "68.5" ? Color.Default : Color.Red, View<Entry>(popup, e => true).BackgroundColor);
        }

        [Fact]
        public void TestPageShowsTheCadenceSensorBytesAndRpm()
        {
            InProcess.Init();
            Environment.SetEnvironmentVariable("CHG_BLE_SENSORS", Paths.Data("cadence-test.txt"));
            var context = SynchronizationContext.Current;
            // no main loop runs here: the sensor's updates come on its own thread
            SynchronizationContext.SetSynchronizationContext(null);
            TestPage page;
            try
            {
                page = new TestPage();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            var device = (NonPersistent.BLEDevice)typeof(TestPage).GetField("_BLEDevice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            for (int i = 0; i < 50 && (device.LastCadRate == null || device.LastCadRate[1] != 3); i++)
            {
                Thread.Sleep(100);
            }

            // the page's one-second timer
            typeof(TestPage).GetMethod("upd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, null);

            Assert.Equal(new[] { "2", "3", "0", "0", "8", "120" }, InProcess.Views(page).OfType<Label>().Select(l => l.Text));
        }

        // J34-J36 as far as the code reaches them: a runner gets the ad popup two seconds after the hub's sync;
        // with the marathon banner and the tour sign-up switched off in the code it closes at once and tells the
        // hub (Finished), which checks for the sync again. The trial never expires: no upgrade banner, the sync runs.
        [Fact]
        public void TheAdPopupClosesByItselfAndTheHubChecksTheSyncAgain()
        {
            string home;
            using (var server = new Server())
            {
                server.Seed("runner.ad@example.com", "runner.ad");
                using (var phone = Phone.AtHub(server, "runner.ad@example.com"))
                {
                    Assert.Contains("[user] updated runner.ad@example.com", server.Output);
                    Assert.DoesNotContain("Subscribe", phone.Output);
                    Assert.DoesNotContain("FreeExpire", phone.Output);
                    // a change the next sync must send
                    phone.ChangeSettings(("Weight", "61"));
                    home = phone.Home;
                    phone.Quit();
                }
            }
            // again without the server: the hub's sync fails, so after the ad the upload is still waiting
            using (var phone = new Phone(home))
            {
                phone.WaitScreen("ActivitySelection");
                // one sync when the hub opens, one more when the ad has finished
                for (int i = 0; i < 100 && Regex.Matches(phone.Output, @"\[loading\] hidden").Count < 2; i++)
                {
                    Thread.Sleep(200);
                }
                phone.Wait(2);
                Assert.Equal(2, Regex.Matches(phone.Output, @"\[loading\] hidden").Count);
                Assert.StartsWith("--- ActivitySelection", phone.Screen);
            }
        }

        static CustomEntry Entry(Page page, string name) => View<CustomEntry>(page, e => e.Name == name);

        // Fills the old one-page registration as a user would; a null password leaves both password fields empty.
        static RegistrationPage Register(string email, string nickname, string password, DateTime dateOfBirth)
        {
            // the users before are logged off, as on a phone where a new user registers
            using (var connection = DependencyService.Get<ISQLite>().GetConnection())
            {
                connection.Execute("UPDATE User SET DisableAutomaticLogin = 1");
            }
            // as App() sets it at the start
            Challenger.Resources.AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            var page = new RegistrationPage();
            Open(page);
            ((IPageController)page).SendAppearing();
            Entry(page, "FirstName").Text = "Maria";
            Entry(page, "LastName").Text = "Bianchi";
            Click(View<Button>(page, b => b.Text.StartsWith("Female")));
            View<DatePicker>(page, d => true).Date = dateOfBirth;
            Entry(page, "Weight").Text = "58";
            View<CustomPicker>(page, p => p.Name == "City").SelectedItem = "Italy";
            Click(View<Button>(page, b => b.Text == "Running"));
            Entry(page, "Email").Text = email;
            Entry(page, "Nickname").Text = nickname;
            if (password != null)
            {
                Entry(page, "Password").Text = password;
                Entry(page, "ConfirmPassword").Text = password;
            }
            Click(View<Button>(page, b => b.Text == "Next"));
            return page;
        }

        [Fact]
        public void RegistrationPageStoresTheNewUserAndOpensTheHub()
        {
            InProcess.Init();
            using (var server = new Server())
            {
                Environment.SetEnvironmentVariable("CHG_SERVICE_URL", server.Url);
                string email = Guid.NewGuid().ToString("N") + "@example.com";
                var page = Register(email, "m" + email.Substring(0, 7), "secret1", new DateTime(1990, 3, 5));

                User user = InProcess.UserNamed(email);
                Assert.NotNull(user);
                Assert.Equal(Server.Hash("secret1"), user.Psw);
                Assert.Equal(new DateTime(1990, 3, 5), user.DateOfBirth);
                Assert.Equal(Gender.Female, user.Gender);
                Assert.Equal(58, user.Weight);
                Assert.Equal("Italy", user.City);
                Assert.Equal("Race", user.Activity);
                Assert.Equal(License.Trial, user.UserLicense);
                Assert.Equal(user.Id, SettingsHelper.LoggedUserId);
                Assert.Equal("Running", DatabaseHelper.GetSetting("ActivityType"));
                Assert.IsType<ActivitySelection>(page.Navigation.NavigationStack.Last());
            }
        }

        // a taken e-mail with a password, or a free one without
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RegistrationPageRefusesATakenEmailOrMissingPassword(bool emailTaken)
        {
            InProcess.Init();
            using (var server = new Server())
            {
                Environment.SetEnvironmentVariable("CHG_SERVICE_URL", server.Url);
                string email = Guid.NewGuid().ToString("N") + "@example.com";
                if (emailTaken)
                {
                    server.Seed(email, "taken");
                }
                var page = Register(email, "n" + email.Substring(0, 7), emailTaken ? "secret1" : null, new DateTime(1990, 3, 5));

                Assert.Null(InProcess.UserNamed(email));
                Assert.Same(page, page.Navigation.NavigationStack.Last());
            }
        }
    }
}
