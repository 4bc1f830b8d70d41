/*
 * Plain SQLite row model for one login record, holding user identity, a timestamp, and version and
 * device strings. Only the local Id is a key, and SQLite assigns it on insert. IdFromServer is an
 * ordinary column.
 */
using System;
using Plugin.BLE;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using SQLite;

namespace Challenger
{
    public class LoginLog
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long IdFromServer { get; set; }
        public long UserId { get; set; }
        public String Username { get; set; }
        public DateTime DateTime { get; set; }
        public string AppVersion { get; set; }
        public string AppStoreVersion { get; set; }
        public string OSVersion { get; set; }
        public string DeviceModel { get; set; }
        public string ChgVersion { get; set; }
    }
}
