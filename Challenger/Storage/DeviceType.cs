/*
 * Two-member enum distinguishing heart-rate from cadence devices, with values 0 and 1.
 */
namespace Challenger.Storage
{
    public enum DeviceType
    {
        HeartRate,
        Cadence
    }
}
