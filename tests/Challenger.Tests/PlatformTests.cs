/*
 * Checks the Android battery bridge, fed a level,scale,status,plug state through the CHG_BATTERY
 * environment variable, and the MD5 password hash form.
 */
using System;
using Challenger.Droid.BridgeClass;
using Challenger.Interface;
using Xunit;

namespace Challenger.Tests
{
    public class PlatformTests
    {
        static BatteryInfo Battery(string state)
        {
            Environment.SetEnvironmentVariable("CHG_BATTERY", state);
            // Application.Context gets a new Application before each BatteryInfo is built, so
            // every case starts from its own state string.
            Android.App.Application.Context = new Android.App.Application();
            return new BatteryInfo();
        }

        [Fact]
        public void BatteryChargeIsFlooredPercentOfScale()
        {
            // A level of 2 on a scale of 3 is 66.67 percent, floored to 66.
            Assert.Equal(66, Battery("2,3,3,0").RemainingChargePercent);
        }

        [Theory]
        // level, scale, Android status (2 charging, 3 discharging, 4 not charging, 5 full), plug (1 AC, 2 USB, 4 wireless)
        [InlineData("50,100,3,0", BatteryStatus.Discharging, PowerSource.Battery)]
        [InlineData("50,100,2,0", BatteryStatus.Charging, PowerSource.Battery)]
        [InlineData("100,100,5,0", BatteryStatus.Full, PowerSource.Battery)]
        [InlineData("50,100,4,0", BatteryStatus.NotCharging, PowerSource.Battery)]
        [InlineData("50,100,1,0", BatteryStatus.Unknown, PowerSource.Battery)]
        [InlineData("100,100,5,2", BatteryStatus.Charging, PowerSource.Usb)]
        [InlineData("50,100,3,1", BatteryStatus.Charging, PowerSource.Ac)]
        [InlineData("50,100,2,4", BatteryStatus.Charging, PowerSource.Wireless)]
        public void PlugDecidesChargingAndStatusMapsOtherwise(string state, BatteryStatus status, PowerSource source)
        {
            // Any plug gives Charging with that plug as the source, even when the status says full
            // (100,100,5,2); unplugged, the status maps on its own, and status 1 gives Unknown.
            var battery = Battery(state);
            Assert.Equal(status, battery.Status);
            Assert.Equal(source, battery.PowerSource);
        }

        // The local store and the server stand-in compare password hashes in this one form.
        [Fact]
        public void PasswordHashIsLowerCaseHexMd5OfUtf8()
        {
            // abc is the standard MD5 test vector; the second case checks that a non-ASCII
            // character is hashed from its two UTF-8 bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new Security().MD5Hash("abc"));
            Assert.Equal("0a35e149dbbb2d10d744bf675c7744b1", new Security().MD5Hash("\u00e8"));
        }
    }
}
