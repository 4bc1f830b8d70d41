/*
 * One end-to-end test starts a phone already at the hub and reads the token from the server's log
 * and from the phone's local database, then sends a push and checks the popup. The two in-process
 * tests cover the rules behind it: PushHelper.TokenRefreshed keeps the last token when the new one
 * is empty or missing, and DatabaseHelper.UpdateUserToken marks the user for sync only when the
 * token changes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Challenger.Helper;
using Challenger.Tests.Driver;
using Plugin.PushNotification.Abstractions;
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
            {
                server.Seed("anna.push@example.com", "anna.push");
                using (var phone = Phone.AtHub(server, "anna.push@example.com"))
                {
                    // The token is 32 lower-case hex digits in quotes on the server's updated
                    // line; with no match Groups[1] is empty, which Assert.NotEmpty catches.
                    string token = Regex.Match(server.Output, "updated anna.push@example.com .*token \"([0-9a-f]{32})\"").Groups[1].Value;
                    Assert.NotEmpty(token);
                    using (var db = phone.Database())
                    {
                        // Single also checks that the local store holds exactly one user.
                        Assert.Equal(token, db.Table<User>().Single().Token);
                    }

                    // The phone is told to deliver a push with this text; it shows as a label in a
                    // popup, and OK leads back to ActivitySelection.
                    phone.Do("push Your friend beat you");
                    Assert.Contains("label: Your friend beat you", phone.WaitScreen("popup PushPopupPage"));
                    phone.Tap("OK");
                    phone.WaitScreen("ActivitySelection");
                }
            }
        }

        [Fact]
        public void AnEmptyTokenKeepsTheLastOne()
        {
            SettingsHelper.UserToken = "last";
            PushHelper.TokenRefreshed(null, new PushNotificationTokenEventArgs(""));
            PushHelper.TokenRefreshed(null, null);
            Assert.Equal("last", SettingsHelper.UserToken);

            PushHelper.TokenRefreshed(null, new PushNotificationTokenEventArgs("next"));
            Assert.Equal("next", SettingsHelper.UserToken);
            // SettingsHelper is shared by all tests in the process, so the token is cleared for
            // those that follow.
            SettingsHelper.UserToken = null;
        }

        [Fact]
        public void OnlyANewTokenMarksTheUserForTheSync()
        {
            string email = InProcess.SignedIn().UserName;
            // The user is read again at each call, so every assertion sees what the store holds
            // after the last step.
            Func<User> user = () => InProcess.UserNamed(email);

            DatabaseHelper.UpdateUserToken("t1");
            Assert.Equal("t1", user().Token);
            Assert.True(user().ToSync);

            DatabaseHelper.SetUserAsSynked(user());
            // Setting the same token again after the sync leaves ToSync false: only a changed
            // token marks the user.
            DatabaseHelper.UpdateUserToken("t1");
            Assert.False(user().ToSync);
        }
    }
}
