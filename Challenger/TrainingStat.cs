/*
 * Defines a SQLite table row holding one training's summary figures: distance, time, averages and
 * power.
 */
using SQLite;
using System;

namespace Challenger
{
    public class TrainingStat
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        public long IdFromServer { get; set; }
        /// <summary>
        /// TrainingId points to the local Training row, and TrainingIdFromServer points to its
        /// server copy.
        /// </summary>
        public long TrainingId { get; set; }
        public long TrainingIdFromServer { get; set; }
        public float Distance { get; set; }
        public float TotalTime { get; set; }
        public float AvSpeed { get; set; }
        public float AvHeartRate { get; set; }
        public float AvPace { get; set; }
        /// <summary>
        /// Flags a row still to be synced with the server, like ToSynk on Training.
        /// </summary>
        public Boolean ToSync { get; set; }
        //Indicates average power, in Watts
        public float AvgPower { get; set; }
        //Indicates max power, in Watts
        public float MaxPower { get; set; }
    }
}
