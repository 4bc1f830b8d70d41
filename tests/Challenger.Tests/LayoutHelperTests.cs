/*
 * Checks the dashboard formats: 12.37 km gives 012.3 (cut, not rounded), or " 12" as whole km, and
 * 5.5 minutes gives 05:30.
 */
using Xunit;

namespace Challenger.Tests
{
    public class LayoutHelperTests
    {
        [Fact]
        public void FormatsDistanceAndPaceForTheDashboard()
        {
            Assert.Equal("012.3", LayoutHelper.GetFormattedKmTeltalioManner("12.37"));
            Assert.Equal(" 12", LayoutHelper.GetFormattedKmTeltalioManner("12.37", true));
            Assert.Equal("05:30", LayoutHelper.GetFormattedMinute("5.5"));
        }
    }
}
