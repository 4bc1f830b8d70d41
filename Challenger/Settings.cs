/*
 * Plain holder for user and app settings: report frequency, a miles flag, activity and opponent
 * types, time, distance and voice values with B counterparts, map auto-pause values, banner flags,
 * the Pallino flags, body and bike weight, an intro-video skip flag and whether GPS permissions
 * were requested. It has no logic; every property is a public get/set that keeps its type default
 * until assigned.
 */
namespace Challenger
{
    public class Settings
    {
        public int ReportDistanceFrequency { get; set; }
        public bool Miles { get; set; }
        public string ActivityType { get; set; }
        public string OpponentType { get; set; }
        public int Minutes { get; set; }
        public float Km { get; set; }
        public string VocalType { get; set; }
        public int MinutesB { get; set; }
        public float KmB { get; set; }
        public string VocalTypeB { get; set; }

        public int AutoMapPause { get; set; }
        public int AutoMapPauseStart { get; set; }
        public bool AutoMapPauseStartBike { get; set; }

        public double XY { get; set; }
        public double Z { get; set; }
        /// <summary>
        /// Timeout is a string, not a number or TimeSpan, so any parsing happens wherever it is
        /// read.
        /// </summary>
        public string Timeout { get; set; }

        /// <summary>
        /// Banner and Pallino flags are ints rather than bools.
        /// </summary>
        public int DontShowNYCMarathonBanner { get; set; }

        public int Pallino2ON { get; set; }
        public int Pallino3ON { get; set; }
        public int Pallino4ON { get; set; }
        public int Pallino5ON { get; set; }
        public int Pallino6ON { get; set; }

        public int Eta { get; set; }
        public bool SkipIntroVideo { get; set; }

        public double Weight { get; set; }
        public double BikeWeight { get; set; }

        public int DontShowChampionsTour19Banner { get; set; }
        public int BpmCoeff { get; set; }

        public bool GPSPermissionsRequested { get; set; }
    }
}
