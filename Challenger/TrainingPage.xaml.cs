/*
 * Runs a live GPS training screen that compares the user's own track (A) with an optional recorded
 * run (B), which is replayed point by point as a ghost. The constructor loads or downloads B,
 * creates or resumes A's training record, builds the layout in drawContent and then calls
 * doLocation to place both map circles. startRec attaches the position handler and starts timers
 * tagged with a start counter. stopRec detaches the handler and stores progress. Leaving for
 * another page hands over the counters and calls handleDisappearing, whose IamOUT flag ends every
 * timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.GoogleMaps;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.TextToSpeech;
using Challenger.Resources;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Threading;
using System.Globalization;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using Challenger.NonPersistent;
using System.IO;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace Challenger
{
    public partial class TrainingPage : ContentPage
    {
        #region Local Variables
        /// <summary>
        /// Unit setting loaded from DatabaseHelper.GetUm. The code only ever compares it with "Mi":
        /// in that case kilometre values are multiplied by 0.621371 before display or speech. Any
        /// other value leaves them in kilometres.
        /// </summary>
        string _UM = "Km";
        /// <summary>
        /// Assigned in drawContent from LayoutHelper.GetMap. doLocation adds the circles to it, so
        /// drawContent has to run first.
        /// </summary>
        CustomMap map;
        /// <summary>
        /// Passed to LayoutHelper.RefreshMap to choose what the camera follows. It starts true, is
        /// cleared once an opponent run is loaded, and the zoom button toggles it.
        /// </summary>
        bool _ZoomMyPosition = false;
        /// <summary>
        /// Map markers for A (red) and B (black). doLocation creates them after the first GPS fix,
        /// so they stay null until then and the position handler returns early while _CircleA is
        /// null.
        /// </summary>
        Circle _CircleA, _CircleB;
        IGeolocator _Locator;
        /// <summary>
        /// Kept after doLocation because startRec reuses its Timeout and MinDistance when it
        /// restarts listening.
        /// </summary>
        LocationHelper myLoc;
        /// <summary>
        /// Comes from SettingsHelper on a fresh start, or from the stored training's ChallengerWith
        /// on a resume. A positive value makes the constructor load or download that run as B.
        /// </summary>
        long _SelectedRunId = 0; //0 means run alone
        /// <summary>
        /// The opponent training, its stored statistics and its recorded points. Any of them may be
        /// null. The constructor either takes them from its arguments or replaces them with
        /// downloaded or locally stored copies.
        /// </summary>
        Training _TrainingRun = null;
        TrainingStat _TrainingStat = null;
        List<TrainingPoint> _TrainingPoint = null;
        /// <summary>
        /// Index of the ghost point currently shown. refreshPoint increments it once per tick, and
        /// it is saved on every stop so a resume continues from there. Once it reaches
        /// _TrainingPointCount the ghost track is treated as finished throughout the page.
        /// </summary>
        int _TrainingPointShowingIndex = 0;
        /// <summary>
        /// Cached from _TrainingPoint.Count in the constructor. It stays 0 when there are no ghost
        /// points, which makes every "ghost ended" check true from the start.
        /// </summary>
        int _TrainingPointCount = 0;
        int _Temp = 0;
        int _Wind = 0;
        int _Humidity = 0;
        /// <summary>
        /// Target distance for the training, parsed from the constructor's string argument. If it
        /// is not positive it falls back to the stored statistics distance, and on resume it is
        /// replaced by the stored InitialTotalDistance. goToBars requires it to be above 0.
        /// </summary>
        float _Distance = 0;
        /// <summary>
        /// Local database id of the user's own training. It is either passed in or created by
        /// DatabaseHelper.CreateMyTraining, and every save, stop and completion call is keyed on
        /// it.
        /// </summary>
        long _MyTrainingId = 0;
        /// <summary>
        /// True between startRec and stopRec. The timers, the position handler, the toolbar and
        /// handleDisappearing all branch on it.
        /// </summary>
        bool _TrainingIsStarted = false;
        Label lblDistanceA, lblDistanceB, lblSpeedA, lblSpeedB, lblAvPaceA, lblAvPaceB, lblAvSpeedA, lblAvSpeedB;
        Label lblDurationA, lblDurationB, lblKcalA, lblKcalB;
        /// <summary>
        /// Last known centres of A and B, passed to LayoutHelper.RefreshMap. The GPS handler
        /// updates A's, and manageMap and showGhostCircle2 may move either one onto a recorded
        /// track.
        /// </summary>
        Position _LastCircleAPosition, _LastCircleBPosition;
        StackLayout _sl, _panel;
        Button _ZoomButton, SyncroButton;
        Button _StopButton;
        Button _ZoomPlus, _ZoomMinus;
        /// <summary>
        /// The two zoom buttons change it in steps of 5.
        /// </summary>
        int _ZoomRadius = 15; //default value in meters
        /// <summary>
        /// True while the map view follows B and false while it follows A. manageMap sets it
        /// automatically, and the player icon taps set it by hand.
        /// </summary>
        bool _SwitchCircle = false;
        /// <summary>
        /// Set by a player icon tap that changes the followed player. While it is true, manageMap
        /// keeps its automatic switching off and only refreshes.
        /// </summary>
        bool _ForceSwitch = false;
        bool _MusicOn = false;
        Image _StartStopIcon;
        /// <summary>
        /// Solo mode. It comes from the constructor argument and is also forced on when a resumed
        /// training has no stored opponent run. It hides B-related behaviour and selects the solo
        /// voice texts.
        /// </summary>
        bool _RunAlone = false;
        /// <summary>
        /// Voice announcement settings and progress. The minute and km steps are read from
        /// settings, and each counter holds the last announced value. The counters are passed to
        /// the next page so announcements continue without repeats.
        /// </summary>
        int _VocalHelpMinutes = 0;
        float _VocalHelpKm = 0;
        float _VocalHelpKmCounter = 0;
        int _VocalHelpMinutesCounter = 0;
        /// <summary>
        /// B's progress distance, taken from the ProgressiveDistance of the current ghost point or
        /// from the opponent's stored LastDistance. It is compared with _CurrentDistanceA to decide
        /// who leads.
        /// </summary>
        double _CurrentDistanceB = 0;
        bool _VocalHelpOn = true;
        /// <summary>
        /// Selects which announcement kind may speak: "Km" for distance steps, or the
        /// AppResources.Minutes text for time steps. When it is empty and voice help is on, it
        /// defaults from whether a minute step is set.
        /// </summary>
        string _VocalType = "";
        /// <summary>
        /// Set by each startRec and cleared by the next position fix. It marks the first fix after
        /// a start or resume for the forced interval and skipped save in Locator_PositionChanged.
        /// </summary>
        bool _isAfterStartOrResumeTrainingPoint = false;
        bool _IsTrialExpired = false;
        /// <summary>
        /// Seconds counted by manageIdle while not recording. refreshPoint resets it to 0 on its
        /// first tick after a start.
        /// </summary>
        int _IdleSeconds = 0;
        /// <summary>
        /// Consecutive one-second ticks on which refreshTimer saw A's speed below 1.
        /// manageIdlePosition compares it with _AutoMapPause to trigger an auto-pause.
        /// </summary>
        int _IdlePosition = 0;
        bool _TrainingAutoStopped = false;
        /// <summary>
        /// Once true, the final A and B distances have been written with SetPlayersDistance and are
        /// not written again. It is carried across pages through the constructor argument.
        /// </summary>
        bool _DistanceFreezed = false;
        /// <summary>
        /// Auto-pause thresholds from settings. _AutoMapPause is the count of idle seconds, and
        /// _AutoMapPauseStart is the elapsed seconds before auto-pause and ghost map logic apply.
        /// </summary>
        int _AutoMapPause = 0;
        int _AutoMapPauseStart = 0;
        /// <summary>
        /// The setter recolours the GPS label: red only for the exact value "off" and green for
        /// anything else. lblGPS is created early in the constructor so the label exists before
        /// doLocation sets this property.
        /// </summary>
        public string GPS {
            get {
                return _GPS;
            }
            set {
                _GPS = value;
                if (value == "off") {
                    LayoutHelper.UpdateLabelColor(ref lblGPS, Color.Red);
                } else {
                    LayoutHelper.UpdateLabelColor(ref lblGPS, Color.Green);
                }
            }
        }
        string _GPS = "off";
        Grid _ToolbarGrid;
        Label _ZoomLabel;
        Label _NickA;
        Label _NickB;
        /// <summary>
        /// Last phrase handed to text-to-speech. The start, resume, pause and stop announcements
        /// check it so the same phrase is not spoken twice in a row.
        /// </summary>
        string _LastSpeek = "";
        #endregion

        #region Cadence
        /// <summary>
        /// Cadence state updated by cadenceTimer. cadenceSeconds counts the ticks on which the
        /// rotation counter grew, lastTotalRotations is the counter seen on the last growing tick,
        /// and realCadence is the raw counter stored with every saved point.
        /// </summary>
        int cadenceSeconds = 0;
        int lastTotalRotations = 0;
        private double currentRPM = 0;
        private double realCadence = 0;
        /// <summary>
        /// Activity type string. The value "Biking" switches the voice settings suffix, the
        /// average-speed row and the biking voice text. The string is passed unchanged to the
        /// helpers and to the next pages.
        /// </summary>
        string _TrainingType = "";
        /// <summary>
        /// Parsed with Convert.ToBoolean from the AutoMapPauseStartBike setting. Both auto-pause
        /// and the automatic restart on movement happen only when it is true.
        /// </summary>
        bool _AutoMapPauseStartBike = false;
        #endregion

        #region Heart Rate
        /// <summary>
        /// The user's own recorded points. DatabaseHelper.SavePoint extends it through a ref
        /// argument. It is the base for A's distance, the save interval, A's average speed, ghost
        /// placement and the final snapshot.
        /// </summary>
        List<TrainingPoint> SavedPoints = null;
        /// <summary>
        /// The user's own training record, read once after the id is known and passed to
        /// LayoutHelper.GetAvgPaceB.
        /// </summary>
        Training _MyTrainingRun = null;
        /// <summary>
        /// Whether takeSnapshotAsync has been requested for this training. It is carried across
        /// pages so the request happens at most once.
        /// </summary>
        bool _SnapshotTaken = false;
        #endregion

        #region Check Distance for WIFI Connection Lost
        /// <summary>
        /// Running distance built from GPS speed, one second per fix, while recording. After an
        /// auto-stop, Locator_PositionChanged passes the current value to
        /// LocationHelper.DistanceIsChanged to decide whether movement has resumed.
        /// </summary>
        double _CheckDistanceCurrent = 0;
        double _CheckDistancePrev = 0;
        #endregion

        Label lblGPS;

        /// <summary>
        /// Optional sensor passed in by the caller. When it is null, cadenceTimer reads neither
        /// cadence nor heart rate, and realCadence and _BPMRate stay 0.
        /// </summary>
        BLEDevice _BLEDevice;
        /// <summary>
        /// Value from DatabaseHelper.GetUserEta, subtracted from _BpmCoeff in the heart-rate
        /// percentage.
        /// </summary>
        int _UserEta;
        /// <summary>
        /// When true, the constructor reads the opponent run from the local database instead of
        /// downloading it. The flag is also passed to training creation, to every SavePoint and to
        /// the next pages.
        /// </summary>
        bool _workOffline = false;
        /// <summary>
        /// _BpmCoeff is the heart-rate coefficient from settings. _BPMRate is the latest heart-rate
        /// percentage, saved with every point.
        /// </summary>
        int _BpmCoeff = 0;
        float _BPMRate = 0;


        /// <summary>
        /// Builds the page either for a fresh training or for one handed over from another page or
        /// resumed. The trailing arguments carry counters and state so that switching pages keeps
        /// one continuous training. With resume set, progress is read back from the stored training
        /// instead.
        /// </summary>
        public TrainingPage(int tempValue, int windValue, int humidityValue, string distance, long trainingId, Training trainingRun,
                            TrainingStat trainingStat, List<TrainingPoint> points, int trainingPointIndex, string trainingType,
                            bool runAlone = false, float vocalHelpKmCounter = 0, int vocalHelpMinutesCounter = 0, bool forceSwitch = false, int totalDuration = 0,
                            bool distanceFreezed = false, double cDistanceB = 0.0, bool resume = false, List<TrainingPoint> savedPoints = null, bool snapshotTaken = false, BLEDevice bleDevice = null, bool workOffline = false)
        {
            // Any exception ends construction early and is only logged. The page then keeps
            // whatever state and content had been set up to that point.
            try
            {
                InitializeComponent();
                _workOffline = workOffline;
                _BLEDevice = bleDevice;
                _SnapshotTaken = snapshotTaken;
                SettingsHelper.CurrentWindowName = "TrainingPage";
                DeviceHelper.ManageOrientationForCurrentPage();
                _UserEta = DatabaseHelper.GetUserEta();
                // lblGPS must exist before drawContent adds it to the grid and before doLocation
                // sets the GPS property.
                lblGPS = LayoutHelper.CreateLabel("GPS", 0, Color.Red, Color.Black, LayoutOptions.Center, LayoutOptions.Center);
                SavedPoints = savedPoints;
                // SavedPoints is kept non-null from here on, so later code can read Count without
                // a null check. Some branches still check it.
                if(SavedPoints == null) {
                    SavedPoints = new List<TrainingPoint>();
                }
                _TrainingType = trainingType;
                _AutoMapPauseStartBike = Convert.ToBoolean(DatabaseHelper.GetSetting("AutoMapPauseStartBike"));
                _LastSpeek = "";
                _CurrentDistanceB = cDistanceB;
                _DistanceFreezed = distanceFreezed;
                // Seconds already recorded. startRec backdates its start time by this amount, so
                // the clock resumes where the previous page left it.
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

                // Cleared so a previous opponent's name cannot carry over. It is set again below
                // only when an opponent run is loaded, and drawContent reads it to label B.
                SettingsHelper.OpponentNickname = "";
                // The toolbar handler dispatches on this icon's file name. It starts as
                // "icon1.png", the start icon, and startRec and stopRec swap it.
                _StartStopIcon = LayoutHelper.GetIcon("icon1.png", 25);
                // Each passed-in value replaces the field default only when it is non-null or
                // positive.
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

                // A fresh start takes the opponent selection from settings. A resume takes it from
                // the stored training's ChallengerWith, together with A's last distance and
                // duration.
                if (!resume)
                {
                    _SelectedRunId = SettingsHelper.SelectedTrainingId;
                }
                else
                {
                    if (trainingId > 0)
                    {
                        Training t = DatabaseHelper.GetTrainingByLocalId(trainingId);
                        if (t != null)
                        {
                            _SelectedRunId = t.ChallengerWith;
                            _CurrentDistanceA = t.LastDistance;
                            _CurrentTotalSecondsA = t.Duration;
                        }
                    }
                }
                // The selection is consumed once, so a later page creation without a resume does
                // not inherit it.
                SettingsHelper.SelectedTrainingId = 0; //reset for future usages...

                _ZoomMyPosition = true;
                // float.Parse throws on a non-numeric string, which jumps to the catch and skips
                // the rest of construction.
                _Distance = float.Parse(distance);
                _Temp = tempValue;
                _Wind = windValue;
                _Humidity = humidityValue;

                // Stays true unless a download is attempted and fails. Local lookups never set it
                // false, so a missing local run just leaves _TrainingRun null.
                bool downloadOK = true;
                if (_SelectedRunId > 0)
                {
                    // A fresh online start downloads the opponent run. Offline or resumed starts
                    // look it up locally by server id and also take B's distance from its stored
                    // LastDistance.
                    if (!resume && !workOffline)
                    {
                        DatabaseHelper dh = new DatabaseHelper();
                        downloadOK = dh.DownloadTraining(_SelectedRunId);
                        this._TrainingRun = dh.TrainingRun;
                        this._TrainingStat = dh.TrainingStat;
                        this._TrainingPoint = dh.TrainingPoint;
                    }
                    else
                    {
                        _TrainingRun = DatabaseHelper.GetTrainingByServerId(_SelectedRunId);
                        if (_TrainingRun != null)
                        {
                            _TrainingStat = DatabaseHelper.GetTrainingStatByLocalId(_TrainingRun.Id);
                            _TrainingPoint = DatabaseHelper.GetPointsForTraining(_TrainingRun.Id);
                            _CurrentDistanceB = _TrainingRun.LastDistance;
                        }
                    }
                }

                // With an opponent loaded, the camera no longer starts on the user's own position.
                if (_TrainingRun != null)
                {
                    SettingsHelper.OpponentNickname = _TrainingRun.ChallengerNickname;
                    _ZoomMyPosition = false;
                }

                if (_Distance <= 0)
                {
                    //when first creation retrieve it from isolated distance...
                    if (_TrainingStat != null)
                    {
                        if (_TrainingStat.Distance > 0)
                        {
                            _Distance = _TrainingStat.Distance;
                        }
                    }
                }

                // If the download fails, the page pops itself before any training record is
                // created. The page is on the stack only once its caller has pushed it, so the
                // alert and the pop are queued to run after that push.
                if (downloadOK == false)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Error", AppResources.ErrorDownloadingTraining, "OK");
                        await Navigation.PopAsync(true);
                    });
                    return;
                }
                else {
                    // A positive trainingId reuses an existing record, for example one handed over
                    // by another page, so no new training is created.
                    if (trainingId > 0)
                    {
                        _MyTrainingId = trainingId;
                    }
                    else {
                        // A zero local id means creation failed, and the page closes.
                        long myTrainingLocalId = DatabaseHelper.CreateMyTraining(_Temp, _Wind, _Humidity, _SelectedRunId, trainingType, _Distance, _TrainingRun, workOffline);
                        if (myTrainingLocalId == 0)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlert("Error", AppResources.ErrorCreationTraining, "OK");
                                await Navigation.PopAsync(true);
                            });
                            return;
                        }
                        else
                        {
                            _MyTrainingId = myTrainingLocalId;
                        }
                    }

                    // Resume reloads the state that stopRec stored: target distance, voice
                    // counters, ghost index and all saved points.
                    if (resume)
                    {
                        Training t = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                        if (t != null)
                        {
                            // On resume the target distance comes from the stored training,
                            // overriding the distance argument.
                            _Distance = float.Parse(t.InitialTotalDistance.ToString());
                            if (_VocalHelpKmCounter <= 0 && _VocalHelpMinutesCounter == 0)
                            {
                                // Voice counters restart from stored progress when none were
                                // passed in, so already-announced steps are not repeated.
                                _VocalHelpKmCounter = float.Parse(Convert.ToInt32(t.LastDistance).ToString());
                                _VocalHelpMinutesCounter = t.Duration / 60;
                            }
                            _TrainingPointShowingIndex = t.LastTrainingPointShowingIndex;
                        }
                        // On resume the saved points always come from the database, replacing any
                        // list passed in.
                        SavedPoints = DatabaseHelper.GetPointsForTraining(_MyTrainingId);
                        if (_TrainingRun == null)
                        {
                            _RunAlone = true;
                        }
                    }
                }

                // Read after creation or resume so LayoutHelper.GetAvgPaceB gets the current
                // record.
                _MyTrainingRun = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);

                if (_TrainingPoint != null)
                {
                    _TrainingPointCount = _TrainingPoint.Count;
                }
                drawContent();
                // doLocation is async and reads _CircleA, map and the training ids, so it must
                // come after drawContent and the id setup.
                doLocation(trainingId, resume); //must be the last...

                // Biking uses the suffix "B" on the voice setting keys and on the vocal help
                // state.
                string bike = "";
                if (_TrainingType == "Biking")
                {
                    bike = "B";
                }
                _VocalHelpOn = TrainingHelper.GetVocalHelpState(bike);

                _VocalType = DatabaseHelper.GetSetting("VocalType" + bike);
                if (_VocalHelpOn)
                {
                    // The settings keys get a "B" suffix for biking, so running and cycling keep
                    // separate voice settings.
                    _VocalHelpMinutes = 0; int.TryParse(DatabaseHelper.GetSetting("Minutes" + bike), out _VocalHelpMinutes);
                    _VocalHelpKm = 0; float.TryParse(DatabaseHelper.GetSetting("Km" + bike), out _VocalHelpKm);
                    // Without a stored type, a positive minute step selects minute announcements,
                    // otherwise km announcements.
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

                // Zero or missing values fall back to 5 idle seconds for auto-pause.
                _AutoMapPause = 0; int.TryParse(DatabaseHelper.GetSetting("AutoMapPause"), out _AutoMapPause);
                if (_AutoMapPause == 0)
                {
                    _AutoMapPause = 5;
                }

                // Auto-pause is not allowed during the first 30 seconds by default.
                _AutoMapPauseStart = 0; int.TryParse(DatabaseHelper.GetSetting("AutoMapPauseStart"), out _AutoMapPauseStart);
                if (_AutoMapPauseStart == 0)
                {
                    _AutoMapPauseStart = 30;
                }

                // TryParse leaves 0 on failure. Both a failed parse and a non-positive value fall
                // back to 220.
                _BpmCoeff = 0;
                if(!int.TryParse(DatabaseHelper.GetSetting("BpmCoeff"), out _BpmCoeff)) {
                    _BpmCoeff = 220;
                }
                if(_BpmCoeff <= 0) {
                    _BpmCoeff = 220;
                }

                // Called once at once so cadence and heart rate have values before the first
                // one-second tick. The timer then repeats for the life of the process.
                cadenceTimer();
                Device.StartTimer(TimeSpan.FromSeconds(1), cadenceTimer);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'TrainingPage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Adds two invisible buttons (opacity 0) to _sl, which must already exist from
        /// drawContent. AnimatePanel later fades them in and out together.
        /// </summary>
        private void createPanel()
        {
            try
            {
                _ZoomButton = new Button
                {
                    Text = "Zoom my position",
                    HorizontalOptions = LayoutOptions.Start
                };
                _ZoomButton.Clicked += Btn_Clicked;
                _ZoomButton.Opacity = 0;

                SyncroButton = new Button
                {
                    Text = "Upload Trainings",
                    HorizontalOptions = LayoutOptions.Start
                };
                SyncroButton.Clicked += SyncroButton_Clicked;
                SyncroButton.Opacity = 0;

                _sl.Children.Add(_ZoomButton);
                _sl.Children.Add(SyncroButton);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'createPanel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Toggles whether the map follows the user's position, redraws the map and fades the
        /// button panel.
        /// </summary>
        void Btn_Clicked(object sender, EventArgs e)
        {
            try
            {
                _ZoomMyPosition = !_ZoomMyPosition;
                refreshMap();
                AnimatePanel();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'Btn_Clicked()':{0}", ex.Message));
            }
        }

        void SyncroButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Backing flag for AnimatePanel. True means the panel buttons are faded in.
        /// </summary>
        bool PanelShowing
        {
            get
            {
                return _PanelShowing;
            }
            set
            {
                _PanelShowing = value;
            }
        }

        /// <summary>
        /// Fades the two buttons one after the other, 250 ms each, then flips PanelShowing. Because
        /// the flag changes only after both fades finish, a tap during the animation still sees the
        /// old state.
        /// </summary>
        private async void AnimatePanel()
        {
            try
            {
                if (PanelShowing)
                {
                    await _ZoomButton.FadeTo(0, 250);
                    await SyncroButton.FadeTo(0, 250);
                }
                else
                {
                    await _ZoomButton.FadeTo(1, 250);
                    await SyncroButton.FadeTo(1, 250);
                }
                PanelShowing = !PanelShowing;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'AnimatePanel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds the whole layout: a header box, the header grid, the map, the toolbar, the
        /// comparison grid of A and B labels and the stop button, and assigns it as Content. The B
        /// labels start from placeholders or from stored totals. Later refreshes update the same
        /// Label fields.
        /// </summary>
        void drawContent()
        {
            try
            {
                Image MenuIcon = LayoutHelper.GetIcon("menuIcon.png", 0);
                var tapGestureMenu = new TapGestureRecognizer();
                tapGestureMenu.Tapped += HeaderTapEvent_Tapped;
                MenuIcon.GestureRecognizers.Add(tapGestureMenu);

                var tapGestureToolbar = new TapGestureRecognizer();
                tapGestureToolbar.Tapped += IconTapGesture_Tapped;
                // The start/stop icon is always first in the toolbar, followed by the icons
                // LayoutHelper lists for "map" and the activity type.
                List<string> toolbarIconNames = LayoutHelper.GetToolbarIconsName("map", _TrainingType);
                List<Image> imageIcons = new List<Image>() { _StartStopIcon };
                foreach (string str in toolbarIconNames)
                {
                    Image ic = LayoutHelper.GetIcon(str, 25);
                    imageIcons.Add(ic);
                }

                var headerGrid = LayoutHelper.GetHeaderGrid(MenuIcon, 39);
                AddTapGesture(ref headerGrid);
                map = LayoutHelper.GetMap();
                var toolbarGrid = LayoutHelper.GetToolbarGrid(imageIcons, ref tapGestureToolbar);
                _ToolbarGrid = toolbarGrid;

                #region labels
                //distance
                string distance = _TrainingStat == null ? "000.0" : _TrainingStat.Distance.ToString();
                if (_UM == "Mi" && _TrainingStat != null)
                {
                    // Kilometres are converted to miles with 0.621371.
                    distance = (_TrainingStat.Distance * 0.621371).ToString();
                }
                // For example, with miles selected a stored 10 km becomes 6.21371 before
                // LayoutHelper formats it.
                distance = LayoutHelper.GetFormattedKmTeltalioManner(distance, false);

                //speed km/h
                string speed = "00.00";

                //avgPace min/km
                string avgPace = (_TrainingStat == null ? "00:00" : _TrainingStat.AvPace.ToString());
                avgPace = LayoutHelper.GetFormattedMinute(avgPace);

                // Average speed
                string avgSpeed = (_TrainingStat == null ? "0" : LayoutHelper.GetFormattedKmTeltalioManner(_TrainingStat.AvSpeed.ToString(), false));

                //duration
                double duration1 = 0;
                if (_TrainingRun != null) 
                {
                    // A negative span from bad timestamps is clamped to 0.
                    duration1 = (_TrainingRun.EndOn - _TrainingRun.StartOn).TotalSeconds;
                }
                if (duration1 < 0)
                {
                    duration1 = 0;
                }

                // Stored total time for B, shown only when the ghost is exhausted.
                string duration = _TrainingStat == null ? "0:00:00" : _TrainingStat.TotalTime.ToString();
                duration = LayoutHelper.GetFormattedDuration(duration);

                #endregion

                // Only one row is declared here. LayoutHelper.AddChildrenToGrid places each later
                // row by the index passed in.
                var bodyGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 5,
                    ColumnSpacing = 0,
                    RowSpacing = 5,
                    RowDefinitions =
                            {
                                new RowDefinition { Height = new GridLength(26, GridUnitType.Absolute) }
                            },
                    ColumnDefinitions =
                            {
                                new ColumnDefinition  { Width = new GridLength(1, GridUnitType.Star) }
                            }
                };

                lblDistanceA = LayoutHelper.CreateLabel("000.0");
                lblDistanceB = LayoutHelper.CreateLabel("000.0");
                if (_TrainingPoint != null)
                {
                    // B's stored totals are shown only when the ghost track is already exhausted,
                    // for example on resume after it ended.
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblDistanceB.Text = distance;
                    }
                }

                lblSpeedA = LayoutHelper.CreateLabel("00.00");
                lblSpeedB = LayoutHelper.CreateLabel("00.00");
                if (_TrainingPoint != null)
                {
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblSpeedB.Text = speed;
                    }
                }

                lblAvPaceA = LayoutHelper.CreateLabel("00:00");
                lblAvPaceB = LayoutHelper.CreateLabel("00:00");
                if (_TrainingPoint != null)
                {
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblAvPaceB.Text = avgPace;
                    }
                }

                lblAvSpeedA = LayoutHelper.CreateLabel("0");
                lblAvSpeedB = LayoutHelper.CreateLabel("0");
                if (_TrainingPoint != null)
                {
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblAvSpeedB.Text = avgSpeed;
                    }
                }

                lblDurationA = LayoutHelper.CreateLabel("0:00:00");
                lblDurationB = LayoutHelper.CreateLabel("0:00:00");
                if (_TrainingPoint != null)
                {
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblDurationB.Text = duration;
                    }
                }

                lblKcalA = LayoutHelper.CreateLabel("0");
                lblKcalB = LayoutHelper.CreateLabel("0");
                if (_TrainingPoint != null && _TrainingStat != null)
                {
                    if (_TrainingPointShowingIndex >= _TrainingPointCount)
                    {
                        lblKcalB.Text = LayoutHelper.GetFormattedKcal(LayoutHelper.GetKcalFromDuration(_TrainingStat.TotalTime, _TrainingType));
                    }
                }

                // Read again here so the headings match the current unit setting.
                string um = DatabaseHelper.GetUm();

                string distanceLabel = string.Format("{0} ({1})", AppResources.DistanceLabel, um);
                string speedLabel = string.Format("{0} ({1}h)", AppResources.Speed, um);
                string avgPaceLabel = string.Format("{0} (min/{1})", AppResources.ReportLabelAvgPace, um);
                string avgSpeedLabel = string.Format("{0} ({1}h)", AppResources.ReportLabelAvgSpeed, um);
                string durationLabel = string.Format("{0} (h:mm:ss)", AppResources.Duration);
                string kcalLabel = string.Format("kCal", um);
                string userLabel = AppResources.UserLabel;
                Label lblNickA = LayoutHelper.CreateLabel("You");
                // Default B heading is "You" with today's date. It is replaced below by the
                // opponent nickname and the opponent run's start date when a nickname is set.
                Label lblNickB = LayoutHelper.CreateLabel(string.Format("You\n{0}", DateTime.Now.ToLocalTime().ToString("d")));

                string pp = string.Empty;
                if (!string.IsNullOrEmpty(SettingsHelper.OpponentNickname))
                {
                    string side = string.Empty;
                    if (_TrainingRun != null)
                    {
                        side = _TrainingRun.StartOn.ToString("d");
                    }
                    pp = side;

                    string rSide = SettingsHelper.OpponentNickname;
                    if (!string.IsNullOrEmpty(pp))
                    {
                        rSide = rSide + "\n" + pp;
                    }

                    lblNickB = LayoutHelper.CreateLabel(rSide);
                }

                // The B column uses black text when running alone and white otherwise.
                Color sideColor = Color.White;
                if (_RunAlone)
                {
                    sideColor = Color.Black;
                }

                // Row counter. Each call below takes the current row and advances it, so the order
                // of calls is the order on screen.
                int contRow = 0;

                Image PlayerAIcon = LayoutHelper.GetPlayerIcon("PlayerAsmaller.png");
                var PlayerATap = new TapGestureRecognizer();
                PlayerATap.Tapped += PlayerATapGesture_Tapped;

                Image PlayerBIcon = LayoutHelper.GetPlayerIcon("PlayerBsmaller.png");
                var PlayerBTap = new TapGestureRecognizer();
                PlayerBTap.Tapped += PlayerBTapGesture_Tapped;

                // Row 0 holds the player icons and the GPS label. The next rows hold nickname,
                // duration, distance, speed, average speed or pace, and kcal.
                LayoutHelper.AddPlayersToGridGPS(ref bodyGrid, contRow++, _RunAlone, ref PlayerAIcon, ref PlayerBIcon, ref lblGPS);

                LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblNickA, userLabel, ref lblNickB, sideColor);
                lblNickB.FontSize = 14;

                LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblDurationA, durationLabel, ref lblDurationB, sideColor);
                LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblDistanceA, distanceLabel, ref lblDistanceB, sideColor);
                LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblSpeedA, speedLabel, ref lblSpeedB, sideColor);
                // Biking shows average speed and other activities show average pace. The label for
                // the other kind is still created and updated.
                if (_TrainingType == "Biking")
                {
                    LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblAvSpeedA, avgSpeedLabel, ref lblAvSpeedB, sideColor);
                }
                else
                {
                    LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow++, ref lblAvPaceA, avgPaceLabel, ref lblAvPaceB, sideColor);
                }
                LayoutHelper.AddChildrenToGrid(ref bodyGrid, contRow, ref lblKcalA, kcalLabel, ref lblKcalB, sideColor);

                _NickA = lblNickA;
                _NickB = lblNickB;


                // The order of children sets the screen order: header box, header, map, toolbar,
                // comparison grid, then the stop button added below.
                _sl = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children = {
                        LayoutHelper.GetBox(500,LayoutHelper.GetHeaderHeight(),Color.White),
                        headerGrid,
                        map,
                        toolbarGrid,
                        bodyGrid
                    }
                };

                new BoxView()
                {
                    HeightRequest = 1,
                    BackgroundColor = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Color = Color.Black
                };

                // Zoom in shrinks _ZoomRadius and zoom out grows it. Both redraw the map.
                _ZoomPlus = new Button()
                {
                    Text = "+",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    BackgroundColor = Color.White
                };
                _ZoomPlus.Clicked += _ZoomPlusClicked;

                _ZoomMinus = new Button()
                {
                    Text = "-",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 20,
                    HeightRequest = 20,
                    BackgroundColor = Color.White
                };
                _ZoomMinus.Clicked += _ZoomMinusClicked;

                var grid = LayoutHelper.GetBodyGrid();
                grid.Padding = 0;
                grid.RowSpacing = 0;
                grid.ColumnSpacing = 0;

                grid.Children.Add(_ZoomMinus, 0, 0);
                // The label names the followed player: the opponent text only when following B in
                // a challenge.
                string zoomText = AppResources.MapZoomYOU;
                if (_SwitchCircle && !_RunAlone)
                {
                    zoomText = AppResources.MapZoomOPPO;
                }
                Label lblZoom = LayoutHelper.CreateLabel(zoomText);
                _ZoomLabel = lblZoom;
                lblZoom.HorizontalOptions = LayoutOptions.Center;
                lblZoom.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(lblZoom, 1, 0);
                grid.Children.Add(_ZoomPlus, 2, 0);

                // The button text doubles as state. doAction compares it with the start and pause
                // resource strings to decide what a tap does.
                _StopButton = LayoutHelper.GetStopButton();
                _StopButton.Text = AppResources.StartActivityLabel;
                _StopButton.Clicked += _StopButton_Clicked;

                _sl.Children.Add(_StopButton);

                ActivityIndicator BusyIndicator = new ActivityIndicator
                {
                    IsEnabled = true,
                    IsRunning = true,
                    IsVisible = false,
                };
                BusyIndicator.BindingContext = this;
                BusyIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");

                // Content is assigned last, after every field referenced by later handlers has
                // been created.
                BackgroundColor = Color.Black;
                Content = _sl;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'drawContent()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// One-second timer for the optional sensor: it derives cadence from the cumulative
        /// rotation counter and a heart-rate percentage from the last heart-rate packet. Both
        /// results live in fields that SavePoint stores with each point.
        /// </summary>
        private bool cadenceTimer()
        {
            // Cadence is derived only while the sensor has reported a cadence packet; without one,
            // currentRPM and realCadence keep their last values.
            if(_BLEDevice != null && _BLEDevice.LastCadRate != null) {
                // realCadence takes the raw cumulative counter on every tick that has a cadence
                // packet, whether or not the counter grew.
                realCadence = _BLEDevice.TotalRotationCounter;
                int totalRotationCounterInt = _BLEDevice.TotalRotationCounter;
                // cadenceSeconds only advances on ticks where the counter grew, so idle seconds do
                // not dilute the average. A tick without growth reports 0 rpm.
                if(totalRotationCounterInt > lastTotalRotations) {
                    cadenceSeconds++;
                    lastTotalRotations = _BLEDevice.TotalRotationCounter;
                    // RPM is the cumulative rotation count over the count of seconds in which the
                    // counter rose. For example, 90 rotations after 60 rising seconds gives 90 *
                    // 60 / 60 = 90 rpm.
                    double calculatedCurrentCadenceRpm = totalRotationCounterInt * 60d / cadenceSeconds;
                    // Readings of 200 rpm or more are discarded and the previous currentRPM is
                    // kept.
                    if(calculatedCurrentCadenceRpm < 200) {
                        currentRPM = calculatedCurrentCadenceRpm;
                        if(currentRPM < 0) {
                            currentRPM = 0;
                        }
                    }
                } else {
                    currentRPM = 0;
                }
            }

            int heartRateInt = 0;
            // Byte 1 of the last heart-rate packet is read as the beats-per-minute value, so
            // packets shorter than two bytes are skipped.
            if(_BLEDevice != null && _BLEDevice.LastHeartRate != null && _BLEDevice.LastHeartRate.Length > 1) {
                // Convert.ToInt32 of a byte gives 0 to 255.
                heartRateInt = Convert.ToInt32(_BLEDevice.LastHeartRate[1]);
                // The maximum heart rate is the coefficient minus the user's age value; the
                // coefficient defaults to 220 when unset, unparsable or not positive.
                int userPossibleHeartRateST = _BpmCoeff - _UserEta;
                // The heart rate is stored as a percentage of that maximum. For example, 150 bpm
                // with coefficient 220 and age value 40 gives 150 / 180 * 100 = 83.
                heartRateInt = Convert.ToInt32((Convert.ToDouble(heartRateInt) / userPossibleHeartRateST) * 100);
                // Percentages under 31 are treated as no reading (0), and anything above 110 is
                // capped at 110.
                if(heartRateInt < 31) {
                    heartRateInt = 0;
                } else if(heartRateInt > 110) {
                    heartRateInt = 110;
                }
                // _BPMRate is only updated when a heart-rate packet of at least two bytes exists.
                // Otherwise the last value stays.
                _BPMRate = heartRateInt;
            }
            // This timer is started once in the constructor and never returns false, so it runs
            // for as long as the process runs.
            return true; // returns true so it keeps firing
        }

        /// <summary>
        /// Replaces the page content with a trial banner and a close button. The image file depends
        /// on whether the trial has expired and whether the culture name starts with "it". Both the
        /// close button and a tap on the image put _sl back as Content.
        /// </summary>
        private void showBannerFreeExpiration()
        {
            CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            string img = "";
            if (!_IsTrialExpired)
            {
                if (ci.Name.StartsWith("it", StringComparison.OrdinalIgnoreCase))
                {
                    img = "FreeScadra.png";
                }
                else
                {
                    img = "FreeExpire.png";
                }
            }
            else
            {
                if (ci.Name.StartsWith("it", StringComparison.OrdinalIgnoreCase))
                {
                    img = "FreeScaduta.png";
                }
                else
                {
                    img = "FreeExpired.png";
                }
            }
            Image imgExp = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromFile(img)
            };

            var tapGestureImg = new TapGestureRecognizer();
            tapGestureImg.Tapped += img_tapped;
            imgExp.GestureRecognizers.Add(tapGestureImg);
            imgExp.VerticalOptions = LayoutOptions.End;

            var bt = new Button();
            bt.Text = "[X] " + AppResources.ClosePopup;
            bt.Clicked += cpClicked;
            bt.VerticalOptions = LayoutOptions.Start;

            StackLayout stl = new StackLayout();
            stl.VerticalOptions = LayoutOptions.Center;
            stl.Children.Add(imgExp);
            stl.Children.Add(bt);

            Content = stl;
        }

        /// <summary>
        /// Restores the training layout built by drawContent.
        /// </summary>
        void cpClicked(object sender, EventArgs e)
        {
            Content = _sl;
        }

        /// <summary>
        /// Restores the training layout and then opens the store page through DeviceHelper.
        /// </summary>
        void img_tapped(object sender, EventArgs e)
        {
            Content = _sl;
            DeviceHelper.OpenProVersionInStore();
        }

        /// <summary>
        /// Passes the current positions, circles, zoom target, radius, followed player and ghost
        /// flag to LayoutHelper.RefreshMap, then recolours the nicknames. Every change to zoom,
        /// circles or followed player ends here.
        /// </summary>
        void refreshMap()
        {
            try
            {
                LayoutHelper.RefreshMap(map, _LastCircleAPosition, _LastCircleBPosition, _CircleA, _CircleB, _ZoomMyPosition, _ZoomRadius, _SwitchCircle, _ShowingGhost);
                highlightNickname();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'refreshMap()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets both nickname labels to white. Nothing is done while the app is minimized or in
        /// solo mode.
        /// </summary>
        void highlightNickname()
        {
            try
            {
                if (SettingsHelper.IsMinimized)
                {
                    return;
                }

                if (_RunAlone)
                {
                    return;
                }

                if (_NickA != null)
                {
                    _NickA.TextColor = Color.White;
                }

                if (_NickB != null)
                {
                    _NickB.TextColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'highlightNickname()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Follows A. The override flag is set only when the view was on B.
        /// </summary>
        void PlayerATapGesture_Tapped(object sender, EventArgs e)
        {
            // _ForceSwitch is set only when the tap changes the followed player. Tapping the same
            // player again clears the override.
            if (_SwitchCircle)
            {
                _ForceSwitch = true;
            }
            else
            {
                _ForceSwitch = false;
            }
            _SwitchCircle = false;
            refreshMap();
        }
        /// <summary>
        /// Follows B. The override flag is set only when the view was on A. Tapping B again while
        /// already on B clears the override.
        /// </summary>
        void PlayerBTapGesture_Tapped(object sender, EventArgs e)
        {
            if (!_SwitchCircle)
            {
                _ForceSwitch = true;
            }
            else
            {
                _ForceSwitch = false;
            }
            _SwitchCircle = true;
            refreshMap();
        }

        void _ZoomPlusClicked(object sender, EventArgs e)
        {
            // Zooming in shrinks the radius by 5 m. Below 0 it is reset to 1 m, so a radius of
            // exactly 0 is still possible.
            _ZoomRadius = _ZoomRadius - 5;
            if (_ZoomRadius < 0)
            {
                _ZoomRadius = 1;
            }
            this.refreshMap();
        }

        /// <summary>
        /// Zooming out adds 5 m with no upper limit. For example, 15 becomes 20.
        /// </summary>
        void _ZoomMinusClicked(object sender, EventArgs e)
        {
            _ZoomRadius = _ZoomRadius + 5;
            this.refreshMap();
        }

        /// <summary>
        /// The whole header grid opens the same leave-training prompt as the menu icon.
        /// </summary>
        void AddTapGesture(ref Grid grid)
        {
            var tapGestureHeader = new TapGestureRecognizer();
            tapGestureHeader.Tapped += HeaderTapEvent_Tapped;
            grid.GestureRecognizers.Add(tapGestureHeader);
        }

        /// <summary>
        /// After confirmation, recording is stopped, ActivitySelection is pushed, and only then is
        /// this page cleaned up and removed, so the new page is already on the stack when this one
        /// goes.
        /// </summary>
        async void HeaderTapEvent_Tapped(object sender, EventArgs e)
        {
            if (await DisplayActionSheet(AppResources.TrainingHeaderActionSheet1Text, AppResources.TrainingHeaderActionSheet1Cancel, null, AppResources.TrainingHeaderActionSheet1OK) == AppResources.TrainingHeaderActionSheet1OK)
            {
                if (_TrainingIsStarted)
                {
                    stopRec();
                }
                ActivitySelection p = new ActivitySelection(true, null, null, null, true);
                NavigationPage.SetHasNavigationBar(p, false);
                await Navigation.PushAsync(p);
                handleDisappearing();
                Navigation.RemovePage(this);
            }
        }

        void TapGesture_Tapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The tap is attached to the grid cell that holds each icon, so the sender is a Grid whose
        /// first child is the icon Image. The icon's file name selects the action. Non-file sources
        /// and unknown names do nothing.
        /// </summary>
        async void IconTapGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                Grid tappedGrid = sender as Grid;
                if (tappedGrid == null || tappedGrid.Children.Count == 0)
                {
                    return;
                }

                Image tappedImage = tappedGrid.Children[0] as Image;
                if (tappedImage == null)
                {
                    return;
                }

                FileImageSource ims = tappedImage.Source as FileImageSource;
                if (ims == null)
                {
                    return;
                }

                switch (ims.File)
                {
                    // icon1.png is the start icon and iconPause.png the pause icon. startRec and
                    // stopRec swap between them, so a single tap alternates start and pause.
                    case "icon1.png":
                    case "iconPause.png":
                        //start tap gesture recognizer
                        if (!_TrainingIsStarted)
                        {
                            startRec(false);
                        }
                        else
                        {
                            stopRec();
                        }
                        // Only a pause asks; a pause icon still shown while paused just starts.
                        if (ims.File == "iconPause.png" && !_TrainingIsStarted)
                        {
                            if (await DisplayAlert("Pause", AppResources.PausePopupText, AppResources.PopupPausedComplete, AppResources.PopupPausedResume))
                            {
                                await ActivityCompleted();
                                return;
                            }
                            startRec(false);
                        }
                        break;

                    // DeviceHelper.PlayBgAudio gets _MusicOn by reference and can toggle it.
                    case "icon2.png":
                        DeviceHelper.PlayBgAudio("sample.mp3", ref _MusicOn);
                        break;

                    case "icon4.png":
                        goToBars(true);
                        break;

                    case "iconBikePage.png":
                        goToBike(true);
                        break;

                    // Stops recording and pushes TrainingBarPage with the activity fixed as
                    // "Running" and B's distance as 0.0. This page is neither cleaned up nor
                    // removed here.
                    case "icon6.png":
                        if (_TrainingIsStarted)
                        {
                            stopRec();
                        }
                        TrainingBarPage t = new TrainingBarPage(
                                                        _MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint, 
                                                        _TrainingPointShowingIndex, _Distance, true,
                                                        _VocalHelpKmCounter, _VocalHelpMinutesCounter, true, _CurrentTotalSecondsA, _DistanceFreezed, 0.0, "Running", SavedPoints, false, _workOffline
                                                );
                        NavigationPage.SetHasNavigationBar(t, false);
                        Navigation.PushAsync(t);
                        break;

                    case "iconMusic.png":
                        DependencyService.Get<IDeviceInfo>().LaunchExternalApp("com.google.android.music");
                        break;

                    // Toggles voice help and swaps the icon to the other file name, so the next
                    // tap lands in the opposite case.
                    case "iconMute.png":
                        _VocalHelpOn = !_VocalHelpOn;
                        Image icMute = LayoutHelper.GetIconFromGrid(_ToolbarGrid, "iconMute.png");
                        icMute.Source = ImageSource.FromFile("iconMuteOff.png");
                        break;

                    case "iconMuteOff.png":
                        _VocalHelpOn = !_VocalHelpOn;
                        Image icMuteOff = LayoutHelper.GetIconFromGrid(_ToolbarGrid, "iconMuteOff.png");
                        icMuteOff.Source = ImageSource.FromFile("iconMute.png");
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'IconTapGesture_Tapped()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Hands the whole training state to BikePage and removes this page. The mute flag on
        /// stopRec avoids a pause announcement while recording carries on there.
        /// </summary>
        void goToBike(bool forceSwitch)
        {
            if (_TrainingIsStarted)
            {
                // The stop is muted because recording continues on the next page, which receives
                // the current counters.
                stopRec(false, true);
            }
            BikePage t1 = new BikePage(
                                0, 0, 0, _Distance.ToString(), _MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint,
                                _TrainingPointShowingIndex, _TrainingType, _RunAlone,
                                _VocalHelpKmCounter, _VocalHelpMinutesCounter, forceSwitch, _CurrentTotalSecondsA, _DistanceFreezed, _CurrentDistanceB,
                                false, SavedPoints, _SnapshotTaken, _BLEDevice, _workOffline
                                );
            NavigationPage.SetHasNavigationBar(t1, false);
            Navigation.PushAsync(t1);
            handleDisappearing();
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Switches to the bar view only in a challenge with a positive target distance. Otherwise
        /// the tap does nothing. The state handover and page removal follow the same pattern as
        /// goToBike.
        /// </summary>
        void goToBars(bool forceSwitch)
        {
            try
            {
                if (!_RunAlone && _Distance > 0)
                {
                    if(!_SnapshotTaken) {
                        // The snapshot is requested at most once per training, and the flag is
                        // passed to the next page.
                        takeSnapshotAsync();
                        _SnapshotTaken = true;
                    }
                    if (_TrainingIsStarted)
                    {
                        stopRec(false, true);
                    }
                    TrainingBarPage t = new TrainingBarPage(
                                                _MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint,
                                                _TrainingPointShowingIndex, _Distance, false,
                                                _VocalHelpKmCounter, _VocalHelpMinutesCounter, forceSwitch, _CurrentTotalSecondsA, _DistanceFreezed, _CurrentDistanceB, _TrainingType, SavedPoints, _SnapshotTaken, _workOffline
                                        );
                    NavigationPage.SetHasNavigationBar(t, false);
                    Navigation.PushAsync(t);
                    handleDisappearing();
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'goToBars()':{0}", ex.Message));
            }
        }
        async void takeSnapshotAsync() {
        }
        #region Location Service

        /// <summary>
        /// Starts GPS listening if needed, waits for one fix, creates and places both circles and
        /// redraws the map. The PositionChanged handler is not attached here. Only startRec does
        /// that.
        /// </summary>
        async void doLocation(long trainingId, bool resume)
        {
            try
            {
                myLoc = new LocationHelper();
                _Locator = myLoc.GetLocator();

                if (!_Locator.IsListening)
                {
                    // Background updates are allowed and deferral and automatic pausing are off.
                    // Timeout and minimum distance come from LocationHelper.
                    await _Locator.StartListeningAsync(TimeSpan.FromMilliseconds(myLoc.Timeout), myLoc.MinDistance, false, new ListenerSettings
                    {
                        ActivityType = Plugin.Geolocator.Abstractions.ActivityType.Other,
                        AllowBackgroundUpdates = true,
                        DeferLocationUpdates = false,
                        DeferralDistanceMeters = 0,
                        DeferralTime = TimeSpan.FromMilliseconds(1),
                        ListenForSignificantChanges = false,
                        PauseLocationUpdatesAutomatically = false
                    });
                }

                var position = await _Locator.GetPositionAsync(TimeSpan.FromMilliseconds(myLoc.Timeout));
                // The GPS label colour follows the fix accuracy through
                // LocationHelper.ShowGPSOnOff.
                GPS = LocationHelper.ShowGPSOnOff(position.Accuracy, _Locator);
                Position currentPosition = new Position(position.Latitude, position.Longitude);

                _CircleA = new Circle();
                _CircleA.Center = currentPosition;
                _CircleA.FillColor = Color.Red;
                _CircleA.Radius = Distance.FromMeters(1);
                _CircleA.StrokeColor = Color.Red;
                _CircleA.StrokeWidth = 4f;
                map.Circles.Add(_CircleA);

                _LastCircleAPosition = currentPosition;
                // A point is saved only when recording was already started before this first fix
                // arrived.
                if (_TrainingIsStarted)
                {
                    DatabaseHelper.SavePoint(position, _MyTrainingId, _CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, DateTime.Now.ToLocalTime(), ref SavedPoints, realCadence, _BPMRate, _workOffline);
                }

                // Without ghost points, B's last position defaults to A's and _CircleB is created
                // but never added to the map.
                Position lastCircleBPosition = currentPosition;
                _CircleB = new Circle();
                if (_TrainingPoint != null)
                {
                    if (_TrainingPointCount > 0)
                    {
                        // The ghost circle starts at the first recorded point.
                        Position prevPosition = new Position(_TrainingPoint[0].Latitude, _TrainingPoint[0].Longitude);
                        lastCircleBPosition = prevPosition;
                        _CircleB.Center = prevPosition;
                        _CircleB.FillColor = Color.Black;
                        _CircleB.Radius = Distance.FromMeters(1);
                        _CircleB.StrokeColor = Color.Black;
                        _CircleB.StrokeWidth = 4f;
                        map.Circles.Add(_CircleB);
                    }
                }

                _LastCircleBPosition = lastCircleBPosition;
                refreshMap();

                // With an existing id and no resume, recording starts silently as soon as the
                // first fix has placed the circles.
                if (trainingId > 0 && !_TrainingIsStarted && !resume)
                {
                    startRec(true);
                }
            }
            catch (GeolocationException gex)
            {
                // Only an error message containing "Unauthorized" produces an alert. Other
                // geolocation errors are not logged.
                if (gex.Message.Contains("Unauthorized"))
                {
                    await DisplayAlert("Error", AppResources.GPSNotAllowed, "OK");
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'doLocation()':{0}", ex.Message));
            }
        }

        #region Start / Stop Recording

        /// <summary>
        /// Starts or resumes recording: it backdates the clock, updates the button and icon, makes
        /// sure GPS is listening, attaches the position handler when needed, starts the timers and
        /// may announce the start. The state changes before the first await happen synchronously,
        /// so callers see _TrainingIsStarted true at once.
        /// </summary>
        async void startRec(bool mute = false)
        {
            try
            {
                if(!_SnapshotTaken) {
                    takeSnapshotAsync();
                    _SnapshotTaken = true;
                }
                // Backdating the start time by the seconds already recorded lets updateDuration
                // compute the total as now minus this instant across pauses. For example, resuming
                // after 600 s makes the clock continue from 10:00.
                _StartNOW = DateTime.Now.ToLocalTime().AddSeconds(-_CurrentTotalSecondsA);
                //remember when was the training started...
                DatabaseHelper.SetTrainingStartOn(_MyTrainingId);

                // UI controls are not touched while the app is minimized. refreshUI's
                // UpdateButtons call brings them back in line later.
                if (!SettingsHelper.IsMinimized)
                {
                    _StopButton.Text = AppResources.PauseActivityLabel;
                    _StartStopIcon.Source = "iconPause.png";
                }
                _TrainingIsStarted = true;
                _isAfterStartOrResumeTrainingPoint = true;

                if (_Locator != null && !_Locator.IsListening)
                {
                    await _Locator.StartListeningAsync(TimeSpan.FromMilliseconds(myLoc.Timeout), myLoc.MinDistance, false, new ListenerSettings
                    {
                        ActivityType = Plugin.Geolocator.Abstractions.ActivityType.Other,
                        AllowBackgroundUpdates = true,
                        DeferLocationUpdates = false,
                        DeferralDistanceMeters = 0,
                        DeferralTime = TimeSpan.FromMilliseconds(1),
                        ListenForSignificantChanges = false,
                        PauseLocationUpdatesAutomatically = false
                    });
                }

                // The handler is attached only when it was detached by a manual stop. After an
                // auto-stop it is still attached, and adding it again would fire it twice per fix.
                if (!_TrainingAutoStopped)
                {
                    _Locator.PositionChanged += Locator_PositionChanged;
                }
                _TrainingAutoStopped = false;

                // Each start registers new timers. The old ones end by returning false once the
                // training is stopped (refreshTimer, refreshPoint), a later start replaced them or
                // the page is left.
                int recStart = ++_RecStarts;
                Device.StartTimer(TimeSpan.FromSeconds(1), () => recStart == _RecStarts && refreshTimer());

                // The ghost advances one recorded point per RefreshPointInterval seconds, so the
                // replay speed depends on that interval matching the recording interval.
                Device.StartTimer(TimeSpan.FromSeconds(SettingsHelper.RefreshPointInterval), () => recStart == _RecStarts && refreshPoint());

                // Idle monitor for auto-pause. It only acts when the auto-pause setting is on.
                Device.StartTimer(TimeSpan.FromSeconds(1), () => recStart == _RecStarts && manageIdlePosition());

                // Announcements are skipped while another app is playing audio.
                bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                // Resume is spoken only when some time is already on the clock, and "started" only
                // at zero. _LastSpeek stops the same phrase from being repeated back to back.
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
                LogHelper.WriteLog(string.Format("Error in 'startRec()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// One-second tick: it recomputes duration, updates map placement and counts idle seconds.
        /// Returning false ends this timer once recording stops or the page is left.
        /// </summary>
        bool refreshTimer()
        {
            if (!_TrainingIsStarted || IamOUT)
            {
                return false;
            }

            updateDuration();
            manageMap();

            // _CurrentSpeedA is already in the display unit, so the idle threshold is 1 km/h or 1
            // mi/h depending on the setting.
            if (_CurrentSpeedA < 1)
            {
                _IdlePosition = _IdlePosition + 1;
            }
            else
            {
                _IdlePosition = 0;
            }

            return true;
        }

        /// <summary>
        /// Checks the idle count every second and auto-stops when it reaches the threshold. It ends
        /// itself after an auto-stop, after a manual stop, or when the page is left.
        /// </summary>
        bool manageIdlePosition()
        {
            if (IamOUT)
            {
                return false;
            }

            // Auto-pause only applies after _AutoMapPauseStart seconds (default 30) and when the
            // setting is on. It triggers after _AutoMapPause consecutive one-second ticks (default
            // 5) below speed 1.
            if (_TrainingIsStarted && _CurrentTotalSecondsA > _AutoMapPauseStart && _AutoMapPauseStartBike)
            {
                if (_IdlePosition >= _AutoMapPause)
                {
                    _IdlePosition = 0;
                    // The auto-stop leaves the position handler attached so movement can restart
                    // the training.
                    stopRec(true);
                    return false;
                }
            }
            else if (!_TrainingIsStarted)
            {
                _IdlePosition = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts seconds while not recording and ends once recording starts or the page is left.
        /// </summary>
        bool manageIdle()
        {
            if (_TrainingIsStarted || IamOUT)
            {
                return false;
            }

            _IdleSeconds = _IdleSeconds + 1;
            return true;
        }

        /// <summary>
        /// Pauses recording and stores the elapsed seconds and ghost index. The state changes run
        /// synchronously before the only await, so callers see _TrainingIsStarted false as soon as
        /// it returns. The running timers end on their next tick.
        /// </summary>
        async void stopRec(bool autoStopped = false, bool mute = false)
        {
            try
            {
                // This flag records whether the stop came from the idle monitor. Both startRec and
                // the position handler read it.
                _TrainingAutoStopped = autoStopped;
                if (!SettingsHelper.IsMinimized)
                {
                    _StopButton.Text = AppResources.StopButtonText;
                    _StartStopIcon.Source = "icon1.png";
                }
                _TrainingIsStarted = false;

                // A manual stop detaches the position handler. An auto-stop keeps it so movement
                // can restart recording.
                if (!autoStopped)
                {
                    _Locator.PositionChanged -= Locator_PositionChanged;
                }

                // The elapsed seconds and the ghost's index are persisted on every stop, which is
                // what a later resume reads back.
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
                LogHelper.WriteLog(string.Format("Error in 'stopRec()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Per-point timer that advances the ghost by one recorded point, updates B's labels,
        /// freezes the final distances once the ghost ends, refreshes A's labels, runs the voice
        /// checks and recolours B. It is registered with the RefreshPointInterval period.
        /// </summary>
        bool refreshPoint()
        {
            try
            {
                // On its last tick after a stop, A's speed is zeroed and the labels are refreshed
                // once before the timer ends.
                if (!_TrainingIsStarted || IamOUT)
                {
                    _CurrentSpeedA = 0;
                    refreshUI();
                    return false;
                }
                if (_IdleSeconds > 0)
                {
                    _IdleSeconds = 0;
                }

                //push forward training point... keep listening...
                _TrainingPointShowingIndex++;
                if (_TrainingPoint != null && _TrainingPointCount > _TrainingPointShowingIndex)
                {
                    //update inner label B
                    double totalSpeed = _TrainingPoint[0].Speed;
                    double avSpeed = 0;
                    // Averages and distance for B are only computed from the third point on.
                    // Before that, avSpeed stays 0 and the average label shows 0.
                    if (_TrainingPointShowingIndex > 1)
                    {
                        for (var i = 1; i <= _TrainingPointShowingIndex; i++)
                        {
                            totalSpeed = totalSpeed + _TrainingPoint[i].Speed;
                        }
                        // The average speed is the plain mean of point speeds from index 0 to the
                        // current index. For example, speeds 10, 12 and 14 at index 2 give 36 / 3
                        // = 12.
                        avSpeed = totalSpeed / (_TrainingPointShowingIndex + 1);
                        _CurrentAvgSpeedB = avSpeed;

                        // B's distance is the recorded cumulative distance at the current point,
                        // not a sum computed here.
                        _CurrentDistanceB = _TrainingPoint[_TrainingPointShowingIndex].ProgressiveDistance;
                        double ddistanceB = _CurrentDistanceB;
                        if (_UM == "Mi")
                        {
                            ddistanceB = _CurrentDistanceB * 0.621371;
                        }
                        LayoutHelper.UpdateLabel(ref lblDistanceB, LayoutHelper.GetFormattedKmTeltalioManner(ddistanceB.ToString(), false));

                        // Only a non-empty pace result updates B's pace label.
                        string avgPaceB = LayoutHelper.GetAvgPaceB(_MyTrainingRun, _TrainingRun, ddistanceB, _CurrentTotalSecondsA);
                        if (!string.IsNullOrEmpty(avgPaceB))
                        {
                            LayoutHelper.UpdateLabel(ref lblAvPaceB, avgPaceB);
                        }
                    }

                    // The current point's own speed, shown as B's speed with one decimal.
                    double speed = _TrainingPoint[_TrainingPointShowingIndex].Speed;
                    if (_UM == "Mi")
                    {
                        speed = speed * 0.621371;
                    }
                    LayoutHelper.UpdateLabel(ref lblSpeedB, LayoutHelper.GetFormattedKm(speed.ToString(), "N1", false));
                    LayoutHelper.UpdateLabel(ref lblAvSpeedB, LayoutHelper.GetFormattedKmTeltalioManner(avSpeed.ToString(), false));
                }
                else if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount && !_DistanceFreezed && _CurrentAvgSpeedB > 0)
                {
                    DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                    _DistanceFreezed = true;
                }

                refreshUI();
                // Both announcement checks run on every tick, and each one decides for itself
                // whether its step has been passed.
                if (_VocalHelpKm > 0)
                {
                    speech();
                }
                if (_VocalHelpMinutes > 0)
                {
                    speechMin();
                }

                if (!_RunAlone)
                {
                    manageOppoLabelColor();
                }
                return true; // returns true so it keeps firing
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'refreshPoint()':{0}", ex.Message));
                // Errors keep the timer alive so one bad tick does not halt the ghost replay.
                return true; // returns true so it keeps firing
            }
        }

        /// <summary>
        /// Speaks one text inside an audio session opened before and closed after the speech.
        /// </summary>
        async void speech(string text)
        {
            DependencyService.Get<IAudio>().ActivateSession();
            await CrossTextToSpeech.Current.Speak(text);
            DependencyService.Get<IAudio>().DeActivateSession();
        }

        /// <summary>
        /// Sets all six B value labels to white while the ghost is running and to gray once it has
        /// ended or when there is no ghost. Nothing changes while minimized.
        /// </summary>
        void manageOppoLabelColor()
        {
            try
            {
                if (SettingsHelper.IsMinimized)
                {
                    return;
                }

                Color oppoLabelColor = Color.White;
                // B's labels turn gray once its track has ended, showing frozen values.
                if (_TrainingPoint == null || _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    oppoLabelColor = Color.Gray;
                }
                lblDurationB.TextColor = oppoLabelColor;
                lblDistanceB.TextColor = oppoLabelColor;
                lblSpeedB.TextColor = oppoLabelColor;
                lblAvSpeedB.TextColor = oppoLabelColor;
                lblAvPaceB.TextColor = oppoLabelColor;
                lblKcalB.TextColor = oppoLabelColor;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'manageOppoLabelColor()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Handles every GPS fix while attached. It may restart after an auto-stop, moves A's
        /// circle, accumulates the check distance, computes A's distance and saves a point at most
        /// about every 5 seconds, then updates A's average speed, current speed and GPS indicator.
        /// </summary>
        void Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                // After an auto-stop the PositionChanged handler stays attached, because
                // stopRec(true) does not detach it. Each fix is checked here to decide whether to
                // restart.
                if (!_TrainingIsStarted && _TrainingAutoStopped && _AutoMapPauseStartBike)
                {
                    //when training is stopped automatically by GPS because no speed & distance increase is detected...
                    //in this state sensor polling continues, if GPS speed & distance signal re-starts to increase than
                    //training gets started automatically... otherwise training is kept stopped...

                    if (LocationHelper.DistanceIsChanged(e.Position, _CheckDistanceCurrent))
                    {
                        // The flag is set before calling startRec so that this fix continues into
                        // the recording branch below.
                        _TrainingIsStarted = true;
                        startRec();
                        //distance has increased... re-started automatically...
                    }
                    else
                    {
                        return;
                        //training is kept stopped...
                    }
                }

                // Fixes that arrive before doLocation has created the circles are ignored
                // entirely.
                if (_CircleA == null)
                {
                    return;
                }

                // The GPS position is always stored as A's last position, even when the circle
                // itself is not moved.
                Position position = new Position(e.Position.Latitude, e.Position.Longitude);
                _LastCircleAPosition = position;

                // The live circle A only follows GPS during the first seconds of the auto-pause
                // window, when running alone, or once the ghost track has been used up. Otherwise
                // manageMap and showGhostCircle2 position it.
                if (_CurrentTotalSecondsA <= _AutoMapPauseStart || _RunAlone || (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount))
                {
                    if (!SettingsHelper.IsMinimized)
                        _CircleA.Center = position;
                }

                if (_TrainingIsStarted)
                {
                    // Both timestamps are truncated to whole seconds so the interval since the
                    // last saved point is an integer count of seconds.
                    DateTime dn = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                    DateTime ldate = DateTime.MinValue;
                    if (SavedPoints != null)
                    {
                        if (SavedPoints.Count > 0)
                        {
                            ldate = new DateTime(SavedPoints[SavedPoints.Count - 1].SavedOn.Year, SavedPoints[SavedPoints.Count - 1].SavedOn.Month, SavedPoints[SavedPoints.Count - 1].SavedOn.Day, SavedPoints[SavedPoints.Count - 1].SavedOn.Hour, SavedPoints[SavedPoints.Count - 1].SavedOn.Minute, SavedPoints[SavedPoints.Count - 1].SavedOn.Second);
                        }
                    }

                    // With no saved points ldate is DateTime.MinValue and the span is huge, which
                    // is why difftime is only taken from it when points exist.
                    TimeSpan timeDiff = dn - ldate;
                    // With no saved points yet, the interval is taken as 1 second.
                    int difftime = 1;
                    if (SavedPoints != null)
                    {
                        if (SavedPoints.Count > 0)
                        {
                            difftime = Convert.ToInt32(timeDiff.TotalSeconds);
                        }
                    }

                    if (_isAfterStartOrResumeTrainingPoint && SavedPoints != null)
                    {
                        if (SavedPoints.Count > 0)
                        {
                            // The first fix after a start or resume is treated as 5 seconds apart.
                            // This makes it pass the "> 4" gate below without waiting for the real
                            // gap since the pre-pause point.
                            difftime = 5; //FORCED REFRESH INTERVAL
                        }
                    }

                    // The check distance grows on every fix while recording, whether or not the
                    // fix passes the save gate.
                    updateCheckDistance(e.Position);
                    // A new distance and point are recorded at most about every 5 seconds. The
                    // very first fix of a training is always accepted.
                    if (SavedPoints == null || SavedPoints.Count == 0 || difftime > 4)
                    {
                        // updateDistanceLabel sets _CurrentDistanceA from the last saved point's
                        // distance plus the speed over difftime seconds.
                        updateDistanceLabel(e.Position, difftime);
                        // The first fix after a start or resume only updates the distance and is
                        // not saved, unless there are no saved points at all.
                        if (!_isAfterStartOrResumeTrainingPoint || SavedPoints == null || SavedPoints.Count != 0)
                        {
                            DatabaseHelper.SavePoint(e.Position, _MyTrainingId, _CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, dn, ref SavedPoints, realCadence, _BPMRate, _workOffline);
                        }
                    }
                    // The flag is cleared after any fix while started, so only one fix per start
                    // or resume gets the forced interval.
                    _isAfterStartOrResumeTrainingPoint = false;
                }

                // The helper result is a string. An empty result leaves A's average speed at 0.
                string av = TrainingHelper.GetAvgSpeed(SavedPoints, 0);
                // A's average speed is recomputed from all saved points on every fix.
                _CurrentAvgSpeedA = 0;
                if (!string.IsNullOrEmpty(av))
                {
                    _CurrentAvgSpeedA = double.Parse(av);
                }

                // GPS speed is converted to km/h, and to mi/h when miles are selected.
                double cSpeed = LocationHelper.ConvertSpeedToKmh(float.Parse(e.Position.Speed.ToString()));
                if (_UM == "Mi")
                {
                    cSpeed = cSpeed * 0.621371;
                }
                _CurrentSpeedA = cSpeed;
                // The GPS indicator is refreshed on every fix, including fixes that arrive while
                // paused.
                GPS = LocationHelper.ShowGPSOnOff(e.Position.Accuracy, _Locator);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'Locator_PositionChanged()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Adds one second's worth of distance at the fix's speed to the running check distance,
        /// keeping the previous total in _CheckDistancePrev. Parse errors are logged and leave both
        /// values as they were.
        /// </summary>
        private void updateCheckDistance(Plugin.Geolocator.Abstractions.Position position)
        {
            try
            {
                _CheckDistancePrev = _CheckDistanceCurrent;

                //divide speed to have walking distance: walk speed compared to activity type
                _CheckDistanceCurrent = _CheckDistancePrev + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), 1);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateCheckDistance()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Writes A's distance, speed, pace and average speed to the labels and syncs the stop
        /// button and start/stop icon with _TrainingIsStarted. refreshPoint calls it on every tick.
        /// </summary>
        void refreshUI()
        {

            // The screen is kept on during refreshes on Android only.
            if (Device.RuntimePlatform == Device.Android) {
                DeviceDisplay.KeepScreenOn = true;
            }

            double distA = _CurrentDistanceA;
            if (_UM == "Mi")
            {
                distA = _CurrentDistanceA * 0.621371;
            }
            // A's distance is converted to miles only for display. _CurrentDistanceA itself stays
            // in kilometres.
            LayoutHelper.UpdateLabel(ref lblDistanceA, LayoutHelper.GetFormattedKmTeltalioManner(distA.ToString(), false));
            LayoutHelper.UpdateLabel(ref lblSpeedA, LayoutHelper.GetFormattedKm(_CurrentSpeedA.ToString(), "N1", false));
            // GetAvgPaceA also writes the current pace back into _CurrentAvgPaceA by reference.
            LayoutHelper.UpdateLabel(ref lblAvPaceA, LayoutHelper.GetAvgPaceA(_MyTrainingId, distA, _CurrentTotalSecondsA, ref _CurrentAvgPaceA));
            LayoutHelper.UpdateLabel(ref lblAvSpeedA, LayoutHelper.GetFormattedKmTeltalioManner(_CurrentAvgSpeedA.ToString(), false));

            LayoutHelper.UpdateButtons(ref _StopButton, ref _StartStopIcon, _TrainingIsStarted);
        }

        /// <summary>
        /// Decides each second which player the map follows and where the circles sit. In a
        /// challenge, after the first _AutoMapPauseStart seconds, the leader is shown and the
        /// trailer is placed on the leader's track. Otherwise it only redraws.
        /// </summary>
        void manageMap()
        {
            try
            {
                if (SettingsHelper.IsMinimized)
                {
                    return;
                }

                if (!_RunAlone && _CurrentTotalSecondsA > _AutoMapPauseStart)
                {
                    // The ghost flag is cleared every tick and set again below only when ghost
                    // placement happens.
                    _ShowingGhost = false;
                    // A manual tap on a player icon pins the view until the next tap on the other
                    // icon, so automatic switching is skipped.
                    if (!_ForceSwitch)
                    {
                        // While A is ahead or level, A's real position is shown and the ghost
                        // marks B's place. While B is ahead, B's recorded point is shown and the
                        // camera switches to it.
                        if (_CurrentDistanceA >= _CurrentDistanceB)
                        {
                            _SwitchCircle = false;
                            if (_TrainingPoint != null)
                            {
                                if (_TrainingPoint != null)
                                {
                                    if (_TrainingPointShowingIndex < _TrainingPointCount)
                                    {
                                        _CircleA.Center = _LastCircleAPosition;
                                        _ShowingGhost = true;
                                        showGhostCircle2();
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (_CircleB != null)
                            {
                                if (_TrainingPoint != null)
                                {
                                    if (_TrainingPointCount > _TrainingPointShowingIndex)
                                    {
                                        Position newPosition = new Position(_TrainingPoint[_TrainingPointShowingIndex].Latitude, _TrainingPoint[_TrainingPointShowingIndex].Longitude);
                                        _CircleB.Center = newPosition;
                                        _LastCircleBPosition = newPosition;
                                        _SwitchCircle = true;
                                        _ShowingGhost = true;
                                        showGhostCircle2();
                                    }
                                    else
                                    {
                                        // With no ghost points left, the view returns to A even if
                                        // B leads.
                                        _SwitchCircle = false;
                                    }
                                }
                                else
                                {
                                    _SwitchCircle = false;
                                }
                            }
                            else
                            {
                                _SwitchCircle = false;
                            }
                        }
                    }
                    else
                    {
                        _SwitchCircle = false;
                    }
                }

                refreshMap();
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'manageMap()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Finds the point of a track at a given distance through TrainingHelper.
        /// </summary>
        TrainingPoint getGhostPoint(List<TrainingPoint> pointsToSearch, double distanceToSearch)
        {
            return TrainingHelper.GetTrainingPointAtDistance(pointsToSearch, distanceToSearch);
        }

        /// <summary>
        /// Places the trailing player's circle on the leading player's track at the trailer's
        /// distance. Exceptions are caught without logging, leaving both circles where they were.
        /// </summary>
        void showGhostCircle2()
        {
            try
            {
                double current = _CurrentDistanceB;
                List<TrainingPoint> currentTrainingPoints = SavedPoints;
                // The trailing player's distance is looked up in the leading player's track. This
                // places the trailer's circle on the leader's path at the trailer's distance.
                if (_CurrentDistanceB > _CurrentDistanceA)
                {
                    long host = _TrainingRun.Id;
                    current = _CurrentDistanceA;
                    currentTrainingPoints = _TrainingPoint;
                }

                TrainingPoint tp = TrainingHelper.GetTrainingPointAtDistance(currentTrainingPoints, current);
                // If no point is found at that distance, this falls back to the first saved point
                // of the user's own track.
                if (tp == null && SavedPoints.Count > 0)
                {
                    tp = SavedPoints[0];
                }
                if (tp == null)
                {
                    return;
                }

                Position newPosition = new Position(tp.Latitude, tp.Longitude);

                // With A ahead or level, B's circle moves onto A's own track. With B ahead, A's
                // circle moves onto B's recorded track.
                if (_CurrentDistanceA >= _CurrentDistanceB)
                {
                    if (_CircleB != null)
                    {
                        _CircleB.Center = newPosition;
                    }
                    _LastCircleBPosition = newPosition;
                }
                else
                {
                    if (_CircleA != null)
                    {
                        _CircleA.Center = newPosition;
                    }
                    _LastCircleAPosition = newPosition;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Distance-step announcement. In a challenge it says how far A is ahead of or behind B. In
        /// solo mode it says A's distance followed by average speed for biking or average pace
        /// otherwise. It speaks only when the vocal type is "Km", no other audio plays and the
        /// trial has not expired.
        /// </summary>
        async void speech()
        {
            try
            {
                double distance = _CurrentDistanceA;

                // A distance announcement fires each time the distance passes another multiple of
                // _VocalHelpKm beyond the last announced one.
                if (distance - _VocalHelpKmCounter >= _VocalHelpKm)
                {
                    bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                    string text = String.Empty;
                    if (!_RunAlone)
                    {
                        double distanceToCompletePocket = 0;
                        // Distances under one unit are spoken in small units: km converts to
                        // metres, and miles use 5280 feet per mile. For example, 0.4 mi is spoken
                        // as 2112.
                        int mtConv = 1000;
                        if (_UM == "Mi")
                        {
                            mtConv = 5280;
                        }
                        // A strictly ahead of B uses the ahead phrasing. A level with or behind B
                        // uses the behind phrasing with the gap B minus A.
                        if (distance > _CurrentDistanceB)
                        {
                            text = AppResources.VocalHelpText1b;
                            string um = AppResources.Km;
                            distanceToCompletePocket = distance - _CurrentDistanceB;
                            if (_UM == "Mi")
                            {
                                um = AppResources.Miles;
                                distanceToCompletePocket = distanceToCompletePocket * 0.621371;
                            }
                            if ((distanceToCompletePocket) < 1)
                            {
                                distanceToCompletePocket = Convert.ToInt32(distanceToCompletePocket * mtConv);
                                um = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    um = AppResources.Foot;
                                }
                            }
                            // Rounds to one decimal. Values converted to small units are already
                            // whole numbers. For example, a 1.234 km gap is spoken as 1.2.
                            distanceToCompletePocket = Math.Round(distanceToCompletePocket, 1);
                            text = $"{text} {distanceToCompletePocket.ToString()} {um} {AppResources.VocalHelpText2b}";
                        }
                        else
                        {
                            text = AppResources.VocalHelpText1;
                            string um = AppResources.Km;
                            distanceToCompletePocket = _CurrentDistanceB - distance;
                            if (_UM == "Mi")
                            {
                                um = AppResources.Miles;
                                distanceToCompletePocket = distanceToCompletePocket * 0.621371;
                            }
                            if ((distanceToCompletePocket) < 1)
                            {
                                distanceToCompletePocket = Convert.ToInt32(distanceToCompletePocket * mtConv);
                                um = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    um = AppResources.Foot;
                                }
                            }
                            distanceToCompletePocket = Math.Round(distanceToCompletePocket, 1);
                            text = $"{text} {distanceToCompletePocket.ToString()} {um} {AppResources.VocalHelpText2}";
                        }
                    }
                    else
                    {
                        // Solo text has two lines separated by a newline, which the speaking
                        // branch below splits and speaks one at a time.
                        double avSpeed = Math.Round(_CurrentAvgSpeedA, 1);
                        string um = AppResources.Km;
                        string pum = AppResources.PerKm;
                        string km3 = AppResources.VocaleHelpMessageAlone3;
                        double umDistance = distance;
                        if (_UM == "Mi")
                        {
                            um = AppResources.Miles;
                            pum = AppResources.PerMile;
                            km3 = AppResources.VocaleHelpMessageAlone3MI;
                            avSpeed = Math.Round(_CurrentAvgSpeedA * 0.621371, 1);
                            umDistance = distance * 0.621371;
                        }
                        text = $"{AppResources.VocaleHelpMessageAlone1}";
                        text = $"{text} {Math.Round(umDistance, 1).ToString()} {um}.";

                        if (_TrainingType == "Biking")
                        {
                            text = $"{text}\n{AppResources.VocaleHelpMessageAlone2} {avSpeed.ToString()} {km3}.";
                        }
                        else
                        {
                            text = $"{text}\n{AppResources.VocaleHelpMessageAlone4} {LocationHelper.GetAvgPaceText(LayoutHelper.GetFormattedMinute(_CurrentAvgPaceA.ToString()))} {pum}";
                        }
                    }

                    // The counter snaps to the last whole multiple crossed, so after a gap only
                    // the latest step is announced. For example, with a step of 1 and a distance
                    // of 3.6, module is 4 after rounding and the counter becomes 4.
                    int module = Convert.ToInt32((float)distance / _VocalHelpKm);
                    _VocalHelpKmCounter = _VocalHelpKm * module;

                    // Speech needs the vocal type to match. "Km" announcements are only spoken
                    // when the type is "Km", and minute announcements only when it equals
                    // AppResources.Minutes.
                    if (!otherAudioPlaying && _VocalHelpOn && _VocalType == "Km" && !_IsTrialExpired && !_RunAlone)
                    {
                        _LastSpeek = text;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(text);
                        DependencyService.Get<IAudio>().DeActivateSession();
                    }
                    else if (!otherAudioPlaying && _VocalHelpOn && _VocalType == "Km" && !_IsTrialExpired && _RunAlone)
                    {
                        // For solo runs the text is split on newline and spoken line by line.
                        var list = text.Split('\n');
                        for (var i = 0; i < list.Length; i++)
                        {
                            _LastSpeek = list[i];
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(list[i]);
                            DependencyService.Get<IAudio>().DeActivateSession();
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'speech()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Time-step announcement with the same texts as the distance announcement. It fires when
        /// another _VocalHelpMinutes have passed since the last announced minute and speaks only
        /// when the vocal type equals AppResources.Minutes. It reads the training from the database
        /// on every call.
        /// </summary>
        async void speechMin()
        {
            try
            {
                Training currentTraining = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                if (currentTraining == null)
                {
                    return;
                }
                double distance = _CurrentDistanceA;
                // The elapsed minutes are wall-clock time since the stored StartOn, so paused time
                // counts here, unlike _CurrentTotalSecondsA.
                double currentDuration = (DateTime.Now - currentTraining.StartOn).TotalMinutes;

                // For example, with a 5-minute step, a counter of 10 and 15.2 minutes elapsed, 5.2
                // is at least 5, so it fires and the counter becomes 15.
                if (currentDuration - _VocalHelpMinutesCounter >= _VocalHelpMinutes)
                {
                    bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                    string text = String.Empty;

                    if (!_RunAlone)
                    {
                        double distanceToCompletePocket = 0;
                        int mtConv = 1000;
                        if (_UM == "Mi")
                        {
                            mtConv = 5280;
                        }
                        if (distance > _CurrentDistanceB)
                        {
                            text = AppResources.VocalHelpText1b;
                            string um = AppResources.Km;
                            distanceToCompletePocket = distance - _CurrentDistanceB;
                            if (_UM == "Mi")
                            {
                                um = AppResources.Miles;
                                distanceToCompletePocket = distanceToCompletePocket * 0.621371;
                            }
                            if ((distanceToCompletePocket) < 1)
                            {
                                distanceToCompletePocket = Convert.ToInt32(distanceToCompletePocket * mtConv);
                                um = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    um = AppResources.Foot;
                                }
                            }
                            distanceToCompletePocket = Math.Round(distanceToCompletePocket, 1);
                            text = $"{text} {distanceToCompletePocket.ToString()} {um} {AppResources.VocalHelpText2b}";
                        }
                        else
                        {
                            text = AppResources.VocalHelpText1;
                            string um = AppResources.Km;
                            distanceToCompletePocket = _CurrentDistanceB - distance;
                            if (_UM == "Mi")
                            {
                                um = AppResources.Miles;
                                distanceToCompletePocket = distanceToCompletePocket * 0.621371;
                            }
                            if ((distanceToCompletePocket) < 1)
                            {
                                distanceToCompletePocket = Convert.ToInt32(distanceToCompletePocket * mtConv);
                                um = AppResources.VocaleHelpMessage4;
                                if (_UM == "Mi")
                                {
                                    um = AppResources.Foot;
                                }
                            }
                            distanceToCompletePocket = Math.Round(distanceToCompletePocket, 1);
                            text = $"{text} {distanceToCompletePocket.ToString()} {um} {AppResources.VocalHelpText2}";
                        }
                    }
                    else
                    {
                        double avSpeed = Math.Round(_CurrentAvgSpeedA, 1);
                        string um = AppResources.Km;
                        string pum = AppResources.PerKm;
                        string km3 = AppResources.VocaleHelpMessageAlone3;
                        double umDistance = distance;
                        if (_UM == "Mi")
                        {
                            um = AppResources.Miles;
                            pum = AppResources.PerMile;
                            km3 = AppResources.VocaleHelpMessageAlone3MI;
                            avSpeed = Math.Round(_CurrentAvgSpeedA * 0.621371, 1);
                            umDistance = distance * 0.621371;
                        }
                        text = $"{AppResources.VocaleHelpMessageAlone1}";
                        text = $"{text} {Math.Round(umDistance, 1).ToString()} {um}.";

                        if (_TrainingType == "Biking")
                        {
                            text = $"{text}\n{AppResources.VocaleHelpMessageAlone2} {avSpeed.ToString()} {km3}.";
                        }
                        else
                        {
                            text = $"{text}\n{AppResources.VocaleHelpMessageAlone4} {LocationHelper.GetAvgPaceText(LayoutHelper.GetFormattedMinute(_CurrentAvgPaceA.ToString()))} {pum}";
                        }
                    }

                    // The counter truncates to whole minutes, so the next announcement comes
                    // _VocalHelpMinutes later.
                    _VocalHelpMinutesCounter = (int)currentDuration;

                    if (!otherAudioPlaying && _VocalHelpOn && _VocalType == AppResources.Minutes && !_RunAlone && !_IsTrialExpired)
                    {
                        _LastSpeek = text;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(text);
                        DependencyService.Get<IAudio>().DeActivateSession();
                    }
                    else if (!otherAudioPlaying && _VocalHelpOn && _VocalType == AppResources.Minutes && _RunAlone && !_IsTrialExpired)
                    {
                        var list = text.Split('\n');
                        for (var i = 0; i<list.Length; i++)
                        {
                            _LastSpeek = list[i];
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(list[i]);
                            DependencyService.Get<IAudio>().DeActivateSession();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'speechMin()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Recomputes A's elapsed seconds from the backdated start time and updates the duration
        /// and kcal labels for A and, while B's run lasts, for B. It is only called from
        /// refreshTimer, after startRec has set _StartNOW.
        /// </summary>
        void updateDuration()
        {
            try
            {
                // Convert.ToInt32 rounds the seconds to the nearest whole second.
                _CurrentTotalSecondsA = Convert.ToInt32((DateTime.Now.ToLocalTime()-_StartNOW).TotalSeconds);
                double s = _CurrentTotalSecondsA;

                string ss = s.ToString();

                LayoutHelper.UpdateLabel(ref lblDurationA, LayoutHelper.GetFormattedDuration(ss));
                if (_TrainingRun != null) 
                {
                    // B's duration only mirrors A's clock while A is still within the length of
                    // the recorded run and the ghost has points left.
                    if((_TrainingRun.EndOn.ToLocalTime() - _TrainingRun.StartOn.ToLocalTime()).TotalSeconds >= s) {
                        if(_TrainingPointShowingIndex < _TrainingPointCount) {
                            LayoutHelper.UpdateLabel(ref lblDurationB, LayoutHelper.GetFormattedDuration(ss));
                        }
                    }
                }
                string kcalVar = LayoutHelper.GetFormattedKcal(LayoutHelper.GetKcalFromDuration(_CurrentTotalSecondsA, _TrainingType));
                LayoutHelper.UpdateLabel(ref lblKcalA, kcalVar);
                // Calories are estimated from duration and activity type alone. B shows the same
                // value until its track ends.
                if (_TrainingRun != null && _TrainingPointShowingIndex < _TrainingPointCount)
                {
                    LayoutHelper.UpdateLabel(ref lblKcalB, kcalVar);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateDuration()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets _CurrentDistanceA to the last saved point's cumulative distance plus the distance
        /// covered at the fix's speed over the given seconds. Each estimate therefore builds on the
        /// stored total, not on the previous estimate. With no saved point the base is 0.
        /// </summary>
        void updateDistanceLabel(Plugin.Geolocator.Abstractions.Position position, int seconds)
        {
            try
            {
                TrainingPoint tp = TrainingHelper.GetLastSavedDistance(SavedPoints);
                double distanceCalc = 0;
                if (tp != null)
                {
                    distanceCalc = tp.ProgressiveDistance;
                }

                //divide speed to have walking distance: walk speed compared to activity type
                _CurrentDistanceA = distanceCalc + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), seconds);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateDistanceLabel()':{0}", ex.Message));
            }
        }
        #endregion
        #endregion

        #region FORM EVENTS
        /// <summary>
        /// No cleanup happens here. Timers and the position handler are released through
        /// handleDisappearing when this page navigates away by itself.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Stops GPS listening on the shared locator.
        /// </summary>
        async void stopListening()
        {
            await _Locator.StopListeningAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        #endregion

        #region Arrow Buttons
        /// <summary>
        /// Shows the loading indicator and passes the tap to doAction on a background task.
        /// Exceptions raised inside doAction's main-thread work are handled there, not here.
        /// </summary>
        private void _StopButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                LayoutHelper.ShowLoading(true, false);
                // Work is queued off the click, and doAction then marshals back to the main
                // thread. The button text, compared against resource strings, decides whether this
                // is a start, a pause or a finish.
                Task t = Task.Run(() =>
                {
                    doAction(sender);
                });
            }
            catch (Exception ex)
            {
                LayoutHelper.ShowLoading(false, false);
                LogHelper.WriteLog(string.Format("Error in '_StopButton_Clicked()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Runs on the main thread and acts on the button text: start, pause with a choice to
        /// complete or resume, or finish. Every path hides the loading indicator.
        /// </summary>
        async void doAction(object sender)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                Button btn = sender as Button;
                if (btn == null || string.IsNullOrEmpty(btn.Text))
                {
                    LayoutHelper.ShowLoading(false, false);
                    return;
                }
                // Start: a challenge notification is sent only when the ghost belongs to a
                // different server user, then recording starts.
                if (btn.Text == AppResources.StartActivityLabel)
                {
                    User myCurrentUser = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
                    // A challenge push is sent only when the ghost belongs to another user.
                    if (_TrainingRun != null && myCurrentUser != null && myCurrentUser.IdFromServer != _TrainingRun.UserIdFromServer)
                    {
                        DependencyService.Get<IService>().SendChallengePush((int)myCurrentUser.IdFromServer, (int)_TrainingRun.IdFromServer);
                    }
                    startRec();
                    LayoutHelper.ShowLoading(false, false);
                }
                else if (btn.Text == AppResources.PauseActivityLabel)
                {
                    stopRec();
                    LayoutHelper.ShowLoading(false, false);
                    // After a pause the user chooses between completing (true) and resuming.
                    if (await DisplayAlert("Pause", AppResources.PausePopupText, AppResources.PopupPausedComplete, AppResources.PopupPausedResume))
                    {
                        await ActivityCompleted();
                    }
                    else 
                    {
                        startRec();
                    }
                }
                else
                {
                    // With an expired trial the finish button leaves to StartPage without
                    // completing the training.
                    if (_IsTrialExpired)
                    {
                        bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();
                        if (!otherAudioPlaying && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                        {
                            _LastSpeek = AppResources.StopButtonText;
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                            DependencyService.Get<IAudio>().DeActivateSession();
                        }

                        StartPage p = new StartPage();
                        NavigationPage.SetHasNavigationBar(p, false);
                        await Navigation.PushAsync(p);
                        LayoutHelper.ShowLoading(false, false);
                        handleDisappearing();
                        Navigation.RemovePage(this);
                    }
                    else {
                        await ActivityCompleted();
                    }
                }
                }
                catch (Exception err)
                {
                    // An error message containing "busy", in any case, also shows a busy alert to
                    // the user. Every error is logged and hides the loader.
                    if (err.Message.ToLower().Contains("busy") == true) {
                        await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                    }
                    LogHelper.WriteLog(string.Format("Error in 'doAction()':{0}", err.Message));
                    LayoutHelper.ShowLoading(false, false);
                }
            });
        }

        /// <summary>
        /// Finishes the training: it may announce the stop, writes the final distances if not yet
        /// frozen, marks the training completed with its points, updates the completed counter, may
        /// announce the result, then replaces this page with the snapshot page. Errors are logged
        /// and leave the user on this page.
        /// </summary>
        private async Task ActivityCompleted()
        {
            try
            {
                LayoutHelper.ShowLoading(true, false);
                bool otherAudioPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();
                if (!otherAudioPlaying && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                {
                    _LastSpeek = AppResources.StopButtonText;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                    DependencyService.Get<IAudio>().DeActivateSession();
                }
                // The final distances are written only if refreshPoint has not already frozen them
                // when the ghost ended.
                if (!_DistanceFreezed)
                {
                    DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                    _DistanceFreezed = true;
                }

                //silently confirm training on first player device and save it into local db...
                DatabaseHelper.SetTrainingAsCompleted(_MyTrainingId, SavedPoints);
                DatabaseHelper.UpdateCompletedTrainingsCounter(SettingsHelper.LoggedUserId);

                Training t = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                // The winner or loser phrase is spoken only in a challenge, when both the user's
                // record and the opponent run exist.
                if (t != null && _TrainingRun != null)
                {
                    string label = AppResources.LabelWinner;
                    if (!TrainingHelper.AmIWinner(t, _TrainingRun))
                    {
                        label = AppResources.LabelLoser;
                    }
                    TrainingHelper.SpeechText(label);
                }

                // A snapshot type of MySelf means the ghost was recorded by the same server user.
                SnapshotType st = SnapshotType.Challenge;
                if (_RunAlone)
                {
                    st = SnapshotType.Alone;
                }
                else if (_TrainingRun != null && t != null && t.UserIdFromServer == _TrainingRun.UserIdFromServer)
                {
                    st = SnapshotType.MySelf;
                }
                // The snapshot page receives both tracks and both final distances.
                _SnapshotPage = new SnapshotPage(t, _TrainingRun, SavedPoints, _TrainingPoint, _CurrentDistanceA, _CurrentDistanceB, st);
                NavigationPage.SetHasNavigationBar(_SnapshotPage, false);
                await Navigation.PushAsync(_SnapshotPage);
                LayoutHelper.ShowLoading(false, false);
                handleDisappearing();
                Navigation.RemovePage(this);
            }
            catch (Exception err)
            {
                if (err.Message.ToLower().Contains("busy") == true) {
                    await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                }
                LogHelper.WriteLog(string.Format("Error in 'ActivityCompleted()':{0}", err.Message));
                LayoutHelper.ShowLoading(false, false);
            }
        }

        /// <summary>
        /// Set by handleDisappearing and read by every timer callback. Once true, each timer
        /// returns false on its next tick.
        /// </summary>
        bool IamOUT = false;
        /// <summary>
        /// Start counter. Each startRec tags its timers with the current value, and a timer stops
        /// as soon as the value has moved on.
        /// </summary>
        int _RecStarts = 0;

        /// <summary>
        /// Setting IamOUT makes every running timer return false on its next tick. The
        /// text-to-speech instance is disposed, so this must run only when the page is being left.
        /// </summary>
        void handleDisappearing()
        {
            // A started training is stopped with the pause announcement unless _DontStop is set.
            if (_TrainingIsStarted && !_DontStop)
            {
                stopRec();
            }
            else if (_TrainingAutoStopped)
            {
                // An auto-stop left the position handler attached; the page is left, so it goes.
                _Locator.PositionChanged -= Locator_PositionChanged;
            }
            // Setting both flags here makes every remaining timer end on its next tick, whatever
            // state it was in.
            IamOUT = true;
            _TrainingIsStarted = false;
            (CrossTextToSpeech.Current as IDisposable)?.Dispose();
            CrossTextToSpeech.Dispose();
            GC.Collect();
        }

        /// <summary>
        /// Clears both leave flags so timers started afterwards can run again.
        /// </summary>
        void handleAppearing()
        {
            _DontStop = false;
            IamOUT = false;
        }

        #endregion

        bool _PanelShowing = false;
        /// <summary>
        /// Start time backdated by the seconds already recorded. updateDuration measures against
        /// it.
        /// </summary>
        DateTime _StartNOW;
        /// <summary>
        /// A's average speed from saved points and B's mean point speed. B's value must be positive
        /// before refreshPoint freezes the final distances.
        /// </summary>
        double _CurrentAvgSpeedA = 0;
        double _CurrentAvgSpeedB = 0;
        double _PrevDistance = 0;
        /// <summary>
        /// A's current average pace, written back by LayoutHelper.GetAvgPaceA through a ref
        /// argument and saved with each point.
        /// </summary>
        double _CurrentAvgPaceA = 0;
        /// <summary>
        /// A's current GPS speed in the display unit. Below 1 it counts as idle.
        /// </summary>
        double _CurrentSpeedA = 0;
        /// <summary>
        /// Set while manageMap is placing a circle on a recorded track. It is passed to RefreshMap.
        /// </summary>
        bool _ShowingGhost = false;
        /// <summary>
        /// A's elapsed recorded seconds. Pauses do not add to it because startRec backdates the
        /// start. It is stored on every stop.
        /// </summary>
        int _CurrentTotalSecondsA = 0;
        /// <summary>
        /// A's distance in kilometres, based on the last saved point.
        /// </summary>
        double _CurrentDistanceA = 0;
        /// <summary>
        /// When true, handleDisappearing leaves a running training recording instead of stopping
        /// it.
        /// </summary>
        bool _DontStop = false;
        DateTime _LastIdleUpdate;
        double _XY = 0;
        double _Z = 0;
        /// <summary>
        /// Snapshot page created when the training is completed.
        /// </summary>
        SnapshotPage _SnapshotPage;
    }
}
