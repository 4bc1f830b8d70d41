using System;

namespace Challenger
{
    /// <summary>
    /// Read-write shape of one training entry in a search or last-training result: server oid,
    /// nickname, distance, speed, time, pace, type, mode, date, altitude and slope figures, and
    /// flags for sharing and for cadence and heart sensors.
    /// </summary>
    public interface ITrainingChoise
    {
		/// <summary>
		/// Held as long, while GetLastTraining and GetTrainings take an int user id.
		/// </summary>
		long OidFromServer { get; set; }
		string Nickname { get; set; }
        float Distance { get; set; }
        float AvSpeed { get; set; }
        float TotalTime { get; set; }
        string TrainingType { get; set; }
        string TrainingMode { get; set; }
        DateTime TrainingDate { get; set; }
        float AvPace { get; set; }
        double TotalDiffAltitude { get; set; }
        double MaxDiffAltitude { get; set; }
        double MaxSlope { get; set; }
        bool Shared { get; set; }
        bool CadenceSensor { get; set; }
        bool HeartSensor { get; set; }
    }
}
