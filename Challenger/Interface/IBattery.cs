namespace Challenger.Interface
{
    /// <summary>
    /// Provides battery information.
    /// </summary>
    public interface IBattery
    {
        /// <summary>
        /// Current battery charge (in percent).
        /// </summary>
        int RemainingChargePercent { get; }

        /// <summary>
        /// Current battery status.
        /// </summary>
        BatteryStatus Status { get; }

        /// <summary>
        /// Current power source.
        /// </summary>
        PowerSource PowerSource { get; }
    }

    /// <summary>
    /// Battery status.
    /// </summary>
    public enum BatteryStatus
    {
        /// <summary>
        /// Unknown covers states the platform cannot report.
        /// </summary>
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown
    }

    /// <summary>
    /// Power source.
    /// </summary>
    public enum PowerSource
    {
        /// <summary>
        /// Other covers sources outside the listed kinds.
        /// </summary>
        Battery,
        Ac,
        Usb,
        Wireless,
        Other
    }
}
