/*
 * Declares an empty UserToken class and KnownDevice, a SQLite row with an auto-incremented key, a
 * device name, a token and a device type.
 */
using SQLite;

namespace Challenger.Storage
{
    public class UserToken
    {
        public UserToken()
        {
        }
    }
    public class KnownDevice
    {
        [AutoIncrement, PrimaryKey]
        public long Id { get; set; }
        public string DeviceName { get; set; }
        public string token { get; set; }
        public DeviceType DeviceType { get; set; }
    }
}
