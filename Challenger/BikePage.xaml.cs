/*
 * Records a bike ride on a Xamarin.Forms page, either racing the replay of an earlier stored ride
 * or riding alone. It shows distance, speed, cadence, slope, altitude, power, duration, calories
 * and a heart-rate or speed gauge as digit and dot images. The constructor reads settings and
 * loads or creates the training record, then calls drawUI, which shows either a Bluetooth sensor
 * check or the ride view, and doLocation starts the GPS listener. startRec and stopRec switch
 * recording on and off: they swap the footers, relabel the buttons that doAction reads as its
 * state, attach or detach Locator_PositionChanged and start a fresh set of timers for each
 * session. Each counted fix updates _CurrentDistanceA and appends to SavedPoints, while the
 * refreshPoint timer steps the opponent replay, redraws through refreshUI, updates the duration
 * and triggers spoken announcements.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using Challenger;
using Challenger.Resources;
using Challenger.NonPersistent;
using Rg.Plugins.Popup.Extensions;
using Plugin.TextToSpeech;

namespace Challenger
{
    public partial class BikePage : ContentPage
    {
        CustomMap map;
        Circle _CircleA;
        Circle _CircleB;
        /// <summary>
        /// Geolocator obtained from LocationHelper in doLocation. startRec restarts its listening
        /// when needed and attaches Locator_PositionChanged, while stopRec and handleDisappearing
        /// detach it; _TrainingAutoStopped decides which of those steps actually runs.
        /// </summary>
        IGeolocator _Locator;
        LocationHelper myLoc;
        /// <summary>
        /// Server id of the opponent's ride. A value above 0 on a fresh online start makes the
        /// constructor download that ride; on resume it is read from the stored training's
        /// ChallengerWith instead.
        /// </summary>
        long _SelectedRunId = 0;
        /// <summary>
        /// Rider's own distance. updateDistanceLabel rebuilds it on each counted fix, it is stored
        /// with each saved point, and speech compares it with _CurrentDistanceB to say who is
        /// ahead.
        /// </summary>
        double _CurrentDistanceA = 0;
        /// <summary>
        /// Seconds ridden so far. It comes from the caller, or from the stored training on resume.
        /// startRec backdates _StartNOW by it, updateDuration recomputes it on every refreshPoint
        /// tick, and manageIdlePosition compares it with _AutoMapPauseStart.
        /// </summary>
        int _CurrentTotalSecondsA = 0;
        /// <summary>
        /// The opponent's training, its stats and its recorded points, either passed in or
        /// downloaded in the constructor. A null _TrainingRun on resume turns the ride into a solo
        /// ride.
        /// </summary>
        Training _TrainingRun;
        TrainingStat _TrainingStat;
        List<TrainingPoint> _TrainingPoint;
        /// <summary>
        /// Index into _TrainingPoint of the opponent point currently shown. refreshPoint increments
        /// it before reading, it is saved on each stop and restored from
        /// LastTrainingPointShowingIndex on resume, so the replay continues where it left off.
        /// </summary>
        int _TrainingPointShowingIndex = 0;
        /// <summary>
        /// Count of _TrainingPoint, cached once in the constructor. refreshPoint compares the index
        /// against it to detect that the opponent's replay has run out.
        /// </summary>
        int _TrainingPointCount = 0;
        int _Temp = 0;
        int _Wind = 0;
        int _Humidity = 0;
        /// <summary>
        /// Target distance. It comes from the distance argument, falls back to the opponent's
        /// distance when not positive, and on resume is replaced by the stored
        /// InitialTotalDistance. goToBars needs it above 0.
        /// </summary>
        float _Distance = 0;
        /// <summary>
        /// Local id of the rider's own training record. Every database write on this page uses it.
        /// </summary>
        long _MyTrainingId = 0;
        /// <summary>
        /// Set by handleDisappearing when the page is left. refreshTimer, manageIdlePosition and
        /// refreshPoint return false once they see it, which ends their timers.
        /// </summary>
        bool IamOUT = false;
        /// <summary>
        /// True while recording. It gates point saving in Locator_PositionChanged, keeps the
        /// session timers alive, and decides whether leaving the page has to stop the ride first.
        /// </summary>
        bool _TrainingIsStarted = false;
        /// <summary>
        /// When true, handleDisappearing leaves recording running. The constructor and
        /// handleAppearing clear it.
        /// </summary>
        bool _DontStop = false;
        /// <summary>
        /// Set by startRec so that Locator_PositionChanged can treat the first fix after a start or
        /// resume specially: the gap is forced to 5 seconds when points exist, and nothing is saved
        /// when none exist.
        /// </summary>
        bool _isAfterStartOrResumeTrainingPoint = false;
        /// <summary>
        /// Digit grids for the ride readouts. GetBikePageLayout or its portrait variant recreates
        /// them on every layout rebuild, and refreshUI, refreshCadence and updateDuration write
        /// into whichever instances are current.
        /// </summary>
        Grid lblDistanceA;
        Label lblDistanceB;
        Grid lblSpeedA;
        Label lblSpeedB;
        Label lblAvPaceA;
        Label lblAvPaceB;
        Label lblAvSpeedA;
        Label lblAvSpeedB;
        Grid lblDurationA;
        Grid lblKcalA;
        Grid lblCad;
        Grid lblAlt;
        Grid lblWatt;
        Grid lblSlope;
        Xamarin.Forms.GoogleMaps.Position _LastCircleAPosition;
        Xamarin.Forms.GoogleMaps.Position _LastCircleBPosition;
        Button _StopButton;
        Button _StopButton2;
        Button _ResumeButton;
        Button _RetryButton;
        Button _NextButton;
        int _ZoomRadius = 15;
        bool _SwitchCircle = false;
        bool _ForceSwitch = false;
        bool _ShowingGhost = false;
        bool _MusicOn = false;
        CachedImage _StartStopIcon;
        CachedImage _MapIcon;
        CachedImage _LockIcon;
        CachedImage _MuteIcon;
        CachedImage _MusicIcon;
        CachedImage _MapIcon2;
        CachedImage _LockIcon2;
        CachedImage _MuteIcon2;
        CachedImage _MusicIcon2;
        bool _RunAlone = false;
        /// <summary>
        /// Announcement intervals read from settings: every _VocalHelpMinutes minutes and every
        /// _VocalHelpKm units of distance. A value of 0 disables that kind, because refreshPoint
        /// calls speech or speechMin only when its interval is above 0.
        /// </summary>
        int _VocalHelpMinutes = 0;
        float _VocalHelpKm = 0;
        /// <summary>
        /// Distance and minute marks of the last announcement. They are handed between pages and
        /// seeded on resume, so announcements continue from where they were rather than repeat.
        /// </summary>
        float _VocalHelpKmCounter = 0;
        int _VocalHelpMinutesCounter = 0;
        /// <summary>
        /// Opponent's replayed distance, read from the current replay point's ProgressiveDistance
        /// in refreshPoint. It is passed to the map page and the snapshot.
        /// </summary>
        double _CurrentDistanceB = 0;
        /// <summary>
        /// Unit of measure from the database. Only the exact text "Mi" switches to miles, mph and
        /// feet; any other value is treated as kilometres.
        /// </summary>
        string _UM = "Km";
        /// <summary>
        /// True in portrait. OnSizeAllocated flips it only on a real orientation change and then
        /// rebuilds the layout. refreshBPMImage adds "V" to the gauge image names while it is true,
        /// and the map icon works only in portrait.
        /// </summary>
        bool _vOrientation = true;
        /// <summary>
        /// When the trial is expired, stopping skips completion and the snapshot, and distance and
        /// minute announcements stay silent.
        /// </summary>
        bool _IsTrialExpired = false;
        int _IdleSeconds = 0;
        private bool _VocalHelpOn = true;
        string _VocalType = "";
        /// <summary>
        /// Count of consecutive one-second refreshTimer ticks below 1 unit of speed.
        /// manageIdlePosition compares it with _AutoMapPause.
        /// </summary>
        int _IdlePosition = 0;
        /// <summary>
        /// Generation counter for recording sessions. startRec increments it, and each timer it
        /// starts captures the new value, so timers from an earlier session end at their next tick
        /// once a newer session exists.
        /// </summary>
        int _RecStarts = 0;
        /// <summary>
        /// True after manageIdlePosition paused the ride. During the pause it keeps
        /// Locator_PositionChanged subscribed and lets the next moving fix restart recording, and
        /// it tells startRec not to subscribe a second time.
        /// </summary>
        bool _TrainingAutoStopped = false;
        /// <summary>
        /// Set once both players' distances have been stored, either when the opponent's replay
        /// ends or at completion, so that stored pair is written only once.
        /// </summary>
        bool _DistanceFreezed = false;
        /// <summary>
        /// _AutoMapPause is the idle-tick limit and _AutoMapPauseStart the ride time in seconds
        /// before auto-pause may fire. Both are read from settings in the constructor, and
        /// auto-pause also needs _AutoMapPauseStartBike.
        /// </summary>
        int _AutoMapPause = 0;
        int _AutoMapPauseStart = 0;
        Label _NickA;
        Label _NickB;
        /// <summary>
        /// Last phrase spoken. The start, resume, pause and stop announcements each check it, so
        /// the same message is not spoken twice in a row. Distance and minute announcements
        /// overwrite it.
        /// </summary>
        string _LastSpeek = "";
        string _TrainingType = null;
        bool _AutoMapPauseStartBike = false;
        /// <summary>
        /// Rider's own saved points. SavePoint receives it by reference and appends to it. Its last
        /// element supplies altitude, slope, power and cadence for the display, and the whole list
        /// goes to completion and the snapshot.
        /// </summary>
        List<TrainingPoint> SavedPoints;
        Training _MyTrainingRun = null;
        bool _SnapshotTaken = false;
        /// <summary>
        /// Local time treated as the ride's start. updateDuration subtracts it from now to get the
        /// seconds ridden.
        /// </summary>
        DateTime _StartNOW;
        /// <summary>
        /// Root layout of whichever view drawUI built last. The constructor shows it as the page
        /// content.
        /// </summary>
        StackLayout _SL;
        /// <summary>
        /// Absolute layout holding the readouts. GetBikePageLayout clears and refills it on each
        /// orientation change.
        /// </summary>
        AbsoluteLayout _AL;
        Grid _Header;
        Image menuIcon;
        /// <summary>
        /// _CurrentAvgSpeedA is recomputed from all saved points on each fix, and _CurrentSpeedA
        /// comes from the latest fix. Both are in the chosen unit per hour.
        /// </summary>
        double _CurrentAvgSpeedA = 0d;
        double _CurrentSpeedA = 0d;
        double _PrevDistance = 0;
        double _CurrentAvgSpeedB = 0d;
        /// <summary>
        /// Average pace, filled in refreshUI by LayoutHelper.GetAvgPaceA through a ref argument and
        /// stored with each saved point.
        /// </summary>
        double _CurrentAvgPaceA = 0d;
        /// <summary>
        /// Bluetooth sensor holder, either passed in from the previous page or created by
        /// _InitializeBLE. A null HeartRate or Cadence property means that sensor has not been
        /// found.
        /// </summary>
        private BLEDevice _BLEDevice = null;
        /// <summary>
        /// The large gauge image. refreshBPMImage swaps its file on each refresh, choosing between
        /// heart-rate and speed images.
        /// </summary>
        private CachedImage _CurrentBPMImage = null;
        private CachedImage _ImgGPS;
        private CachedImage _ImgCad;
        private CachedImage _ImgBpm;
        private CachedImage _ImgSpeed;
        private CachedImage _ImgPallino1;
        private CachedImage _ImgPallino2;
        private CachedImage _ImgPallino3;
        private CachedImage _ImgPallino4;
        private CachedImage _ImgPallino5;
        private CachedImage _ImgPallino6;
        private CachedImage _ImgSpeedLabel;
        private CachedImage _ImgGPSLabel;
        private CachedImage _ImgCadONLabel;
        private CachedImage _ImgWattLabel;
        private CachedImage _ImgKmhLabel;
        private CachedImage _ImgSlopeLabel;
        private CachedImage _ImgAltLabel;
        private CachedImage _ImgKmLabel;
        private CachedImage _ImgHLabel;
        private CachedImage _ImgCadLabel;
        private CachedImage _ImgBpmLabel;
        /// <summary>
        /// cadenceTimer's state: the seconds in which the rotation count grew, the count last seen,
        /// the displayed RPM, and the raw cumulative rotation count passed to SavePoint.
        /// </summary>
        private int cadenceSeconds = 0;
        private int lastTotalRotations = 0;
        private double currentRPM = 0;
        private double realCadence = 0;
        private CachedImage _ImgKcalLabel;
        /// <summary>
        /// Last GPS on/off state. GetBikePageLayout uses it to recreate the GPS indicator in the
        /// right state after a rebuild.
        /// </summary>
        private bool _GPSON = false;
        /// <summary>
        /// RPM thresholds for cadence dots 1 to 5, read from the Pallino2ON to Pallino6ON settings.
        /// A value that can't be parsed leaves 0.
        /// </summary>
        private int _P2;
        private int _P3;
        private int _P4;
        private int _P5;
        private int _P6;
        private Grid _ButtonsGrid;
        private CachedImage _SensorCheck1 = null;
        private CachedImage _SensorCheck2 = null;
        /// <summary>
        /// Ticks since the current scan began. _InitializeBLE resets it, and checkBLE treats
        /// anything above 30 as the end of the search.
        /// </summary>
        private int _SensorCheckTimeout = 0;
        /// <summary>
        /// True while the sensor-check view is showing. checkBLE's timer ends once it turns false.
        /// </summary>
        private bool _IsSensorCheckView = false;
        /// <summary>
        /// User's age and the coefficient that refreshBPMImage subtracts it from to get the maximum
        /// heart rate.
        /// </summary>
        private int _UserEta = 0;
        private User _CUser = null;
        /// <summary>
        /// Screen diagonal from DeviceHelper. The layout methods choose sizes and positions by
        /// comparing it with 4.7 and 5.8.
        /// </summary>
        private double _ScreenInches = 0;
        private int _BpmCoeff = 0;
        /// <summary>
        /// Running distance estimate fed by updateCheckDistance on recording fixes. It is passed to
        /// LocationHelper.DistanceIsChanged while the ride is auto-paused.
        /// </summary>
        private double _CheckDistanceCurrent;
        private double _CheckDistancePrev;

        private bool _workOffline = false;
        private Training _latestOfflineTraining = null;
        /// <summary>
        /// Heart rate as a percentage of maximum, set by refreshBPMImage and saved with each point.
        /// </summary>
        private float _BPMRate = 0;
        private Label _SensorCheckLabel = null;
        private CachedImage IMG;
        private SnapshotPage _SnapshotPage;
        /// <summary>
        /// Whether the gauge shows speed. refreshBPMImage sets it from whether heart-rate data is
        /// present.
        /// </summary>
        private bool _ShowKM;
        /// <summary>
        /// Initial digit text written into the grids when the layout is built. The first refresh
        /// replaces it.
        /// </summary>
        private string _Test3Numbers = "0";
        private string _Test2Numbers = "0";
        private string _Test1Decimal = "0.0";
        private string _Test4Numbers = "0";

        /// <summary>
        /// Built either for a new ride (trainingId 0) or to continue an existing training. Pages
        /// that hand the ride back pass counters, duration, the frozen flag and saved points so
        /// state carries over, and resume true makes the stored training supply the opponent,
        /// distance, duration and points. Everything runs inside one try, so an exception stops
        /// construction at that point and is only logged.
        /// </summary>
        public BikePage(int tempValue, int windValue, int humidityValue, string distance, long trainingId, Training trainingRun, TrainingStat trainingStat, List<TrainingPoint> points, int trainingPointIndex, string trainingType, bool runAlone = false, float vocalHelpKmCounter = 0, int vocalHelpMinutesCounter = 0, bool forceSwitch = false, int totalDuration = 0, bool distanceFreezed = false, double cDistanceB = 0, bool resume = false, List<TrainingPoint> savedPoints = null, bool snapshotTaken = false, BLEDevice bleDevice = null, bool workOffline = false)
        {
            try
            {
                InitializeComponent();
                _workOffline = workOffline;
                // Page name and unlocked orientation are global settings read by DeviceHelper, so
                // they are set before ManageOrientationForCurrentPage runs.
                SettingsHelper.CurrentWindowName = "BikePage";
                SettingsHelper.OrientationIsLocked = false;
                DeviceHelper.ManageOrientationForCurrentPage();
                _GPSON = false;

                // A device passed from the previous page keeps its connections, and realCadence
                // starts from its cumulative rotation count.
                if (bleDevice != null && _BLEDevice == null)
                {
                    _BLEDevice = bleDevice;
                    realCadence = bleDevice.TotalRotationCounter;
                }

                _SnapshotTaken = snapshotTaken;
                SavedPoints = savedPoints;
                if (SavedPoints == null)
                {
                    SavedPoints = new List<TrainingPoint>();
                }
                _TrainingType = trainingType;

                // Convert.ToBoolean accepts "True" or "False" in any case and throws on other
                // text. A throw lands in the outer catch and ends construction.
                _AutoMapPauseStartBike = Convert.ToBoolean(DatabaseHelper.GetSetting("AutoMapPauseStartBike"));
                _LastSpeek = "";

                _CurrentDistanceB = cDistanceB;
                _DistanceFreezed = distanceFreezed;
                _CurrentTotalSecondsA = totalDuration;
                _RunAlone = runAlone;
                _ZoomRadius = 15;
                _SwitchCircle = false;
                _ForceSwitch = false;
                _ShowingGhost = false;
                _DontStop = false;
                _IsTrialExpired = DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId);
                _VocalHelpKmCounter = vocalHelpKmCounter;
                _VocalHelpMinutesCounter = vocalHelpMinutesCounter;
                _UM = DatabaseHelper.GetUm();

                // Cleared first so that a ride without an opponent shows no nickname left over
                // from an earlier page.
                SettingsHelper.OpponentNickname = "";
                if (trainingRun != null)
                {
                    _TrainingRun = trainingRun;
                }
                if (trainingStat != null)
                {
                    _TrainingStat = trainingStat;
                }
                if (points != null)
                {
                    _TrainingPoint = points;
                }
                if (trainingPointIndex > 0)
                {
                    _TrainingPointShowingIndex = trainingPointIndex;
                }

                // On a fresh start the opponent's run comes from the global selection. On resume
                // it comes from the stored training.
                if (!resume)
                {
                    _SelectedRunId = SettingsHelper.SelectedTrainingId;
                }
                else if (trainingId > 0 && !workOffline)
                {
                    Training t = null;
                    if (trainingId > 0)
                    {
                        t = DatabaseHelper.GetTrainingByLocalId(trainingId);
                    }
                    else
                    {
                        t = _latestOfflineTraining;
                    }
                    if (t != null)
                    {
                        // On resume the opponent id, distance and duration come from the stored
                        // training, overwriting the duration passed as an argument.
                        _SelectedRunId = t.ChallengerWith;
                        _CurrentDistanceA = t.LastDistance;
                        _CurrentTotalSecondsA = t.Duration;
                    }
                }
                // The global selection is cleared so a later page does not reuse this opponent.
                SettingsHelper.SelectedTrainingId = 0;

                // The target distance arrives as text. float.Parse uses the current culture and
                // throws on text it can't read, which ends construction through the catch.
                _Distance = float.Parse(distance);
                _Temp = tempValue;
                _Wind = windValue;
                _Humidity = humidityValue;

                bool RetVal = true;
                // The opponent's run is downloaded only for a new online training. A resume uses
                // the data passed in.
                if (_SelectedRunId > 0 && !workOffline && !resume)
                {
                    DatabaseHelper ObjDB = new DatabaseHelper();
                    // DownloadTraining fills the helper's TrainingRun, TrainingStat and
                    // TrainingPoint, which replace any opponent data passed in. Its return value
                    // decides whether the page continues.
                    RetVal = ObjDB.DownloadTraining(_SelectedRunId);
                    _TrainingRun = ObjDB.TrainingRun;
                    _TrainingStat = ObjDB.TrainingStat;
                    _TrainingPoint = ObjDB.TrainingPoint;
                }

                if (_TrainingRun != null)
                {
                    SettingsHelper.OpponentNickname = _TrainingRun.ChallengerNickname;
                }
                // With no target distance given, the opponent's distance is used as the target.
                if (_Distance <= 0 && _TrainingStat != null && _TrainingStat.Distance > 0)
                {
                    _Distance = _TrainingStat.Distance;
                }

                // A failed download returns to the previous page before any training is created.
                if (!RetVal)
                {
                    // The alert and the pop are queued on the main thread while the constructor is
                    // still running. The return stops all further setup.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Error", AppResources.ErrorDownloadingTraining, "OK");
                        await Navigation.PopAsync(true);
                    });
                    return;
                }

                if (trainingId > 0)
                {
                    // An existing training id is reused as it is; only a new ride creates a
                    // record.
                    _MyTrainingId = trainingId;
                }
                else
                {
                    // A return of 0 means no training could be created, so the page closes.
                    long myTrainingId = DatabaseHelper.CreateMyTraining(_Temp, _Wind, _Humidity, _SelectedRunId, trainingType, _Distance, _TrainingRun, workOffline);
                    if (myTrainingId == 0)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Error", AppResources.ErrorCreationTraining, "OK");
                            await Navigation.PopAsync(true);
                        });
                        return;
                    }
                    _MyTrainingId = myTrainingId;
                }

                if (resume)
                {
                    Training t = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                    if (t != null)
                    {
                        // InitialTotalDistance goes through its string form to become a float, and
                        // on resume it replaces the distance argument.
                        _Distance = float.Parse(t.InitialTotalDistance.ToString());
                        // When no announcement counters were passed in, they are seeded from the
                        // stored progress so announcements don't repeat on resume.
                        if (_VocalHelpKmCounter <= 0 && _VocalHelpMinutesCounter == 0)
                        {
                            // Convert.ToInt32 rounds to the nearest whole number, so a stored 2.6
                            // seeds the distance counter at 3. Integer division turns 754 stored
                            // seconds into 12 minutes.
                            _VocalHelpKmCounter = float.Parse(Convert.ToInt32(t.LastDistance).ToString());
                            _VocalHelpMinutesCounter = t.Duration / 60;
                        }
                        _TrainingPointShowingIndex = t.LastTrainingPointShowingIndex;
                    }

                    // Points are reloaded from the database on resume, replacing any list passed
                    // in.
                    SavedPoints = DatabaseHelper.GetPointsForTraining(_MyTrainingId);
                    if (_TrainingRun == null)
                    {
                        _RunAlone = true;
                    }
                }

                _MyTrainingRun = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                if (_TrainingPoint != null)
                {
                    // Cached once; refreshPoint treats this count as the end of the opponent
                    // replay.
                    _TrainingPointCount = _TrainingPoint.Count;
                }

                //Carico le impostazioni di vocaleHelp
                string t1 = "";
                // Biking settings are read with a "B" suffix on the setting names.
                if (_TrainingType == "Biking")
                {
                    t1 = "B";
                }
                // When voice help is off, the interval settings are not read and stay at 0.
                // refreshPoint then never calls speech or speechMin, even if the mute icon later
                // turns voice help back on.
                _VocalHelpOn = TrainingHelper.GetVocalHelpState(t1);
                _VocalType = DatabaseHelper.GetSetting("VocalType" + t1);
                if (_VocalHelpOn)
                {
                    _VocalHelpMinutes = 0;
                    // TryParse writes 0 on failure, so a missing or non-numeric setting disables
                    // that interval.
                    int.TryParse(DatabaseHelper.GetSetting("Minutes" + t1), out _VocalHelpMinutes);
                    _VocalHelpKm = 0;
                    float.TryParse(DatabaseHelper.GetSetting("Km" + t1), out _VocalHelpKm);
                    // Without a stored type, minute announcements win if a minute interval is set;
                    // otherwise announcements are by distance.
                    if (string.IsNullOrEmpty(_VocalType))
                    {
                        if (_VocalHelpMinutes > 0)
                        {
                            _VocalType = AppResources.Minutes;
                        }
                        else
                        {
                            _VocalType = "Km";
                        }
                    }
                }

                _AutoMapPause = 0;
                int.TryParse(DatabaseHelper.GetSetting("AutoMapPause"), out _AutoMapPause);
                // A missing or zero value means 5 idle ticks before auto-pause.
                if (_AutoMapPause == 0)
                {
                    _AutoMapPause = 5;
                }
                _AutoMapPauseStart = 0;
                int.TryParse(DatabaseHelper.GetSetting("AutoMapPauseStart"), out _AutoMapPauseStart);
                // A missing or zero value means auto-pause is allowed only after 30 seconds of
                // riding.
                if (_AutoMapPauseStart == 0)
                {
                    _AutoMapPauseStart = 30;
                }

                // Read before drawUI because the layout methods size and place elements from it.
                _ScreenInches = DeviceHelper.GetScreenInches();

                if (trainingId > 0 && !resume)
                {
                    drawUI();
                }
                else
                {
                    drawUI(true);
                }

                // doLocation is async void and not awaited. The constructor finishes and the page
                // shows before the first GPS fix, which arrives later on its own.
                doLocation(trainingId, resume);

                // Cadence thresholds are read after drawUI; the first cadence refresh comes later
                // from a timer, so they are in place by then.
                int.TryParse(DatabaseHelper.GetSetting("Pallino2ON"), out _P2);
                int.TryParse(DatabaseHelper.GetSetting("Pallino3ON"), out _P3);
                int.TryParse(DatabaseHelper.GetSetting("Pallino4ON"), out _P4);
                int.TryParse(DatabaseHelper.GetSetting("Pallino5ON"), out _P5);
                int.TryParse(DatabaseHelper.GetSetting("Pallino6ON"), out _P6);

                // Age feeds the heart-rate gauge. Power is drawn only when the user record is not
                // null.
                _UserEta = DatabaseHelper.GetUserEta();
                _CUser = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);

                _BpmCoeff = 0;
                // A missing, invalid or non-positive coefficient falls back to 220 for the maximum
                // heart-rate formula.
                if (!int.TryParse(DatabaseHelper.GetSetting("BpmCoeff"), out _BpmCoeff))
                {
                    _BpmCoeff = 220;
                }
                if (_BpmCoeff <= 0)
                {
                    _BpmCoeff = 220;
                }

                this.BackgroundColor = Color.Black;
                // _SL is set by drawUI before this point, so content is always the layout just
                // built.
                this.Content = _SL;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'BikePage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Resets the sensor-check controls and starts a scan on the existing or a new device. The
        /// scan is not awaited, so its results are seen only through checkBLE polling HeartRate and
        /// Cadence once a second. startTimer is false on retry.
        /// </summary>
        async void _InitializeBLE(bool startTimer = true)
        {
            _SensorCheckLabel.Text = AppResources.SearchBluetoothSensors;
            _NextButton.Text = AppResources.NoSensor;
            _RetryButton.IsEnabled = false;
            _NextButton.IsEnabled = true;

            // An existing device from the previous page is reused, so sensors already connected
            // stay connected.
            if (_BLEDevice == null)
            {
                _BLEDevice = new BLEDevice();
            }

            _BLEDevice.ScanForDevicesAsync();

            _SensorCheckTimeout = 0;
            if (startTimer)
            {
                // Under Device.StartTimer, returning true keeps checkBLE ticking and returning
                // false ends it.
                Device.StartTimer(TimeSpan.FromSeconds(1), () => checkBLE());
            }
        }

        /// <summary>
        /// Each tick updates both sensor icons from the device state, and a found sensor also
        /// switches its ride-view indicator on. After the check completes it keeps ticking and
        /// blinking missing sensors red until Next is pressed.
        /// </summary>
        private bool checkBLE()
        {
            // The sensor-check timer ends once the user leaves the check view, and the found
            // sensors are written to the training then.
            if (!_IsSensorCheckView)
            {
                DatabaseHelper.UpdateSensorFlag(_MyTrainingId, _BLEDevice);
                return false;
            }

            // Each tick is about one second, so 30 ticks gives a roughly 30-second search. While
            // searching, missing sensors blink between off and yellow.
            _SensorCheckTimeout++;
            if (_BLEDevice.HeartRate != null)
            {
                // _ImgBpm and _ImgBpmLabel exist here because drawUI built the ride layout through
                // GetBikePageLayout before adding the sensor view.
                _SensorCheck1.Source = ImageSource.FromFile("CheckBPMVerde.png");
                _ImgBpm.Source = ImageSource.FromFile("PallinoGrigio6.png");
                _ImgBpmLabel.Source = ImageSource.FromFile("BPMON.png");
            }
            else if (_SensorCheckTimeout <= 30)
            {
                // The blink compares the current file name, so each tick flips between the off
                // image and the yellow one.
                if ((_SensorCheck1.Source as FileImageSource).File == "CheckBPMSpento.png")
                {
                    _SensorCheck1.Source = ImageSource.FromFile("CheckBPMGiallo.png");
                }
                else
                {
                    _SensorCheck1.Source = ImageSource.FromFile("CheckBPMSpento.png");
                }
            }

            if (_BLEDevice.Cadence != null)
            {
                _SensorCheck2.Source = ImageSource.FromFile("CheckCadenzaVerde.png");
                _ImgCad.Source = ImageSource.FromFile("PallinoGrigio6.png");
                _ImgCadLabel.Source = ImageSource.FromFile("CADON.png");
            }
            else if (_SensorCheckTimeout <= 30)
            {
                if ((_SensorCheck2.Source as FileImageSource).File == "CheckCadenzaSpento.png")
                {
                    _SensorCheck2.Source = ImageSource.FromFile("CheckCadenzaGiallo.png");
                }
                else
                {
                    _SensorCheck2.Source = ImageSource.FromFile("CheckCadenzaSpento.png");
                }
            }

            // The check completes when both sensors are found or the time is up. A sensor still
            // missing then alternates between off and red.
            if ((_BLEDevice.Cadence != null && _BLEDevice.HeartRate != null) || _SensorCheckTimeout > 30)
            {
                _SensorCheckLabel.Text = AppResources.CheckComplete;
                _RetryButton.IsEnabled = true;
                _NextButton.IsEnabled = true;

                if (_BLEDevice.HeartRate == null)
                {
                    if ((_SensorCheck1.Source as FileImageSource).File == "CheckBPMSpento.png")
                    {
                        _SensorCheck1.Source = ImageSource.FromFile("CheckBPMRosso.png");
                    }
                    else
                    {
                        _SensorCheck1.Source = ImageSource.FromFile("CheckBPMSpento.png");
                    }
                }

                if (_BLEDevice.Cadence == null)
                {
                    if ((_SensorCheck2.Source as FileImageSource).File == "CheckCadenzaSpento.png")
                    {
                        _SensorCheck2.Source = ImageSource.FromFile("CheckCadenzaRosso.png");
                    }
                    else
                    {
                        _SensorCheck2.Source = ImageSource.FromFile("CheckCadenzaSpento.png");
                    }
                }
            }
            
            // The button reads "No sensor" only when nothing was found. With at least one sensor
            // it reads "Next".
            if (_SensorCheckTimeout > 30 && _BLEDevice.HeartRate == null && _BLEDevice.Cadence == null)
            {
                _NextButton.Text = AppResources.NoSensor;
            }
            else if (_BLEDevice.HeartRate != null || _BLEDevice.Cadence != null)
            {
                _NextButton.Text = AppResources.Next;
            }

            return true;
        }

        /// <summary>
        /// Builds the header, the inner readout layout and then either the ride footers or the
        /// sensor-check controls into a new stack. The readout layout is built in both cases, so
        /// the indicator images exist for checkBLE even though only the ride view shows them.
        /// </summary>
        private void drawUI(bool sensorCheck = false)
        {
            // The sensor-check view is used for new or resumed trainings. An existing training
            // opened without resume goes straight to the ride view.
            _IsSensorCheckView = sensorCheck;

            //Header
            menuIcon = LayoutHelper.GetIcon("menuIcon.png");
            // Both the menu icon and the whole header grid get a recognizer that opens the
            // leave-ride action sheet.
            var MenuIconTapGestureRecognizer = new TapGestureRecognizer();
            MenuIconTapGestureRecognizer.Tapped += HeaderTapEvent_Tapped;
            menuIcon.GestureRecognizers.Add(MenuIconTapGestureRecognizer);
            var g = LayoutHelper.GetHeaderGrid(menuIcon, 39);
            addTapGesture(ref g);
            _Header = g;

            StackLayout stackLayoutStart = new StackLayout();
            stackLayoutStart.Padding = 0;
            stackLayoutStart.Spacing = 0d;
            stackLayoutStart.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayoutStart.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayoutStart.Children.Add(LayoutHelper.GetBox(500, LayoutHelper.GetHeaderHeight(), Color.White));
            stackLayoutStart.Children.Add(_Header);

            //Inner
            _AL = new AbsoluteLayout();
            _AL.VerticalOptions = LayoutOptions.FillAndExpand;

            // Fills _AL with the readouts for the current orientation.
            GetBikePageLayout(ref _AL, _vOrientation);

            if (!sensorCheck)
            {
                // All three buttons share one handler. doAction tells them apart by their current
                // text, not by which button was tapped.
                _StopButton = LayoutHelper.GetStopButton();
                _StopButton.Text = AppResources.StartActivityLabel;
                _StopButton.Clicked += _StopButton_Clicked;

                _StopButton2 = LayoutHelper.GetStopButton();
                _StopButton2.Text = AppResources.StartActivityLabel;
                _StopButton2.Clicked += _StopButton_Clicked;

                _ResumeButton = LayoutHelper.GetStopButton();
                _ResumeButton.Text = AppResources.ResumeActivityShort;
                _ResumeButton.Clicked += _StopButton_Clicked;

                stackLayoutStart.Children.Add(_AL);


                //Footer
                _DrawFooter();
                stackLayoutStart.Children.Add(_StartGrid);
                stackLayoutStart.Children.Add(_ButtonsGrid);
                // The paused footer is added last and hidden until the first pause.
                stackLayoutStart.Children[stackLayoutStart.Children.Count - 1].IsVisible = false;

                // On the Next path the constructor has already run, so the content is replaced
                // directly here.
                this.Content = stackLayoutStart;

                // The cadence timer runs for the page's lifetime; it always returns true.
                Device.StartTimer(TimeSpan.FromSeconds(1), () => cadenceTimer());
            }
            else
            {
                // The label text is replaced at once by _InitializeBLE with the localized search
                // text.
                _SensorCheckLabel = LayoutHelper.CreateLabel("Checking Sensors...", 0, Color.White, 14);
                _SensorCheck1 = LayoutHelper.GetCachedIcon("CheckBPMSpento.png");
                _SensorCheck2 = LayoutHelper.GetCachedIcon("CheckCadenzaSpento.png");
                _SensorCheck1.VerticalOptions = LayoutOptions.EndAndExpand;
                _SensorCheck2.VerticalOptions = LayoutOptions.StartAndExpand;

                var b1 = LayoutHelper.GetStopButton();
                b1.Text = AppResources.NoSensor;
                b1.Clicked += _SensorCheckNext;
                _NextButton = b1;

                // Retry is created here, and _InitializeBLE keeps it disabled until the check
                // completes.
                _RetryButton = LayoutHelper.GetStopButton();
                _RetryButton.Text = AppResources.Retry;
                _RetryButton.Clicked += _SensorCheckRetry;

                Grid grid = new Grid();
                grid.Padding = 0;
                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;
                grid.VerticalOptions = LayoutOptions.FillAndExpand;
                grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                // With no column definitions, the two buttons land in two automatic columns of the
                // same row.
                grid.Children.Add(_RetryButton, 0, 0);
                grid.Children.Add(b1, 1, 0);

                stackLayoutStart.Children.Add(_SensorCheck1);
                stackLayoutStart.Children.Add(_SensorCheck2);
                stackLayoutStart.Children.Add(_SensorCheckLabel);
                stackLayoutStart.Children.Add(grid);

                _InitializeBLE(true);
            }

            _SL = stackLayoutStart;
        }

        /// <summary>
        /// Switches to the ride view. _IsSensorCheckView becomes false, so checkBLE's timer writes
        /// the sensor flags and ends on its next tick.
        /// </summary>
        private void _SensorCheckNext(object sender, EventArgs e)
        {
            drawUI(false);
        }

        private void _SensorCheckRetry(object sender, EventArgs e)
        {
            // A retry rescans without starting a second timer. The one started earlier is still
            // ticking and its timeout was reset to 0.
            _InitializeBLE(false);
        }

        /// <summary>
        /// Called on every layout pass. The header columns become 20/60/20 in landscape and
        /// 10/80/10 in portrait, and the readouts are rebuilt for the new shape.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // The layout is rebuilt only when the orientation actually changes, not on every size
            // pass.
            if (width > height && _vOrientation) //Vamos in orizzontale
            {
                _vOrientation = false;
                // The column widths are set only when the header has at least three columns, so a
                // different header grid is left untouched.
                if (_Header != null && _Header.ColumnDefinitions.Count > 2)
                {
                    _Header.ColumnDefinitions[0].Width = new GridLength(20, GridUnitType.Star);
                    _Header.ColumnDefinitions[1].Width = new GridLength(60, GridUnitType.Star);
                    _Header.ColumnDefinitions[2].Width = new GridLength(20, GridUnitType.Star);
                }

                if (_Footer != null && _Footer.RowDefinitions.Count > 0)
                {
                    _Footer.RowDefinitions[0].Height = new GridLength(44, GridUnitType.Absolute);
                }

                // A rebuild recreates every digit grid and image, so live values show again only
                // at the next refresh.
                GetBikePageLayout(ref _AL, false);
            }
            else if (height > width && !_vOrientation) //Vamos in verticale
            {
                _vOrientation = true;
                if (_Header != null && _Header.ColumnDefinitions.Count > 2)
                {
                    _Header.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Star);
                    _Header.ColumnDefinitions[1].Width = new GridLength(80, GridUnitType.Star);
                    _Header.ColumnDefinitions[2].Width = new GridLength(10, GridUnitType.Star);
                }

                if (_Footer != null && _Footer.RowDefinitions.Count > 0)
                {
                    _Footer.RowDefinitions[0].Height = new GridLength(36, GridUnitType.Absolute);
                }

                GetBikePageLayout(ref _AL, true);
            }

            // Runs on every size pass, not only when the orientation changes.
            DeviceHelper.ManageOrientationForCurrentPage();
        }

        /// <summary>
        /// Clears the layout, recreates the status indicators, cadence dots and unit labels, then
        /// places either the portrait block through GetBikePageLayoutVertical or the landscape
        /// block. An exception is logged and leaves the layout partly built.
        /// </summary>
        private void GetBikePageLayout(ref AbsoluteLayout al, bool vOrientation = false)
        {
            try
            {
                // The layout is rebuilt from scratch, so all indicator images are recreated. Their
                // current state is restored from _GPSON and the BLE device.
                al.Children.Clear();
                al.Padding = new Thickness(0, 5, 0, 0);

                if (!_GPSON)
                {
                    _ImgGPS = LayoutHelper.GetLabelCachedImage("PallinoGrigio2.png", LayoutOptions.Center, 20);
                    _ImgGPSLabel = LayoutHelper.GetLabelCachedImage("GPSOFF.png");
                }
                else
                {
                    _ImgGPS = LayoutHelper.GetLabelCachedImage("PallinoGrigio6.png", LayoutOptions.Center, 20);
                    _ImgGPSLabel = LayoutHelper.GetLabelCachedImage("GPSON.png");
                }

                // Cadence and heart-rate indicators start off and are switched on only when the
                // device already has that sensor, so a rebuild stays in step with the device.
                _ImgCad = LayoutHelper.GetLabelCachedImage("PallinoGrigio2.png", LayoutOptions.Center, 20); //calcolo RPM
                _ImgCadLabel = LayoutHelper.GetLabelCachedImage("CADOFF.png");
                _ImgCadONLabel = LayoutHelper.GetLabelCachedImage("CADOFF.png", LayoutOptions.End, LayoutOptions.Start, 30);

                _ImgBpm = LayoutHelper.GetLabelCachedImage("PallinoGrigio2.png", LayoutOptions.Center, 20); //calcolo bpm
                _ImgBpmLabel = LayoutHelper.GetLabelCachedImage("BPMOFF.png");
                if (_BLEDevice != null && _BLEDevice.HeartRate != null)
                {
                    _ImgBpm.Source = ImageSource.FromFile("PallinoGrigio6.png");
                    // The on label replaces the off one before either is added to a grid, so only
                    // the on image is placed.
                    _ImgBpmLabel = LayoutHelper.GetLabelCachedImage("BPMON.png");
                }
                if (_BLEDevice != null && _BLEDevice.Cadence != null)
                {
                    _ImgCad.Source = ImageSource.FromFile("PallinoGrigio6.png");
                    _ImgCadLabel = LayoutHelper.GetLabelCachedImage("CADON.png");
                    _ImgCadONLabel = LayoutHelper.GetLabelCachedImage("CADON.png");
                }

                _ImgSpeed = LayoutHelper.GetLabelCachedImage("PallinoGrigio2.png", LayoutOptions.Center, 20);
                _ImgSpeedLabel = LayoutHelper.GetLabelCachedImage("SpeedOFF.png", LayoutOptions.Center, 40);

                // All six cadence dots start with the off image; refreshCadence lights them.
                _ImgPallino6 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);
                _ImgPallino5 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);
                _ImgPallino4 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);
                _ImgPallino3 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);
                _ImgPallino2 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);
                _ImgPallino1 = LayoutHelper.GetLabelCachedImage("PallinoGrigio1.png", LayoutOptions.Center, 42);

                _ImgWattLabel = LayoutHelper.GetLabelCachedImage("W.png", LayoutOptions.End, LayoutOptions.Start, 10);
                _ImgSlopeLabel = LayoutHelper.GetLabelCachedImage("Slope.png", LayoutOptions.End, LayoutOptions.Start, 15);
                // Unit labels follow _UM: km, km/h and metres, or for "Mi" miles, mph and feet.
                if (_UM != "Mi")
                {
                    _ImgKmhLabel = LayoutHelper.GetLabelCachedImage("kmh.png", LayoutOptions.End, LayoutOptions.Start, 30);
                    _ImgKmLabel = LayoutHelper.GetLabelCachedImage("km.png", LayoutOptions.End, LayoutOptions.Start, 15);
                    _ImgAltLabel = LayoutHelper.GetLabelCachedImage("M.png", LayoutOptions.End, LayoutOptions.Start, 10);
                }
                else
                {
                    _ImgKmhLabel = LayoutHelper.GetLabelCachedImage("MPH.png", LayoutOptions.End, LayoutOptions.Start, 30);
                    _ImgKmLabel = LayoutHelper.GetLabelCachedImage("MI.png", LayoutOptions.End, LayoutOptions.Start, 15);
                    _ImgAltLabel = LayoutHelper.GetLabelCachedImage("FT.png", LayoutOptions.End, LayoutOptions.Start, 15);
                }

                _ImgHLabel = LayoutHelper.GetLabelCachedImage("H.png", LayoutOptions.End, LayoutOptions.Start, 10);
                _ImgKcalLabel = LayoutHelper.GetLabelCachedImage("kCal.png", LayoutOptions.End, LayoutOptions.Start, 30);

                Grid g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 5;
                g0.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                };
                // The first status block is added without bounds, so it sits at the layout's
                // top-left at its natural size.
                g0.Children.Add(_ImgGPS, 0, 0);
                g0.Children.Add(_ImgGPSLabel, 1, 0);
                g0.Children.Add(_ImgCad, 0, 1);
                g0.Children.Add(_ImgCadLabel, 1, 1);
                al.Children.Add(g0);

                g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 5;
                g0.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                };
                g0.Children.Add(_ImgBpmLabel, 0, 0);
                g0.Children.Add(_ImgBpm, 1, 0);
                // XProportional with an x of 1 pins the heart-rate block to the right edge, with a
                // fixed size of 100 by 70.
                al.Children.Add(g0, new Rectangle(1, 0, 100, 70), AbsoluteLayoutFlags.XProportional);

                g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 0;
                g0.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                };
                g0.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(25, GridUnitType.Absolute) }
                };
                g0.Children.Add(_ImgPallino1, 0, 0);
                g0.Children.Add(_ImgPallino2, 1, 0);
                g0.Children.Add(_ImgPallino3, 2, 0);
                g0.Children.Add(_ImgPallino4, 3, 0);
                g0.Children.Add(_ImgPallino5, 4, 0);
                g0.Children.Add(_ImgPallino6, 5, 0);

                int w = 180;
                double wp = 0.5;
                // On screens smaller than 4.7 inches in portrait, the cadence dots row is narrowed
                // and moved left.
                if (vOrientation && _ScreenInches < 4.7)
                {
                    w = 100;
                    wp = 0.336;
                }

                // PositionProportional with an x of 0.5 centres the 180-wide dots row. The
                // small-screen portrait values make it 100 wide at x 0.336.
                al.Children.Add(g0, new Rectangle(wp, 0, w, 150), AbsoluteLayoutFlags.PositionProportional);

                if (vOrientation)
                {
                    GetBikePageLayoutVertical(ref al);
                }
                else
                {
                    string imgName2 = "bpm000.png";
                    _CurrentBPMImage = LayoutHelper.GetPallinoCachedImage(imgName2);

                    // In landscape the gauge takes 70% of the width, or 55% below 4.7 inches, and
                    // 66% of the height, centred horizontally.
                    double hpercent = 0.7;
                    if (_ScreenInches < 4.7)
                    {
                        hpercent = 0.55;
                    }
                    al.Children.Add(_CurrentBPMImage, new Rectangle(0.5, 0.4, hpercent, 0.66), AbsoluteLayoutFlags.All);

                    //Distanza          
                    lblDistanceA = LayoutHelper.GetNumberGrid();
                    // The second argument is the digit count of the grid, for example 3 for
                    // distance and 4 for calories.
                    LayoutHelper.UpdateNumberImageForBikePage(_Test3Numbers, 3, ref lblDistanceA);

                    //Durata          
                    lblDurationA = LayoutHelper.GetNumberGrid();
                    // Duration uses three fixed columns of 18, 10 and 18 units instead of the
                    // number grid's own columns.
                    lblDurationA.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) }
                    };
                    LayoutHelper.UpdateNumberImageForBikePage(_Test1Decimal, 3, ref lblDurationA);

                    //Calorie          
                    lblKcalA = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test4Numbers, 4, ref lblKcalA);

                    g0 = new Grid();
                    g0.Padding = 0;
                    g0.RowSpacing = 5;
                    g0.ColumnSpacing = 1;
                    g0.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                    };
                    g0.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width = new GridLength(55, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(40, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(48, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(40, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(90, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) }
                    };
                    g0.Children.Add(lblDistanceA, 0, 0);
                    g0.Children.Add(_ImgKmLabel, 1, 0);
                    g0.Children.Add(lblDurationA, 2, 0);
                    g0.Children.Add(_ImgHLabel, 3, 0);
                    g0.Children.Add(lblKcalA, 4, 0);
                    g0.Children.Add(_ImgKcalLabel, 5, 0);

                    // The first landscape row of distance, duration and calories sits near the
                    // bottom right, at proportional position 0.935, 0.9.
                    al.Children.Add(g0, new Rectangle(0.935, 0.9, 350, 70), AbsoluteLayoutFlags.PositionProportional);

                    //Watt          
                    lblWatt = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test3Numbers, 3, ref lblWatt);

                    //Cadenza          
                    lblCad = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblCad);
                    // Without a live cadence sensor the last digit is shown greyed as an off
                    // indicator.
                    if (_BLEDevice == null || _BLEDevice.Cadence == null || _BLEDevice.LastCadRate == null)
                    {
                        setZeroOFF(ref lblCad);
                    }

                    //Velocità          
                    lblSpeedA = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblSpeedA);

                    //Altitudine          
                    lblAlt = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test4Numbers, 4, ref lblAlt);

                    //Pendenza          
                    lblSlope = LayoutHelper.GetNumberGrid();
                    LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblSlope);

                    g0 = new Grid();
                    g0.Padding = 0;
                    g0.RowSpacing = 5;
                    g0.ColumnSpacing = 1;
                    g0.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                    };

                    // On screens above 4.7 inches the gap columns after watts and after speed
                    // widen from 57 to 84 and from 40 to 43 units.
                    int esm = 57;
                    int gsp = 40;
                    if (_ScreenInches > 4.7)
                    {
                        esm = 84;
                        gsp = 43;
                    }

                    g0.ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition{ Width = new GridLength(50, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(30, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(esm, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(45, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(gsp, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(45, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(40, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(90, GridUnitType.Absolute) },
                        new ColumnDefinition{ Width = new GridLength(58, GridUnitType.Absolute) }
                    };
                    // Children go into consecutive columns in this order, each value followed by
                    // its unit label.
                    int pos = 0;
                    g0.Children.Add(lblCad, pos++, 0);
                    g0.Children.Add(_ImgCadONLabel, pos++, 0);
                    g0.Children.Add(lblWatt, pos++, 0);
                    g0.Children.Add(_ImgWattLabel, pos++, 0);
                    g0.Children.Add(lblSpeedA, pos++, 0);
                    g0.Children.Add(_ImgKmhLabel, pos++, 0);
                    g0.Children.Add(lblSlope, pos++, 0);
                    g0.Children.Add(_ImgSlopeLabel, pos++, 0);
                    g0.Children.Add(lblAlt, pos++, 0);
                    g0.Children.Add(_ImgAltLabel, pos++, 0);

                    // The second landscape row sits at x 0.5 by default, 0.59 at 5.8 inches or
                    // more, and 0.15 below 4.7. A y above 1 pushes it lower than the
                    // bottom-aligned position.
                    var ht = 0.5;
                    var pt = 1.1;
                    if (_ScreenInches >= 5.8)
                    {
                        ht = 0.59;
                    }
                    else if (_ScreenInches < 4.7)
                    {
                        ht = 0.15;
                        pt = 1.15;
                    }
                    al.Children.Add(g0, new Rectangle(ht, pt, 450, 70), AbsoluteLayoutFlags.PositionProportional);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'LayoutHelper.GetBikePageLayout()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Places the portrait gauge at full width, then three rows: watts, distance and duration;
        /// cadence, speed and slope; calories and altitude.
        /// </summary>
        private void GetBikePageLayoutVertical(ref AbsoluteLayout al)
        {
            try
            {
                al.VerticalOptions = LayoutOptions.FillAndExpand;

                string imgName2 = "bpmV000.png";
                _CurrentBPMImage = LayoutHelper.GetPallinoCachedImage(imgName2);
                al.Children.Add(_CurrentBPMImage, new Rectangle(0.5, 0.4, 1, 0.66), AbsoluteLayoutFlags.All);

                //Distanza          
                lblDistanceA = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test3Numbers, 3, ref lblDistanceA);

                //Durata          
                lblDurationA = LayoutHelper.GetNumberGrid();
                lblDurationA.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(10, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(18, GridUnitType.Absolute) }
                };
                LayoutHelper.UpdateNumberImageForBikePage(_Test1Decimal, 3, ref lblDurationA);

                //Watt          
                lblWatt = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test3Numbers, 3, ref lblWatt);

                Grid g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 1;
                g0.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                    };
                g0.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(40, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(60, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(50, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(48, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(15, GridUnitType.Absolute) }
                };
                g0.Children.Add(lblWatt, 0, 0);
                g0.Children.Add(_ImgWattLabel, 1, 0);
                g0.Children.Add(lblDistanceA, 2, 0);
                g0.Children.Add(_ImgKmLabel, 3, 0);
                g0.Children.Add(lblDurationA, 4, 0);
                g0.Children.Add(_ImgHLabel, 5, 0);

                al.Children.Add(g0, new Rectangle(0.4, 0.8, 280, 70), AbsoluteLayoutFlags.PositionProportional);

                //Cadenza          
                lblCad = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblCad);
                if (_BLEDevice == null || _BLEDevice.Cadence == null || _BLEDevice.LastCadRate == null)
                {
                    setZeroOFF(ref lblCad);
                }

                //Velocità          
                lblSpeedA = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblSpeedA);

                //Pendenza          
                lblSlope = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test2Numbers, 2, ref lblSlope);

                g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 1;
                g0.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                    };
                g0.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(45, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(52, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(45, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(48, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(48, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(15, GridUnitType.Absolute) }
                };
                int pos = 0;
                g0.Children.Add(lblCad, pos++, 0);
                g0.Children.Add(_ImgCadONLabel, pos++, 0);
                g0.Children.Add(lblSpeedA, pos++, 0);
                g0.Children.Add(_ImgKmhLabel, pos++, 0);
                g0.Children.Add(lblSlope, pos++, 0);
                g0.Children.Add(_ImgSlopeLabel, pos++, 0);

                // A screen of exactly 4.7 inches matches neither branch and keeps the default of
                // 0.6; the same holds for the last row's 0.8.
                var pt = 0.6;
                if (_ScreenInches > 4.7)
                {
                    pt = 0.55;
                }
                else if (_ScreenInches < 4.7)
                {
                    pt = 0.8;
                }
                al.Children.Add(g0, new Rectangle(pt, 0.9, 280, 70), AbsoluteLayoutFlags.PositionProportional);

                //Altitudine          
                lblAlt = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test4Numbers, 4, ref lblAlt);

                //Calorie          
                lblKcalA = LayoutHelper.GetNumberGrid();
                LayoutHelper.UpdateNumberImageForBikePage(_Test4Numbers, 4, ref lblKcalA);

                g0 = new Grid();
                g0.Padding = 0;
                g0.RowSpacing = 5;
                g0.ColumnSpacing = 1;
                g0.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition{ Height = new GridLength(30, GridUnitType.Absolute) }
                    };
                g0.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(80, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(105, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(90, GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(20, GridUnitType.Absolute) }
                };
                pos = 0;
                g0.Children.Add(lblKcalA, pos++, 0);
                g0.Children.Add(_ImgKcalLabel, pos++, 0);
                g0.Children.Add(lblAlt, pos++, 0);
                g0.Children.Add(_ImgAltLabel, pos++, 0);

                pt = 0.8;
                if (_ScreenInches > 4.7)
                {
                    pt = 0.65;
                }
                else if (_ScreenInches < 4.7)
                {
                    pt = 0.1;
                }
                al.Children.Add(g0, new Rectangle(pt, 1, 350, 70), AbsoluteLayoutFlags.PositionProportional);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'LayoutHelper.GetBikePageLayoutVertical()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Shows the loading overlay and runs doAction on a worker thread. The catch covers only
        /// this scheduling; failures inside doAction are handled there.
        /// </summary>
        private void _StopButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                LayoutHelper.ShowLoading(true);
                // The work is pushed off the tap handler so the loading indicator can appear.
                // doAction then goes back to the main thread for all UI work.
                Task.Run(() => 
                {
                    doAction(sender);
                });
            }
            catch (Exception ex)
            {
                LayoutHelper.ShowLoading(false);
                LogHelper.WriteLog(String.Format("Error in '_StopButton_Clicked()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The whole body runs on the main thread because it reads button text, changes layouts and
        /// shows dialogs. Each branch hides the loading overlay that the click showed.
        /// </summary>
        private async void doAction(object sender)
        {
            Device.BeginInvokeOnMainThread(async () => 
            {
                try
                {
                    Button bt = (sender as Button);
                    if (bt == null || string.IsNullOrEmpty(bt.Text))
                    {
                        LayoutHelper.ShowLoading(false);
                        return;
                    }
                    
                    // The action is chosen from the button's current text, so the button labels
                    // set in startRec and stopRec act as the state machine.
                    if (bt.Text == AppResources.StartActivityLabel || bt.Text == AppResources.ResumeActivityShort)
                    {
                        if (bt.Text == AppResources.StartActivityLabel)
                        {
                            //MANDO NOTIFICA A CHI SFIDO!
                            User u = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
                            // A challenge notification is sent only on the first start, and only
                            // when the opponent is a different user.
                            if (_TrainingRun != null && u != null && u.IdFromServer != _TrainingRun.UserIdFromServer)
                            {
                                // The push carries the user's and the opponent training's server
                                // ids, cast to int.
                                DependencyService.Get<IService>().SendChallengePush((int)u.IdFromServer, (int)_TrainingRun.IdFromServer, 0);
                            }
                        }
                        // startRec(false) announces start or resume unless other audio is playing.
                        startRec(false);
                        LayoutHelper.ShowLoading(false);
                    }
                    else if (bt.Text == AppResources.PauseActivityLabel)
                    {
                        // A pause from the button is a manual stop. It detaches the position
                        // handler and announces the pause unless other audio is playing.
                        stopRec(false, false);
                        LayoutHelper.ShowLoading(false);               

                        // Pausing asks whether to finish or resume. Finishing completes the
                        // training; cancelling restarts recording.
                        if (await DisplayAlert("Pause", AppResources.PausePopupText, AppResources.PopupPausedComplete, AppResources.PopupPausedResume))
                        {
                            await ActivityCompleted();
                        }
                        else
                        {
                            startRec(false);
                        }
                    }
                    else
                    {
                        // With an expired trial, stopping goes to StartPage without saving
                        // completion or showing the snapshot.
                        if (_IsTrialExpired)
                        {
                            if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                            {
                                _LastSpeek = AppResources.StopButtonText;
                                DependencyService.Get<IAudio>().ActivateSession();
                                await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                                DependencyService.Get<IAudio>().DeActivateSession();
                            }
                            // As with the other exits, the next page is pushed before this one is
                            // removed.
                            StartPage sp = new StartPage();
                            NavigationPage.SetHasNavigationBar(sp, false);
                            await Navigation.PushAsync(sp);
                            LayoutHelper.ShowLoading(false);
                            handleDisappearing();
                            Navigation.RemovePage(this);
                        }
                        else
                        {
                            await ActivityCompleted();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A message containing "busy", matched case-insensitively, also gets an alert.
                    // Every error is logged.
                    if (ex.Message.ToLower().Contains("busy"))
                    {
                        await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                    }
                    LogHelper.WriteLog(String.Format("Error in 'doAction()':{0}", ex.Message));
                    LayoutHelper.ShowLoading(false);
                }
            });
        }


        /// <summary>
        /// Announces the stop, stores final distances and marks the training complete with its
        /// points. It then bumps the completed counter, announces win or loss when there is an
        /// opponent, and opens the snapshot page in place of this one.
        /// </summary>
        private async Task ActivityCompleted()
        {
            try
            {
                LayoutHelper.ShowLoading(true);
                if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                {
                    _LastSpeek = AppResources.StopButtonText;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                    DependencyService.Get<IAudio>().DeActivateSession();
                }

                // Final distances are stored here only if the opponent-finished branch has not
                // already stored them.
                if (!_DistanceFreezed)
                {
                    DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                    _DistanceFreezed = true;
                }
                DatabaseHelper.SetTrainingAsCompleted(_MyTrainingId, SavedPoints);//Stop
                DatabaseHelper.UpdateCompletedTrainingsCounter(SettingsHelper.LoggedUserId);
                // The training is read back after completion, so the win check and the snapshot
                // see its stored final values.
                Training myRun = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                if (myRun != null && _TrainingRun != null)
                {
                    string wmsg = AppResources.LabelWinner;
                    if (!TrainingHelper.AmIWinner(myRun, _TrainingRun))
                    {
                        wmsg = AppResources.LabelLoser;
                    }
                    TrainingHelper.SpeechText(wmsg);
                }

                // The snapshot type is Alone for solo rides, MySelf when racing one's own earlier
                // ride, and Challenge otherwise.
                SnapshotType st = SnapshotType.Challenge;
                if (_RunAlone)
                {
                    st = SnapshotType.Alone;
                }
                else if (_TrainingRun != null && myRun != null && myRun.UserIdFromServer == _TrainingRun.UserIdFromServer)
                {
                    st = SnapshotType.MySelf;
                }
                // Both players' points and distances go to the snapshot together with the chosen
                // type.
                _SnapshotPage = new SnapshotPage(myRun, _TrainingRun, SavedPoints, _TrainingPoint, _CurrentDistanceA, _CurrentDistanceB, st);

                NavigationPage.SetHasNavigationBar(_SnapshotPage, false);
                await Navigation.PushAsync(_SnapshotPage);
                LayoutHelper.ShowLoading(false);
                handleDisappearing();
                // The next page is pushed before this one is removed, so the navigation stack is
                // never empty.
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("busy"))
                {
                    await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                }
                LogHelper.WriteLog(String.Format("Error in 'doAction()':{0}", ex.Message));
                LayoutHelper.ShowLoading(false);
            }
        }

        Grid _Footer;
        /// <summary>
        /// Running footer holding the single start/pause button. drawUI adds it just before
        /// _ButtonsGrid.
        /// </summary>
        Grid _StartGrid;
        /// <summary>
        /// Builds two footer grids with the same nine star columns, 14, 1, 14, 1, 40, 1, 14, 1, 14,
        /// which add up to 100, so the centre control gets 40% and each icon 14%. The first holds
        /// the start/pause button and the second a 49/1/49 pair of stop and resume. Errors are
        /// rethrown with the method name.
        /// </summary>
        private Grid _DrawFooter()
        {
            try
            {
                Grid g1 = new Grid();
                g1.VerticalOptions = LayoutOptions.Center;
                g1.Padding = 0;
                g1.ColumnSpacing = 0;
                g1.RowSpacing = 0;
                g1.BackgroundColor = Color.FromRgb(255, 0, 1);

                g1.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36, GridUnitType.Absolute) });

                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g1.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });

                Grid g2 = new Grid();
                g2.VerticalOptions = LayoutOptions.Center;
                g2.Padding = 0;
                g2.ColumnSpacing = 0;
                g2.RowSpacing = 0;
                g2.BackgroundColor = Color.FromRgb(255, 0, 1);

                g2.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36, GridUnitType.Absolute) });

                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14, GridUnitType.Star) });

                //Buttons
                _MapIcon = LayoutHelper.GetCachedIcon("icon3.png", 25);
                _LockIcon = LayoutHelper.GetCachedIcon("iconLock.png", 25);
                _MuteIcon = LayoutHelper.GetCachedIcon("iconMute.png", 25);
                _MusicIcon = LayoutHelper.GetCachedIcon("iconMusic.png", 25);

                _MapIcon2 = LayoutHelper.GetCachedIcon("icon3.png", 25);
                _LockIcon2 = LayoutHelper.GetCachedIcon("iconLock.png", 25);
                _MuteIcon2 = LayoutHelper.GetCachedIcon("iconMute.png", 25);
                _MusicIcon2 = LayoutHelper.GetCachedIcon("iconMusic.png", 25);

                Image img1 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img2 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img3 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img4 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img5 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img6 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img7 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img8 = LayoutHelper.GetIcon("iconSeparator.png");
                Image img9 = LayoutHelper.GetIcon("iconSeparator.png");

                // One recognizer serves all icons. IconTapGesture_Tapped identifies the icon from
                // the first child of the tapped grid and its image file.
                var icontapGestureRecognizer = new TapGestureRecognizer();
                icontapGestureRecognizer.Tapped += IconTapGesture_Tapped;

                int startIndex = 0;
                g1.Children.Add(LayoutHelper.CreateIconGrid(ref _MapIcon, ref icontapGestureRecognizer), startIndex++, 0);
                g1.Children.Add(img1, startIndex++, 0);
                g1.Children.Add(LayoutHelper.CreateIconGrid(ref _LockIcon, ref icontapGestureRecognizer), startIndex++, 0);
                g1.Children.Add(img2, startIndex++, 0);
                g1.Children.Add(_StopButton, startIndex++, 0);
                g1.Children.Add(img3, startIndex++, 0);
                g1.Children.Add(LayoutHelper.CreateIconGrid(ref _MuteIcon, ref icontapGestureRecognizer), startIndex++, 0);
                g1.Children.Add(img4, startIndex++, 0);
                g1.Children.Add(LayoutHelper.CreateIconGrid(ref _MusicIcon, ref icontapGestureRecognizer), startIndex++, 0);
                
                _StartGrid = g1;

                Grid gg1 = new Grid();
                gg1.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(49, GridUnitType.Star) },
                                                                                                                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                                                                                                              new ColumnDefinition { Width = new GridLength(49, GridUnitType.Star) } };
                gg1.Padding = 0;
                gg1.RowSpacing = 0;
                gg1.ColumnSpacing = 0;
                gg1.VerticalOptions = LayoutOptions.FillAndExpand;
                gg1.HorizontalOptions = LayoutOptions.FillAndExpand;
                // _StopButton2 and _ResumeButton both go through _StopButton_Clicked. After
                // stopRec relabels _StopButton2, it completes the ride, and _ResumeButton keeps
                // its resume text, so it restarts recording.
                gg1.Children.Add(_StopButton2, 0, 0);
                gg1.Children.Add(img9, 1, 0);
                gg1.Children.Add(_ResumeButton, 2, 0);

                startIndex = 0;
                g2.Children.Add(LayoutHelper.CreateIconGrid(ref _MapIcon2, ref icontapGestureRecognizer), startIndex++, 0);
                g2.Children.Add(img5, startIndex++, 0);
                g2.Children.Add(LayoutHelper.CreateIconGrid(ref _LockIcon2, ref icontapGestureRecognizer), startIndex++, 0);
                g2.Children.Add(img6, startIndex++, 0);
                g2.Children.Add(gg1, startIndex++, 0);
                g2.Children.Add(img7, startIndex++, 0);
                g2.Children.Add(LayoutHelper.CreateIconGrid(ref _MuteIcon2, ref icontapGestureRecognizer), startIndex++, 0);
                g2.Children.Add(img8, startIndex++, 0);
                g2.Children.Add(LayoutHelper.CreateIconGrid(ref _MusicIcon2, ref icontapGestureRecognizer), startIndex++, 0);

                _ButtonsGrid = g2;

                return g1;
            }
            catch (Exception ex)
            {
                // The message gains the method name, and callers see a plain Exception.
                throw new Exception(String.Format("Error in '_DrawFooter()':{0}", ex.Message));
            }
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
        }

        private void addTapGesture(ref Grid grid)
        {
            var fbTapGestureRecognizer = new TapGestureRecognizer();
            fbTapGestureRecognizer.Tapped += HeaderTapEvent_Tapped;
            grid.GestureRecognizers.Add(fbTapGestureRecognizer);
        }

        /// <summary>
        /// Asks for confirmation, then pauses recording with a spoken pause and opens
        /// ActivitySelection. handleDisappearing then finds recording already stopped.
        /// </summary>
        private async void HeaderTapEvent_Tapped(object sender, EventArgs e)
        {
            var answer = await DisplayActionSheet(AppResources.TrainingHeaderActionSheet1Text, AppResources.TrainingHeaderActionSheet1Cancel, null, AppResources.TrainingHeaderActionSheet1OK);
            if (answer == AppResources.TrainingHeaderActionSheet1OK)
            {
                if (_TrainingIsStarted)
                {
                    stopRec();
                }

                ActivitySelection trainingList = new ActivitySelection(false, null, null, null, true);
                NavigationPage.SetHasNavigationBar(trainingList, false);
                await Navigation.PushAsync(trainingList);
                handleDisappearing();
                Navigation.RemovePage(this);
            }
        }

        //Map icons
        private void IconTapGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                Grid bt = sender as Grid;
                if (bt == null || bt.Children.Count == 0)
                {
                    return;
                }
                CachedImage img = bt.Children[0] as CachedImage;
                if (img == null)
                {
                    return;
                }
                FileImageSource imgs = img.Source as FileImageSource;
                if (imgs == null)
                {
                    return;
                }
                string imgn = imgs.File;
                switch (imgn)
                {
                    case "iconPause.png":
                    case "icon1.png":
                        if (_TrainingIsStarted)
                        {
                            stopRec(false, false);
                        }
                        else
                        {
                            startRec(false);
                        }

                        break;
                    case "icon2.png":
                        // DeviceHelper receives _MusicOn by reference along with the sample file.
                        DeviceHelper.PlayBgAudio("sample.mp3", ref _MusicOn);
                        break;
                    case "icon3.png":
                        if (_vOrientation)
                        {
                            goToMap(true);
                        }
                        break;
                    case "icon4.png":
                        // goToBars does nothing on a solo ride or without a target distance.
                        goToBars(true);
                        break;
                    case "icon6.png": //BARS
                        if (_TrainingIsStarted)
                        {
                            stopRec(false, false);
                        }

                        // This opens the bars page marked as "Running", passing the live counters
                        // so the ride continues there.
                        TrainingBarPage tbp = new TrainingBarPage(_MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint, _TrainingPointShowingIndex, _Distance, true, _VocalHelpKmCounter, _VocalHelpMinutesCounter, true, _CurrentTotalSecondsA, _DistanceFreezed, 0, "Running", SavedPoints);
                        NavigationPage.SetHasNavigationBar(tbp, false);
                        // This path pushes the bars page without removing this page or calling
                        // handleDisappearing.
                        Navigation.PushAsync(tbp);

                        break;
                    case "iconMusic.png":
                        // Opens an external app by package name through the IDeviceInfo service.
                        DependencyService.Get<IDeviceInfo>().LaunchExternalApp("com.google.android.music");
                        break;
                    case "iconMute.png":
                        // The mute icon's file name doubles as the current toggle state; both
                        // footers are updated together.
                        _VocalHelpOn = !_VocalHelpOn;
                        _MuteIcon.Source = ImageSource.FromFile("iconMuteOff.png");
                        _MuteIcon2.Source = ImageSource.FromFile("iconMuteOff.png");
                        break;
                    case "iconMuteOff.png":
                        _VocalHelpOn = !_VocalHelpOn;
                        _MuteIcon.Source = ImageSource.FromFile("iconMute.png");
                        _MuteIcon2.Source = ImageSource.FromFile("iconMute.png");
                        break;
                    case "iconLockUnlock.png":
                    case "iconLock.png":
                        // The lock toggles orientation locking, and the icon shows the new state.
                        SettingsHelper.OrientationIsLocked = !SettingsHelper.OrientationIsLocked;
                        if (SettingsHelper.OrientationIsLocked)
                        {
                            _LockIcon.Source = ImageSource.FromFile("iconLockUnlock.png");
                            _LockIcon2.Source = ImageSource.FromFile("iconLockUnlock.png");
                        }
                        else
                        {
                            _LockIcon.Source = ImageSource.FromFile("iconLock.png");
                            _LockIcon2.Source = ImageSource.FromFile("iconLock.png");
                        }                            
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'IconTapGesture_Tapped()':{0}", ex.Message));
            }
        }

        //Idle detection
        private bool refreshTimer()
        {
            // Ends when recording stops or the page is left; each startRec starts a new one.
            if (!_TrainingIsStarted || IamOUT)
            {
                return false;
            }

            // Each tick below 1 km/h (or mph) counts as idle, and any faster tick resets the
            // counter.
            if (_CurrentSpeedA < 1)
            {
                _IdlePosition++;
            }
            else
            {
                _IdlePosition = 0;
            }
            return true;
        }

        private bool manageIdlePosition()
        {
            if (IamOUT)
            {
                return false;
            }

            // Auto-pause only applies after the ride is longer than _AutoMapPauseStart seconds and
            // the setting is on. It fires once refreshTimer has counted _AutoMapPause ticks below
            // 1 km/h, which is 5 ticks by default.
            if (_TrainingIsStarted && _CurrentTotalSecondsA > _AutoMapPauseStart && _AutoMapPauseStartBike)
            {
                if (_IdlePosition >= _AutoMapPause)
                {
                    _IdlePosition = 0;
                    // stopRec(true) is an auto-stop: the handler stays subscribed, and the pause
                    // is still announced.
                    stopRec(true);
                    return false;
                }
            }
            else if (!_TrainingIsStarted)
            {
                // When not recording, the idle count is cleared and this timer ends. startRec
                // starts a new one.
                _IdlePosition = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Pauses silently, then hands every live value to TrainingPage with resume false, so that
        /// page carries on with this training. The weather values are passed as 0.
        /// </summary>
        private void goToMap(bool forceSwitch)
        {
            if (_TrainingIsStarted)
            {
                stopRec(false, true);
            }

            TrainingPage tp = new TrainingPage(0, 0, 0, _Distance.ToString(), _MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint, _TrainingPointShowingIndex, _TrainingType, _RunAlone, _VocalHelpKmCounter, _VocalHelpMinutesCounter, forceSwitch, _CurrentTotalSecondsA, _DistanceFreezed, _CurrentDistanceB, false, SavedPoints, _SnapshotTaken, _BLEDevice, _workOffline);
            NavigationPage.SetHasNavigationBar(tp, false);
            Navigation.PushAsync(tp);

            handleDisappearing();
            Navigation.RemovePage(this);
        }

        private void goToBars(bool forceSwitch)
        {
            try
            {
                // Nothing happens on a solo ride or without a positive target distance.
                if (!_RunAlone && _Distance > 0)
                {
                    if (_TrainingIsStarted)
                    {
                        stopRec(false, true);
                    }

                    TrainingBarPage tbp = new TrainingBarPage(_MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint, _TrainingPointShowingIndex, _Distance, false, _VocalHelpKmCounter, _VocalHelpMinutesCounter, forceSwitch, _CurrentTotalSecondsA, _DistanceFreezed, _CurrentDistanceB, _TrainingType, SavedPoints, _SnapshotTaken, _workOffline);
                    NavigationPage.SetHasNavigationBar(tbp, false);
                    Navigation.PushAsync(tbp);

                    handleDisappearing();
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'goToBars()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// async void, so callers go on before the pause announcement finishes. While
        /// SettingsHelper.IsMinimized is set, the footers and button texts are left as they are.
        /// </summary>
        private async void stopRec(bool autoStopped = false, bool mute = false)
        {
            try
            {
                _TrainingAutoStopped = autoStopped;
                if (!SettingsHelper.IsMinimized)
                {
                    // The last two children of _SL are the start footer and then the paused
                    // footer, in the order drawUI adds them. Pausing swaps which one is visible.
                    _SL.Children[_SL.Children.Count - 2].IsVisible = false;
                    _SL.Children[_SL.Children.Count - 1].IsVisible = true;
                    
                    _StopButton.Text = AppResources.StopButtonTextShort;
                    _StopButton2.Text = AppResources.StopButtonTextShort;
                }
                _TrainingIsStarted = false;

                if (!autoStopped)
                {
                    // Only a manual stop detaches the position handler. An auto-stop keeps it
                    // attached so movement can trigger the automatic resume above.
                    _Locator.PositionChanged -= Locator_PositionChanged;
                }
                //Updating training
                DatabaseHelper.StopTraining(_MyTrainingId, _CurrentTotalSecondsA);
                DatabaseHelper.SaveLastTrainingPointShowingIndex(_MyTrainingId, _TrainingPointShowingIndex);

                if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && _CurrentTotalSecondsA > 0 && !mute && !_LastSpeek.Equals(AppResources.VocaleHelpPause))
                {
                    _LastSpeek = AppResources.VocaleHelpPause;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.VocaleHelpPause);
                    DependencyService.Get<IAudio>().DeActivateSession();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'stopRec()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Turns recording on. It backdates the start, stores the start time, swaps the footers and
        /// restarts GPS listening if it had stopped. It then subscribes the handler, starts three
        /// timers tagged with the session number and announces start or resume.
        /// </summary>
        private async void startRec(bool mute = false)
        {
            try
            {
                // The start time is set back by the seconds already ridden, so updateDuration's
                // "now minus start" continues from the previous total after a pause or resume.
                _StartNOW = DateTime.Now.ToLocalTime().AddSeconds(-_CurrentTotalSecondsA);

                DatabaseHelper.SetTrainingStartOn(_MyTrainingId);
                if (!SettingsHelper.IsMinimized)
                {
                    // This is the reverse of stopRec: the single-button footer is shown and the
                    // stop/resume footer is hidden.
                    _SL.Children[_SL.Children.Count - 2].IsVisible = true;
                    _SL.Children[_SL.Children.Count - 1].IsVisible = false;

                    _StopButton.Text = AppResources.PauseActivityLabel;
                    _StopButton2.Text = AppResources.PauseActivityLabel;
                }
                 
                _TrainingIsStarted = true;
                _isAfterStartOrResumeTrainingPoint = true;
                if (_Locator != null && !_Locator.IsListening)
                {
                    // Listening uses LocationHelper's timeout and minimum distance, allows
                    // background updates and never defers or pauses them.
                    await _Locator.StartListeningAsync(TimeSpan.FromMilliseconds(myLoc.Timeout), myLoc.MinDistance, false, new ListenerSettings
                    {
                        ActivityType = ActivityType.Other,
                        AllowBackgroundUpdates = true,
                        DeferLocationUpdates = false,
                        DeferralDistanceMeters = 0,
                        DeferralTime = TimeSpan.FromMilliseconds(1),
                        ListenForSignificantChanges = false,
                        PauseLocationUpdatesAutomatically = false
                    });
                }
                // The handler is re-attached only when the previous stop was manual. After an
                // auto-stop it is still attached, and adding it again would make every fix run
                // twice.
                if (!_TrainingAutoStopped)
                {
                    _Locator.PositionChanged += Locator_PositionChanged;
                }
                _TrainingAutoStopped = false;

                // A new set of timers starts on every start or resume. Each one returns false once
                // recording stops, a later start replaced it or the page is left.
                int recStart = ++_RecStarts;
                Device.StartTimer
                (
                    TimeSpan.FromSeconds(1), () => recStart == _RecStarts && refreshTimer()
                );

                // refreshPoint runs every SettingsHelper.RefreshPointInterval seconds and drives
                // the display, the replay and the announcements.
                Device.StartTimer
                (
                    TimeSpan.FromSeconds(SettingsHelper.RefreshPointInterval), () => recStart == _RecStarts && refreshPoint()
                );

                Device.StartTimer
                (
                    TimeSpan.FromSeconds(1), () => recStart == _RecStarts && manageIdlePosition()
                );

                bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                // A ride with seconds already counted is a resume, and zero seconds means a first
                // start; each has its own phrase.
                if (!otherAudioPlaying && _VocalHelpOn && _CurrentTotalSecondsA > 0 && !mute && !_LastSpeek.Equals(AppResources.VocaleHelpResume))
                {
                    _LastSpeek = AppResources.VocaleHelpResume;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.VocaleHelpResume);
                    DependencyService.Get<IAudio>().DeActivateSession();
                }
                else if (!otherAudioPlaying && _VocalHelpOn && _CurrentTotalSecondsA == 0 && !mute && !_LastSpeek.Equals(AppResources.ActivityStarted))
                {
                    _LastSpeek = AppResources.ActivityStarted;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.ActivityStarted);
                    DependencyService.Get<IAudio>().DeActivateSession();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'startRec()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Creates the locator, starts listening if it is not already, and waits for one fix to set
        /// the GPS indicator. An authorization failure shows an alert; other errors are only
        /// logged.
        /// </summary>
        private async void doLocation(long trainingId, bool resume)
        {            
            try
            {
                myLoc = new LocationHelper();
                _Locator = myLoc.GetLocator();
                if (!_Locator.IsListening)
                {
                    await _Locator.StartListeningAsync(TimeSpan.FromMilliseconds(myLoc.Timeout), myLoc.MinDistance, false, new ListenerSettings
                    {
                        ActivityType = ActivityType.Other,
                        AllowBackgroundUpdates = true,
                        DeferLocationUpdates = false,
                        DeferralDistanceMeters = 0,
                        DeferralTime = TimeSpan.FromMilliseconds(1),
                        ListenForSignificantChanges = false,
                        PauseLocationUpdatesAutomatically = false
                    });
                }
                // If this throws, or yields no position, the rest of the method is skipped through
                // the catches, including the silent start below.
                var position = await _Locator.GetPositionAsync(TimeSpan.FromMilliseconds(myLoc.Timeout));

                // GPS status is taken from the fix accuracy, and _GPSON remembers it for later
                // layout rebuilds.
                refreshGPSImage(LocationHelper.ShowGPSOnOff(position.Accuracy, _Locator));

                //CircleA
                Xamarin.Forms.GoogleMaps.Position cncenter = new Xamarin.Forms.GoogleMaps.Position(position.Latitude, position.Longitude);
                // The first fix is saved only if recording is already under way.
                if (_TrainingIsStarted)
                {
                    DatabaseHelper.SavePoint(position, _MyTrainingId, _CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, DateTime.Now.ToLocalTime(), ref SavedPoints, realCadence, _BPMRate, _workOffline);
                }
                _LastCircleBPosition = cncenter;

                // An existing training opened without resume starts recording silently as soon as
                // the first fix arrives.
                if (trainingId > 0 && !_TrainingIsStarted && !resume)
                {
                    startRec(true);
                }
            }
            catch (GeolocationException gex)
            {
                if (gex.Message.Contains("Unauthorized"))
                {
                    await DisplayAlert("Error", AppResources.GPSNotAllowed, "OK");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'doLocation()':{0}", ex.Message));
            }
        }

        private void refreshGPSImage(string state)
        {
            if (state == "on")
            {
                _GPSON = true;
                _ImgGPS.Source = ImageSource.FromFile("PallinoGrigio6.png");
                _ImgGPSLabel.Source = ImageSource.FromFile("GPSON.png");
            }
            else
            {
                _GPSON = false;
                _ImgGPS.Source = ImageSource.FromFile("PallinoGrigio2.png");
                _ImgGPSLabel.Source = ImageSource.FromFile("GPSOFF.png");
            }
        }

        /// <summary>
        /// Called by the exits before the page is removed. Recording is forced off afterwards
        /// either way, so any timer that is still running sees that on its next tick.
        /// </summary>
        private void handleDisappearing()
        {
            // Leaving the page stops recording unless _DontStop is set. IamOUT then ends the
            // running timers on their next tick.
            if (_TrainingIsStarted && !_DontStop)
            {
                stopRec();
            }
            else if (_TrainingAutoStopped)
            {
                // An auto-stop left the position handler attached; the page is left, so it goes.
                _Locator.PositionChanged -= Locator_PositionChanged;
            }
            IamOUT = true;
            _TrainingIsStarted = false;
            ((IDisposable)CrossTextToSpeech.Current).Dispose();
            CrossTextToSpeech.Dispose();
            GC.Collect();
        }

        private void handleAppearing()
        {
            _DontStop = false;
            IamOUT = false;
        }

        /// <summary>
        /// Handles each GPS fix. While auto-paused it only watches for movement. While recording it
        /// decides whether the fix counts, updates the distance and saves a point. In every case
        /// that reaches the end it refreshes the GPS indicator, average speed and current speed.
        /// </summary>
        private void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                // While auto-paused the handler stays subscribed. Any fix that does not show
                // movement is ignored, and the first one that does restarts recording.
                if (!_TrainingIsStarted && _TrainingAutoStopped && _AutoMapPauseStartBike)
                {
                    if (LocationHelper.DistanceIsChanged(e.Position, _CheckDistanceCurrent))
                    {
                        // _TrainingAutoStopped is still true here, so startRec does not subscribe
                        // a second time; it clears the flag itself.
                        _TrainingIsStarted = true;
                        startRec();
                    }
                    else
                    {
                        return;
                    }
                }

                Xamarin.Forms.GoogleMaps.Position cncenter = new Xamarin.Forms.GoogleMaps.Position(e.Position.Latitude, e.Position.Longitude);
                _LastCircleAPosition = cncenter;

                refreshGPSImage(LocationHelper.ShowGPSOnOff(e.Position.Accuracy, _Locator));

                if (_TrainingIsStarted)
                {
                    // Both timestamps are truncated to whole seconds so the gap between fixes is
                    // counted in full seconds.
                    DateTime dnow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    DateTime dlast = DateTime.MinValue;
                    if (SavedPoints != null && SavedPoints.Count > 0)
                    {
                        dlast = new DateTime(SavedPoints[SavedPoints.Count - 1].SavedOn.Year, SavedPoints[SavedPoints.Count - 1].SavedOn.Month, SavedPoints[SavedPoints.Count - 1].SavedOn.Day, SavedPoints[SavedPoints.Count - 1].SavedOn.Hour, SavedPoints[SavedPoints.Count - 1].SavedOn.Minute, SavedPoints[SavedPoints.Count - 1].SavedOn.Second);
                    }

                    TimeSpan ts = dnow - dlast;
                    // With no saved points the gap stays at the default of 1.
                    int seconds = 1;
                    if (SavedPoints != null && SavedPoints.Count > 0)
                    {
                        seconds = Convert.ToInt32(ts.TotalSeconds);
                    }
                    // Right after a start or resume with saved points present, the gap is forced
                    // to 5. This makes the first fix pass the "more than 4 seconds" gate and
                    // continue from the last saved distance, even if the pause was short.
                    if (_isAfterStartOrResumeTrainingPoint && SavedPoints != null && SavedPoints.Count > 0) //Riparta dallultimo percorso salvato se presente
                    {
                        seconds = 5;
                    }
                    updateCheckDistance(e.Position);
                    // A fix is only counted and saved when there are no points yet or more than 4
                    // seconds have passed since the last saved point. This throttles storage to
                    // about one point per 5 seconds.
                    if (SavedPoints == null || SavedPoints.Count == 0 || seconds > 4)
                    {
                        // The gap goes to updateDistanceLabel, so a 6-second gap adds 6 seconds of
                        // travel at the fix's speed.
                        updateDistanceLabel(e.Position, seconds);
                        // On a fresh start with no saved points, the first fix updates the
                        // distance but is not saved. Every later qualifying fix is saved.
                        if (!_isAfterStartOrResumeTrainingPoint || SavedPoints == null || SavedPoints.Count != 0)
                        {
                            DatabaseHelper.SavePoint(e.Position, _MyTrainingId, _CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, dnow, ref SavedPoints, realCadence, _BPMRate, _workOffline);
                        }
                    }
                    // The start/resume flag only affects the first fix after startRec and is
                    // cleared even if that fix was not counted.
                    _isAfterStartOrResumeTrainingPoint = false;
                }

                // Empty text from GetAvgSpeed leaves the average at 0.
                string avgSpeed = TrainingHelper.GetAvgSpeed(SavedPoints);
                _CurrentAvgSpeedA = 0;
                if (!string.IsNullOrEmpty(avgSpeed))
                {
                    _CurrentAvgSpeedA = Double.Parse(avgSpeed);
                }

                // The fix's speed goes through LocationHelper.ConvertSpeedToKmh, passing through
                // text to become a float.
                double currentSpeed = LocationHelper.ConvertSpeedToKmh(float.Parse(e.Position.Speed.ToString()));

                if (_UM == "Mi")
                {
                    // Kilometres per hour are converted to miles per hour; all speed values stored
                    // on the page use the chosen unit.
                    currentSpeed = currentSpeed * 0.621371;
                }

                _CurrentSpeedA = currentSpeed;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'Locator_PositionChanged()':{0}", ex.Message));
            }
        }

        private async void getAddr(Plugin.Geolocator.Abstractions.Position position)
        {
            try
            {
                await _Locator.GetAddressesForPositionAsync(position);
            }
            catch (Exception)
            {

            }
        }

        private void updateCheckDistance(Plugin.Geolocator.Abstractions.Position position)
        {
            try
            {
                _CheckDistancePrev = _CheckDistanceCurrent;
                // The check distance adds one second of travel at the current speed on every fix,
                // regardless of the real interval. It is used only to decide when an auto-paused
                // ride has moved again.
                _CheckDistanceCurrent = _CheckDistancePrev + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), 1);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'updateCheckDistance()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// With no saved point to build on, the base distance is 0, so only this fix's speed times
        /// its seconds counts.
        /// </summary>
        private void updateDistanceLabel(Plugin.Geolocator.Abstractions.Position position, int seconds)
        {
            try
            {
                TrainingPoint tp = TrainingHelper.GetLastSavedDistance(SavedPoints);
                double tpDistance = 0;
                if (tp != null)
                {
                    tpDistance = tp.ProgressiveDistance;
                }
                // Distance is the last saved progressive distance plus speed times the elapsed
                // seconds, not the sum of coordinate gaps. For example, 2.0 km saved plus 27 km/h
                // over 5 s gives about 2.0375 km, assuming GetDistance returns km.
                _CurrentDistanceA = tpDistance + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), seconds);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'updateDistanceLabel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// One display tick. It steps the opponent replay, freezes both distances when the replay
        /// ends, redraws, runs due announcements and updates the duration. It ends once recording
        /// stops or the page is left.
        /// </summary>
        private bool refreshPoint()
        {
            try
            {
                _PrevDistance = _CurrentDistanceA;
                // The previous distance is captured before the early exit so the value stays
                // consistent even on the final tick.
                if (!_TrainingIsStarted || IamOUT)
                {
                    // On stop, speed is zeroed and the UI is drawn one last time before the timer
                    // ends.
                    _CurrentSpeedA = 0;
                    refreshUI();

                    return false;
                }

                if (_IdleSeconds > 0)
                {
                    _IdleSeconds = 0;
                }

                _TrainingPointShowingIndex++;
                // The opponent's replay advances one recorded point per refresh. Their distance is
                // read from that point, and their average speed is the mean of points 0 through
                // the current index.
                if (_TrainingPoint != null && _TrainingPointCount > _TrainingPointShowingIndex)
                {
                    // For example, at index 3 the speeds of points 0 to 3 are summed and divided
                    // by 4. At index 1 the block is skipped, so the opponent's values change only
                    // from index 2.
                    double totSpeed = _TrainingPoint[0].Speed;
                    if (_TrainingPointShowingIndex > 1)
                    {
                        for (int i = 1; i <= _TrainingPointShowingIndex; i++)
                        {
                            totSpeed = totSpeed + _TrainingPoint[i].Speed;//Gives some kind of avg speed                    
                        }
                        _CurrentAvgSpeedB = totSpeed / (_TrainingPointShowingIndex + 1);
                        _CurrentDistanceB = _TrainingPoint[_TrainingPointShowingIndex].ProgressiveDistance;
                    }
                }
                else //Opponent finished, save my distance
                {
                    // Once the opponent's points run out, both distances are stored a single time.
                    // _DistanceFreezed prevents a later overwrite, including the one in
                    // ActivityCompleted.
                    if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount && !_DistanceFreezed && _CurrentAvgSpeedB > 0)
                    {
                        DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                        _DistanceFreezed = true;
                    }
                }

                refreshUI();
                
                if (_VocalHelpKm > 0)
                {
                    // speech and speechMin are async void and run alongside this tick. Each one
                    // updates its counter before speaking.
                    speech();
                }

                if (_VocalHelpMinutes > 0)
                {
                    speechMin();
                }

                // Duration and calories are updated after the readouts and announcements.
                updateDuration();

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'refreshPoint()':{0}", ex.Message));
                // The timer keeps running after an error so one bad tick does not freeze the
                // display.
                return true;
            }
        }

        /// <summary>
        /// Redraws the gauge, cadence, distance and speed. Altitude, slope and power come from the
        /// last saved point, so they keep their initial digits until a point has been saved.
        /// </summary>
        private void refreshUI()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the screen is kept on at every refresh.
                DeviceDisplay.KeepScreenOn = true;
            }

            refreshBPMImage();
            refreshCadence();

            double dm = _CurrentDistanceA;
            if (_UM == "Mi")
            {
                // Distance is kept internally in km and converted only for display and
                // announcements.
                dm = _CurrentDistanceA * 0.621371;
            }

            LayoutHelper.UpdateNumberImageForBikePage(LayoutHelper.GetFormattedKmTeltalioManner(dm.ToString(), true), 2, ref lblDistanceA);
            // Speed is shown as a whole number with format "F0".
            LayoutHelper.UpdateNumberImageForBikePage(LayoutHelper.GetFormattedKm(_CurrentSpeedA.ToString(), "F0", true), 2, ref lblSpeedA);            

            if (SavedPoints.Count > 0)
            {
                double altt = SavedPoints[SavedPoints.Count - 1].Altitude;
                if (_UM == "Mi")
                {
                    // In miles mode altitude is converted from metres to feet.
                    altt = altt * 3.28084;
                }
                // Altitude is rounded and left-padded to four characters; for example, 325.6
                // becomes " 326".
                LayoutHelper.UpdateNumberImageForBikePage(Convert.ToInt32(altt).ToString().PadLeft(4, ' '), 4, ref lblAlt);

                int s = Convert.ToInt32(SavedPoints[SavedPoints.Count - 1].Slope);
                // Slope is shown as 0 when nearly stationary, and that zero also feeds the power
                // estimate.
                if (_CurrentSpeedA < 1)
                {
                    s = 0;
                }
                LayoutHelper.UpdateNumberImageForBikePage(s.ToString(), 2, ref lblSlope);

                if (_CUser != null)
                {
                    // Total weight for the power estimate is read from the database on each
                    // refresh.
                    double peso = DatabaseHelper.GetTotalWeight();

                    // Dividing by 3.6 turns km/h into m/s; for example, 36 becomes 10.
                    double curspee = _CurrentSpeedA / 3.6;
                    double curst = SavedPoints[SavedPoints.Count - 1].Power;
                    // The power estimate uses weight, speed, the slope as shown (0 when nearly
                    // stationary) and the saved points.
                    double curwatt = TrainingHelper.CalculateStabilizedPower(peso, curspee, s, SavedPoints);

                    // Negative estimated power, such as on a descent, is shown as 0.
                    if (curwatt < 0)
                    {
                        curwatt = 0;
                    }

                    LayoutHelper.UpdateNumberImageForBikePage(Convert.ToInt32(curwatt).ToString(), 3, ref lblWatt);
                }
            }

            LayoutHelper.GetAvgPaceA(_MyTrainingId, dm, _CurrentTotalSecondsA, ref _CurrentAvgPaceA);
        }

        /// <summary>
        /// Resets all six dots to off, picks the RPM, then lights one dot for each threshold
        /// passed. Only five thresholds exist, so the sixth dot stays off here.
        /// </summary>
        private void refreshCadence()
        {
            turnOffCadence();
            if (SavedPoints != null && SavedPoints.Count > 0)
            {
                // Cadence is the one SavePoint stored with the last saved point: the rotation delta
                // from the point before, over 5 seconds, scaled to a minute. This matches the rule
                // that points are saved only after more than 4 seconds. For example, 510 at the
                // last point and 500 at the one before gives 10 / 5 * 60 = 120 RPM.
                currentRPM = SavedPoints[SavedPoints.Count - 1].Cadence;
            }
            else
            {
                currentRPM = realCadence;
            }
            
            // Without a live cadence sensor the dots stay off and the readout is greyed.
            if (_BLEDevice == null || _BLEDevice.Cadence == null || _BLEDevice.LastCadRate == null)
            {
                setZeroOFF(ref lblCad);
                return;
            }

            // Dots light up cumulatively, one for each configured RPM threshold passed. The
            // thresholds come from the Pallino settings and default to 0 if missing.
            if (currentRPM > _P2) _ImgPallino1.Source = ImageSource.FromFile("PallinoGrigio6.png");
            if (currentRPM > _P3) _ImgPallino2.Source = ImageSource.FromFile("PallinoGrigio5.png");
            if (currentRPM > _P4) _ImgPallino3.Source = ImageSource.FromFile("PallinoGrigio4.png");
            if (currentRPM > _P5) _ImgPallino4.Source = ImageSource.FromFile("PallinoGrigio3.png");
            if (currentRPM > _P6) _ImgPallino5.Source = ImageSource.FromFile("PallinoGrigio2.png");
            // The shown RPM is rounded to a whole number in a two-digit grid.
            LayoutHelper.UpdateNumberImageForBikePage(Convert.ToInt32(currentRPM).ToString(), 2, ref lblCad);
        }

        /// <summary>
        /// Only the last digit cell changes; the other cells keep what UpdateNumberImageForBikePage
        /// set.
        /// </summary>
        private void setZeroOFF(ref Grid grid)
        {
            if (grid.Children.Count > 0)
            {
                // The greyed zero image replaces the last digit cell of the number grid.
                CachedImage cImg = grid.Children[grid.Children.Count - 1] as CachedImage;
                if (cImg != null)
                {
                    cImg.Source = ImageSource.FromFile("ZeroGrigio.png");
                }
            }
        }

        /// <summary>
        /// Reads the device's rotation counter once a second. Without a device or a cadence rate it
        /// changes nothing.
        /// </summary>
        private bool cadenceTimer()
        {
            if (_BLEDevice != null && _BLEDevice.LastCadRate != null)
            {
                // realCadence holds the raw cumulative rotation count, not a rate. It is stored
                // with each saved point so SavePoint can take differences.
                realCadence = _BLEDevice.TotalRotationCounter;

                int currentTotalRotations = _BLEDevice.TotalRotationCounter;
                // cadenceSeconds only advances on ticks where the rotation counter grew, so idle
                // seconds do not dilute the average. A tick with no new rotations shows 0 RPM.
                if (currentTotalRotations > lastTotalRotations)
                {
                    cadenceSeconds++;
                    lastTotalRotations = _BLEDevice.TotalRotationCounter;

                    // Average cadence since counting began: total rotations times 60, divided by
                    // the seconds in which the counter grew. For example, 300 rotations over 150
                    // such seconds gives 120 RPM. Results of 200 or more are dropped and the
                    // previous value is kept.
                    double cRPM = (currentTotalRotations * 60d) / cadenceSeconds;
                    if (cRPM < 200)
                    {
                        currentRPM = cRPM;
                        if (currentRPM < 0)
                        {
                            currentRPM = 0;
                        }
                    }
                }
                else
                {
                    currentRPM = 0;
                }
            }
            return true;
        }

        private void turnOffCadence()
        {
            _ImgPallino1.Source = ImageSource.FromFile("PallinoGrigio1.png");
            _ImgPallino2.Source = ImageSource.FromFile("PallinoGrigio1.png");
            _ImgPallino3.Source = ImageSource.FromFile("PallinoGrigio1.png");
            _ImgPallino4.Source = ImageSource.FromFile("PallinoGrigio1.png");
            _ImgPallino5.Source = ImageSource.FromFile("PallinoGrigio1.png");
            _ImgPallino6.Source = ImageSource.FromFile("PallinoGrigio1.png");            
        }

        /// <summary>
        /// Chooses the gauge image. A heart-rate image is used when data is present, otherwise a
        /// speed image. Portrait names carry a "V" after the prefix.
        /// </summary>
        private void refreshBPMImage()
        {
            string addV = "";
            if (_vOrientation)
            {
                addV = "V";
            }

            int heartRateInt = 0;
            if (_BLEDevice != null && _BLEDevice.LastHeartRate != null && _BLEDevice.LastHeartRate.Length > 1)
            {
                _ShowKM = false;

                // Byte 1 of the heart-rate payload is used as the BPM value, so a payload must
                // have at least two bytes to be read.
                heartRateInt = Convert.ToInt32(_BLEDevice.LastHeartRate[1]);

                // Maximum heart rate is the coefficient minus the user's age, for example 220 - 40
                // = 180. A reading of 135 is then 75%, which selects bpmV075.png in portrait or
                // bpm075.png in landscape.
                int hrMax = _BpmCoeff - _UserEta;
                heartRateInt = Convert.ToInt32((Convert.ToDouble(heartRateInt) / hrMax) * 100);
                // Percentages under 31 show the 000 image and anything over 110 is capped. Image
                // files therefore only need to exist for 0 and for 31 to 110.
                if (heartRateInt < 31)
                {
                    heartRateInt = 0;
                }
                else if (heartRateInt > 110)
                {
                    heartRateInt = 110;
                }

                _CurrentBPMImage.Source = ImageSource.FromFile(String.Format("bpm{0}{1}.png", addV, heartRateInt.ToString().PadLeft(3, '0')));                
            }
            else
            {
                _ShowKM = true;
            }

            // Without heart-rate data the gauge shows speed instead, clamped to 0..80. For
            // example, 25.4 km/h selects kmhV025.png, or mhV025.png in miles.
            if (_ShowKM)
            {
                int speedInt = Convert.ToInt32(_CurrentSpeedA);
                if (speedInt < 0)
                {
                    speedInt = 0;
                }
                else if (speedInt > 80)
                {
                    speedInt = 80;
                }

                string imgKm = "kmh";
                if (_UM == "Mi")
                {
                    imgKm = "mh";
                }

                // For example, 0 km/h in landscape gives kmh000.png, and 95 km/h in portrait is
                // clamped to kmhV080.png.
                _CurrentBPMImage.Source = ImageSource.FromFile(String.Format("{0}{1}{2}.png", imgKm, addV, speedInt.ToString().PadLeft(3, '0')));
            }

            // _BPMRate stores the percentage of maximum, not raw BPM, and it is 0 when no
            // heart-rate data is present. This value is what SavePoint records.
            _BPMRate = heartRateInt;
        }

        /// <summary>
        /// Recomputes the seconds from _StartNOW. For example, a start backdated by 600 s and 65 s
        /// of riding since give 665. Calories come from duration and activity type alone.
        /// </summary>
        private void updateDuration()
        {
            try
            {
                _CurrentTotalSecondsA = Convert.ToInt32((DateTime.Now.ToLocalTime() - _StartNOW).TotalSeconds);
                LayoutHelper.UpdateNumberImageForBikePage(LayoutHelper.GetFormattedHourForBikePage(_CurrentTotalSecondsA), 3, ref lblDurationA);

                LayoutHelper.UpdateNumberImageForBikePage(LayoutHelper.GetFormattedKcal(LayoutHelper.GetKcalFromDuration(_CurrentTotalSecondsA, _TrainingType)).PadLeft(2, ' '), 4, ref lblKcalA);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'updateDuration()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Distance announcement. It fires once the distance has grown by at least one interval
        /// past the counter, builds a gap-to-opponent or solo summary, advances the counter, and
        /// speaks only when the chosen type is "Km".
        /// </summary>
        private async void speech()
        {
            try
            {
                double cDistance = _CurrentDistanceA;
                // For example, with an interval of 1, a counter of 2 and a distance of 3.05, the
                // difference 1.05 is at least 1, so it announces and the counter becomes 3.
                if ((cDistance - _VocalHelpKmCounter) >= _VocalHelpKm)
                {
                    int mtr = 1000;
                    if (_UM == "Mi") //Miglia
                    {
                        mtr = 5280;
                    }

                    bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();    
                    string s = string.Empty;
                    if (!_RunAlone)
                    {
                        double dtg = 0;
                        // When ahead, the message uses VocalHelpText1b and 2b; when behind or
                        // level, VocalHelpText1 and 2. Each carries the gap in the chosen unit.
                        if (cDistance > _CurrentDistanceB)
                        {
                            s = AppResources.VocalHelpText1b; //Hai percorso    
                            string km = AppResources.Km;
                            dtg = cDistance - _CurrentDistanceB;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Miles;
                                dtg = dtg * 0.621371;
                            }
                            // A gap under one unit is spoken in metres or feet instead. For
                            // example, 0.35 km becomes 350, and 0.2 mi becomes 1056.
                            if (dtg < 1)
                            {
                                dtg = Convert.ToInt32(dtg * mtr);
                                km = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    km = AppResources.Foot;
                                }
                            }
                            // Math.Round to one decimal is followed by Convert.ToInt32, which
                            // rounds halves to even; a 2.46 gap becomes 2.5 and is then spoken as
                            // 2.
                            dtg = Math.Round(dtg, 1);
                            s = string.Format("{0} {1} {2} {3}", s, Convert.ToInt32(dtg), km, AppResources.VocalHelpText2b);
                        }
                        else
                        {
                            s = AppResources.VocalHelpText1; //percorso
                            string km = AppResources.Km;
                            dtg = _CurrentDistanceB - cDistance;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Miles;
                                dtg = dtg * 0.621371;
                            }
                            if (dtg < 1)
                            {
                                dtg = Convert.ToInt32(dtg * mtr);
                                km = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    km = AppResources.Foot;
                                }
                            }
                            dtg = Math.Round(dtg, 1);
                            s = string.Format("{0} {1} {2} {3}", s, Convert.ToInt32(dtg), km, AppResources.VocalHelpText2);
                        }
                    }
                    else
                    {
                        // The solo message gives the total distance and the average speed, both
                        // converted in miles mode.
                        double avsp = Math.Round(_CurrentAvgSpeedA, 1);

                        string km = AppResources.Km;
                        string vhm3 = AppResources.VocaleHelpMessageAlone3;
                        double umDistance = cDistance;
                        if (_UM == "Mi")
                        {
                            km = AppResources.Miles;
                            vhm3 = AppResources.VocaleHelpMessageAlone3MI;
                            avsp = Math.Round(_CurrentAvgSpeedA * 0.621371, 1);
                            umDistance = cDistance * 0.621371;
                        }
                        // Rounding happens before the under-1 check, so 0.96 becomes 1.0 and is
                        // spoken as 1 unit rather than in metres or feet.
                        double dtg = Math.Round(umDistance, 1);
                        if (dtg < 1)
                        {
                            dtg = Convert.ToInt32(dtg * mtr);
                            km = AppResources.VocaleHelpMessage4;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Foot;
                            }
                        }
                        s = AppResources.VocaleHelpMessageAlone1; //Hai percorso
                        s = string.Format("{0} {1} {2}.", s, Convert.ToInt32(dtg), km);
                        s = string.Format("\n{0} {1} {2} {3}.", s, AppResources.VocaleHelpMessageAlone2, avsp, vhm3);
                    }
                    // The distance counter snaps to the interval grid (Convert rounds to nearest).
                    // For example, 2.3 km with a 1 km interval sets the counter to 2, so the next
                    // announcement comes at 3 km.
                    int coeff = Convert.ToInt32((float)cDistance / _VocalHelpKm);
                    _VocalHelpKmCounter = _VocalHelpKm * coeff;

                    // Messages are spoken only when the chosen announcement type is "Km";
                    // otherwise the counter advances silently.
                    if (!otherAudioPlaying && _VocalHelpOn && _VocalType == "Km" && !_IsTrialExpired && !_RunAlone)
                    {
                        _LastSpeek = s;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(s);
                        DependencyService.Get<IAudio>().DeActivateSession();
                    }
                    else if (!otherAudioPlaying && _VocalHelpOn && _VocalType == "Km" && !_IsTrialExpired && _RunAlone)
                    {
                        // The solo message is built with a leading newline so it splits into
                        // separate utterances, one for distance and one for average speed.
                        string[] els = s.Split('\n');
                        for (int i = 0; i < els.Length; i++)
                        {
                            _LastSpeek = els[i];
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(els[i]);
                            DependencyService.Get<IAudio>().DeActivateSession();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'speech()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Minute announcement with the same messages as speech. It reads the training record on
        /// every tick and returns quietly when that record is missing.
        /// </summary>
        private async void speechMin()
        {
            try
            {
                Training myRun = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                if (myRun == null)
                {
                    return;
                }
                double cDistance = _CurrentDistanceA;
                // Minutes are measured from the stored StartOn of this training, not from
                // _StartNOW.
                double cMin = (DateTime.Now - myRun.StartOn).TotalMinutes;
                // For example, with an interval of 5, a counter of 10 and 15.2 minutes since
                // StartOn, the difference 5.2 is at least 5, so it announces and the counter
                // becomes 15.
                if ((cMin - _VocalHelpMinutesCounter) >= _VocalHelpMinutes)
                {

                    int mtr = 1000;
                    if (_UM == "Mi") //Miglia
                    {
                        mtr = 5280;
                    }

                    bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                    string s = string.Empty;
                    // The message is built exactly as in speech: the gap to the opponent when
                    // racing, or the distance and average speed when alone.
                    if (!_RunAlone)
                    {
                        double dtg = 0;
                        if (cDistance > _CurrentDistanceB)
                        {
                            s = AppResources.VocalHelpText1b; //Hai percorso    
                            string km = AppResources.Km;
                            dtg = cDistance - _CurrentDistanceB;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Miles;
                                dtg = dtg * 0.621371;
                            }
                            if (dtg < 1)
                            {
                                dtg = Convert.ToInt32(dtg * mtr);
                                km = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    km = AppResources.Foot;
                                }
                            }
                            dtg = Math.Round(dtg, 1);
                            s = string.Format("{0} {1} {2} {3}", s, Convert.ToInt32(dtg), km, AppResources.VocalHelpText2b);
                        }
                        else
                        {
                            s = AppResources.VocalHelpText1; //percorso
                            string km = AppResources.Km;
                            dtg = _CurrentDistanceB - cDistance;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Miles;
                                dtg = dtg * 0.621371;
                            }
                            if (dtg < 1)
                            {
                                dtg = Convert.ToInt32(dtg * mtr);
                                km = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    km = AppResources.Foot;
                                }
                            }
                            dtg = Math.Round(dtg, 1);
                            s = string.Format("{0} {1} {2} {3}", s, Convert.ToInt32(dtg), km, AppResources.VocalHelpText2);
                        }
                    }
                    else
                    {
                        double avsp = Math.Round(_CurrentAvgSpeedA, 1);

                        string km = AppResources.Km;
                        string vhm3 = AppResources.VocaleHelpMessageAlone3;
                        double umDistance = cDistance;
                        if (_UM == "Mi")
                        {
                            km = AppResources.Miles;
                            vhm3 = AppResources.VocaleHelpMessageAlone3MI;
                            avsp = Math.Round(_CurrentAvgSpeedA * 0.621371, 1);
                            umDistance = cDistance * 0.621371;
                        }
                        double dtg = Math.Round(umDistance, 1);
                        if (dtg < 1)
                        {
                            dtg = Convert.ToInt32(dtg * mtr);
                            km = AppResources.VocaleHelpMessage4;
                            if (_UM == "Mi")
                            {
                                km = AppResources.Foot;
                            }
                        }
                        s = AppResources.VocaleHelpMessageAlone1; //Hai percorso
                        s = string.Format("{0} {1} {2}.", s, Convert.ToInt32(dtg), km);
                        s = string.Format("\n{0} {1} {2} {3}.", s, AppResources.VocaleHelpMessageAlone2, avsp, vhm3);
                    }

                    // The counter stores whole elapsed minutes, so the next announcement comes
                    // _VocalHelpMinutes after this one.
                    _VocalHelpMinutesCounter = (int)cMin;
                    // Minute announcements are spoken only when the stored type equals the
                    // localized "Minutes" text set in the constructor.
                    if (!otherAudioPlaying && _VocalHelpOn && _VocalType == AppResources.Minutes && !_RunAlone && !_IsTrialExpired)
                    {
                        _LastSpeek = s;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(s);
                        DependencyService.Get<IAudio>().DeActivateSession();
                    }
                    else if (!otherAudioPlaying && _VocalHelpOn && _VocalType == AppResources.Minutes && _RunAlone && !_IsTrialExpired)
                    {
                        string[] els = s.Split('\n');
                        for (int i = 0; i < els.Length; i++)
                        {
                            _LastSpeek = els[i];
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(els[i]);
                            DependencyService.Get<IAudio>().DeActivateSession();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'speechMin()':{0}", ex.Message));
            }
        }
    }
}
