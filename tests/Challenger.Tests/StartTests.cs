/*
 * Checks the first launch: the intro offers Skip video, "Don't show again" leads to login, and a
 * second phone on the same home folder opens straight at login because that choice was stored
 * there.
 */
using Challenger.Tests.Driver;
using Xunit;

namespace Challenger.Tests
{
    public class StartTests
    {
        [Fact]
        public void IntroSkipsToLoginAndDontShowAgainIsRemembered()
        {
            string home;
            using (var phone = new Phone())
            {
                home = phone.Home;
                string intro = phone.WaitScreen("StartPage");
                Assert.Contains("button: Skip video", intro);
                phone.WaitFor("[notification] Challenger: Challenger is running");
                phone.Tap("Don't show again");
                Assert.Contains("button: Log in", phone.WaitScreen("LoginPage"));
                phone.Quit();
            }
            using (var phone = new Phone(home))
            {
                phone.WaitScreen("LoginPage");
                Assert.DoesNotContain("StartPage", phone.Output);
            }
        }
    }
}
