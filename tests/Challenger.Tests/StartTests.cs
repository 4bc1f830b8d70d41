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

        [Fact]
        public void SkipLeadsToLoginAndSignUpShowsTheMandatoryFields()
        {
            using (var phone = new Phone())
            {
                phone.WaitScreen("StartPage");
                phone.Tap("Skip video");
                phone.WaitScreen("LoginPage");
                phone.Tap("Sign up");
                string page = phone.WaitScreen("MandatoryFieldsPage");
                Assert.Contains("label: Email*", page);
                Assert.Contains("label: Username*", page);
                Assert.Contains("label: How did you hear about us?*", page);
                Assert.Contains("IT - Italy", page);
                Assert.Contains("button: Next", page);
            }
        }
    }
}
