/*
 * Maps one recorded position of a training to a SQLite row: coordinates, altitude, speed, heart
 * rate, derived slope, power and cadence values, and sync flags. The sync code reads Synked and
 * Skipped, and GetTotalDistance returns ProgressiveDistance from a training's last saved point.
 */
using SQLite;
using System;

namespace Challenger
{
    public class TrainingPoint
    {
        /// <summary>
        /// Local key that SQLite assigns on insert.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long IdFromServer { get; set; }
        public long TrainingId { get; set; }
        public long TrainingIdFromServer { get; set; }
        public DateTime SavedOn { get; set; }
        public double Longitude { get; set; }
        public double Latitude { get; set; }
        public double Altitude { get; set; }
        public double RealAltitude { get; set; }
        public float HeartRate { get; set; }
        public float Speed { get; set; }
        /// <summary>
        /// Running distance total up to this point; GetTotalDistance returns it directly.
        /// </summary>
        public double ProgressiveDistance { get; set; }
        public bool Synked { get; set; }
        public double DiffAltitudeFromPrevPoint { get; set; }
        public double DiffAltitudeFromStart { get; set; }
        public double Slope { get; set; }
        public double RealSlope { get; set; }
        public double Power { get; set; }
        public double Cadence { get; set; }
        public double RealCadence { get; set; }
        public bool Skipped { get; set; }
        public int BatteryLevel { get; set; }

        public TrainingPoint()
        {
        }
    }
}
