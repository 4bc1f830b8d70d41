using System;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Helper;
using Challenger.Tests.Driver;
using Plugin.PushNotification.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace Challenger.Tests
{
    // Push notifications (J15): the token the push service hands out goes to the user and the server, and a
    // notification shows in a popup.
    public class PushTests
    {
        [Fact]
        public void TheTokenReachesUserAndServerAndANotificationShowsInAPopup()
        {
            using (var server = new Server())
            using (var phone = SettingsTests.SignedIn(server, "anna.push@example.com"))
            {
                string token = Regex.Match(server.Output, "updated anna.push@example.com .*token \"([0-9a-f]{32})\"").Groups[1].Value;
                Assert.NotEmpty(token);
                using (var db = SettingsTests.Database(phone))
                {
                    Assert.Equal(token, db.Table<User>().Single().Token);
                }

                phone.Do("push Your friend beat you");
                Assert.Contains("label: Your friend beat you", phone.WaitScreen("popup PushPopupPage"));
                phone.Tap("OK");
                phone.WaitScreen("ActivitySelection");
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void AnEmptyTokenKeepsTheLastOne(string token)
        {
            SettingsHelper.UserToken = "last";
            PushHelper.TokenRefreshed(null, new PushNotificationTokenEventArgs(token));
            PushHelper.TokenRefreshed(null, null);
            Assert.Equal("last", SettingsHelper.UserToken);

            PushHelper.TokenRefreshed(null, new PushNotificationTokenEventArgs("next"));
            Assert.Equal("next", SettingsHelper.UserToken);
            SettingsHelper.UserToken = null;
        }

        [Fact]
        public void OnlyANewTokenMarksTheUserForTheSync()
        {
            InProcess.Init();
            string email = Guid.NewGuid().ToString("N") + "@example.com";
            DatabaseHelper.CreateOrUpdateUser(new Registration { Email = email, Nickname = email.Substring(0, 8), License = "Trial" }, email, "x");
            Func<User> user = () =>
            {
                using (var connection = DependencyService.Get<ISQLite>().GetConnection())
                {
                    return connection.Query<User>("SELECT * FROM User WHERE UserName = ?", email).First();
                }
            };
            SettingsHelper.LoggedUserId = user().Id;

            DatabaseHelper.UpdateUserToken("t1");
            Assert.Equal("t1", user().Token);
            Assert.True(user().ToSync);

            DatabaseHelper.SetUserAsSynked(user());
            DatabaseHelper.UpdateUserToken("t1");
            Assert.False(user().ToSync);
        }
    }
}
