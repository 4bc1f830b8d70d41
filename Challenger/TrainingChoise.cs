/*
 * Data object implementing ITrainingChoise for one training session: server id, nickname,
 * distance, speed, pace and total time, type, mode and date, opponent id and distance, altitude
 * and slope figures, and sharing and sensor flags. It holds values only, with no logic.
 */
using System;

namespace Challenger
{
    public class TrainingChoise : ITrainingChoise
    {
        public long OidFromServer { get; set; }
        public string Nickname { get; set; }
        public float Distance { get; set; }
        public float AvSpeed { get; set; }
        public float TotalTime { get; set; }
        public string TrainingType { get; set; }
        public string TrainingMode { get; set; }
        public DateTime TrainingDate { get; set; }
        public float AvPace { get; set; }
        public long ChallengerWith { get; set; }
        public double OppoDistance { get; set; }
        public double TotalDiffAltitude { get; set; }
        public double MaxDiffAltitude { get; set; }
        public double MaxSlope { get; set; }
        public bool Shared { get; set; }
        public bool CadenceSensor { get; set; }
        public bool HeartSensor { get; set; }
    }
}
