/*
 * Reports the device battery level, charge state and power source by reading Android's last
 * battery broadcast on each property read. Each getter builds an ActionBatteryChanged filter and
 * calls RegisterReceiver with a null receiver, which returns the current battery snapshot without
 * subscribing to updates. The getters share no state and need no call order. Each reads its own
 * snapshot, so two reads may reflect different moments.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Challenger.Interface;
using BatteryStatus = Challenger.Interface.BatteryStatus;
using OsBatteryStatus = Android.OS.BatteryStatus;

namespace Challenger.Droid.BridgeClass
{
    public class BatteryInfo : IBattery
    {
        #region Public Fields & Properties

        /// <summary>
        /// Gets the remaining charge percent. Throws exception if fail to read value.
        /// </summary>
        /// <value>
        /// The remaining charge percent.
        /// </value>
        public int RemainingChargePercent
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        // A null receiver makes this a one-off query for the broadcast's current
                        // data rather than a registration, so there is nothing to unregister
                        // later.
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                           // Level is reported against the scale, not as a percent; a missing
                           // extra falls back to -1.
                           int level = battery.GetIntExtra(BatteryManager.ExtraLevel, -1);
                           int scale = battery.GetIntExtra(BatteryManager.ExtraScale, -1);

                            // The double cast keeps the division fractional before flooring. For
                            // example, level 45 and scale 50 give 4500 / 50.0 = 90.
                            return (int)System.Math.Floor(level * 100 / (double)scale);
                        }
                    }
                }
                catch
                {
                    // A bare rethrow passes any failure to the caller with its original stack
                    // trace.
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets the battery status. Throws exception if fail to read value.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        /// Method that returns the device battery status
        public BatteryStatus Status
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                            // A missing status extra falls back to -1, which no case below
                            // matches, so it ends in Unknown.
                            int status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);

                            bool isCharging = status == (int)BatteryStatus.Charging || status == (int)BatteryStatus.Full;

                            int chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);

                            bool usbCharge = chargePlug == (int)BatteryPlugged.Usb;

                            bool acCharge = chargePlug == (int)BatteryPlugged.Ac;

                            bool wirelessCharge = chargePlug == (int)BatteryPlugged.Wireless;

                            // Whether the device is plugged in overrides the status-based value
                            // computed above. Any USB, AC or wireless connection counts as
                            // charging.
                            isCharging = usbCharge || acCharge || wirelessCharge;

                            // A plugged-in device reports Charging even when the OS status is Full
                            // or NotCharging.
                            if (isCharging)
                            {
                                return BatteryStatus.Charging;
                            }

                            // Only unplugged devices reach this mapping from the OS status code to
                            // the interface's enum.
                            switch (status)
                            {
                                case (int)OsBatteryStatus.Charging:
                                    return BatteryStatus.Charging;
                                case (int)OsBatteryStatus.Discharging:
                                    return BatteryStatus.Discharging;
                                case (int)OsBatteryStatus.NotCharging:
                                    return BatteryStatus.NotCharging;
                                case (int)OsBatteryStatus.Full:
                                    return BatteryStatus.Full;
                                // This covers the -1 fallback and any status code not listed
                                // above, such as an unknown state.
                                default:
                                    return BatteryStatus.Unknown;
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the battery source power. Throws exception if fail to read value.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        public PowerSource PowerSource
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                            // The status read here is only an intermediate value: the plug check
                            // below decides the result.
                            int status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);

                            bool isCharging = status == (int)OsBatteryStatus.Charging || status == (int)OsBatteryStatus.Full;

                            // How are we charging?
                            int chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);

                            bool usbCharge = chargePlug == (int) BatteryPlugged.Usb;

                            bool acCharge = chargePlug == (int) BatteryPlugged.Ac;

                            bool wirelessCharge = chargePlug == (int) BatteryPlugged.Wireless;

                            // The plug type alone decides the source, so a plugged device with a
                            // full battery still reports its charger.
                            isCharging = usbCharge || acCharge || wirelessCharge;

                            // No recognised plug, including the -1 fallback for a missing extra,
                            // means the device is running on battery.
                            if (!isCharging)
                            {
                                return PowerSource.Battery;
                            }
                            else
                            {
                                // Plug types are checked in the order USB, AC, wireless, and the
                                // first match sets the source.
                                if (usbCharge)
                                {
                                    return PowerSource.Usb;
                                }
                                if (acCharge)
                                {
                                    return PowerSource.Ac;
                                }
                                if (wirelessCharge)
                                {
                                    return PowerSource.Wireless;
                                }
                                else
                                {
                                    return PowerSource.Other;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        #endregion Public Fields & Properties
    }
}
