using SQLite;
using System;

namespace Challenger
{
    /// <summary>
    /// SQLite-net maps this class to a table, one row per workout; every public property with a
    /// getter and setter becomes a column.
    /// </summary>
    public class Training
    {
        /// <summary>
        /// Local key set by SQLite on insert. It differs from IdFromServer, which the server
        /// assigns.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }
        //Training: id from server
        public long IdFromServer { get; set; }
        //Training: athlete id
        public long UserId { get; set; }
        //Training: athlete id from server
        public long UserIdFromServer { get; set; }
        //TrainingM: RUNNING, CYCLING
        public string TrainingMode { get; set; }
        //TrainingM: CHALLENGE_ANONYMOUS, CHALLENGE_MY_TRAINERS, CHALLENGE_FRIENDS, CHALLENGE_CHALLENGERS, LIVE, FREE_TRAINING
        public string TrainingType { get; set; }
        //Training: Temp - Celcius, Weather Forcast
        public float Temp { get; set; }
        //Training: Wind - Weather Forcast
        public float Wind { get; set; }
        //Training: Humidity - Weather Forcast
        public float Humidity { get; set; }
        //Training: start date and time - pupose: no contact after the training is sarted
        public DateTime StartOn { get; set; }
        //Training: end date and time - pupose: no contact after the training is ended
        public DateTime EndOn { get; set; }
        //Training: Author challenger, challenging with, id from server
        public long ChallengerWith { get; set; }
        //Training Title
        public string Title { get; set; }
        //Training: Share flag
        public Boolean Share { get; set; }
        //Training: Author challenger, challenging with, nickname
        public string ChallengerNickname { get; set; }
        //Training: Duration, seconds
        public int Duration { get; set; }
        //Training Stat: Training: My total distance, meters
        public double MyDistance { get; set; }
        //Training Stat: Training: Challenger total distance, meters
        public double OppoDistance { get; set; }
        //Training: Completed
        public Boolean Completed { get; set; }
        //Training: Last point showing index, needed for TrainingMap page to mark the point where the showing has been interupted after training completition
        public int LastTrainingPointShowingIndex { get; set; }
        //Training: Last distance, needed for keeping reference between TrainingPage and GPS which is changeing page
        public double LastDistance { get; set; }
        //Training: Last pace, needed for keeping reference between TrainingPage and GPS which is changeing page
        public double LastPace { get; set; }
        //Total shifting of route at beginning of training, meters, if contian minus - the route has been shortened
        public double InitialTotalDistance { get; set; }
        //Elevation amount
        public double TotalDiffAltitude { get; set; }
        //Max decent
        public double MaxDiffAltitude { get; set; }
        //Max slope
        public double MaxSlope { get; set; }
        //Indicates that record is not up to date and it needs to be synced with server
        public Boolean ToSynk { get; set; }
        //Indicates that cadence sensor has been paired
        public Boolean CadenceSensor { get; set; } 
        //Indicates that heart rate sensor has been paired
        public Boolean HeartSensor { get; set; }
        //Indicates that there has been low quality GPS signal or it has been lost
        public Boolean Skipped { get; set; }
        //Points counter per training
        public int PointsCounter { get; set; }
        //User Weight
        public double UserWeight { get; set; }
        //User Bike weight
        public double BikeWeight { get; set; }
    }
}
