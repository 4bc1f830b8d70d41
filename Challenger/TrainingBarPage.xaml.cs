/*
 * Runs a live training session on one page, compared against a stored run. The "A" labels and the
 * first bar show the current session; the "B" labels and the second bar replay the stored points,
 * one point per graph tick. The constructor reads settings, builds the UI with drawContent and
 * calls startRec. startRec attaches the position handler and starts three timers. Position events
 * compute distance A and save points, while refreshGraph advances the replay, updates the labels
 * and triggers spoken progress. Pausing, auto-pause and resume toggle the shared
 * _TrainingIsStarted flag, which ends the timers; leaving the page sets IamOUT, and completing the
 * session goes to the snapshot page.
 */
using System;
using System.Collections.Generic;
using Plugin.Geolocator.Abstractions;

using Xamarin.Forms;
using System.Linq;
using XFShapeView;
using Challenger.Resources;
using Xamarin.Forms.GoogleMaps;
using Plugin.TextToSpeech;
using Plugin.Connectivity;
using Plugin.Geolocator;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Challenger
{
    public partial class TrainingBarPage : ContentPage
    {
        /// <summary>
        /// Geolocator whose PositionChanged event feeds _Locator_PositionChanged; startRec and
        /// doLocation start listening on it only when it is not already listening.
        /// </summary>
        private IGeolocator _Locator;
        /// <summary>
        /// Supplies the Timeout and MinDistance values passed to StartListeningAsync and
        /// GetPositionAsync.
        /// </summary>
        private LocationHelper myLoc;

        private long _SelectedRunId;
        /// <summary>
        /// The stored run being raced. Its StartOn is shown under the opponent name, its length
        /// caps the B duration label, and it is passed to AmIWinner and the snapshot page.
        /// </summary>
        private Training _TrainingRun;
        /// <summary>
        /// Summary of the stored run, read only in drawContent to prefill the B labels when the
        /// replay has already passed its last point.
        /// </summary>
        private TrainingStat _TrainingStat;
        /// <summary>
        /// Stored points replayed by refreshGraph; each point supplies Speed and
        /// ProgressiveDistance for the B side.
        /// </summary>
        private List<TrainingPoint> _TrainingPoint;
        /// <summary>
        /// Replay cursor into _TrainingPoint, incremented once per refreshGraph tick; once it
        /// reaches _TrainingPointCount the replay is over, the B labels turn gray and distances are
        /// frozen.
        /// </summary>
        private int _TrainingPointShowingIndex;
        /// <summary>
        /// Copy of points.Count taken in the constructor; every replay bound check compares against
        /// it.
        /// </summary>
        private int _TrainingPointCount;
        /// <summary>
        /// Local id of the session being recorded, the key for every DatabaseHelper, TrainingHelper
        /// and LocationHelper call on this page.
        /// </summary>
        private long _MyTrainingId;
        /// <summary>
        /// True while recording. The one-second timers and refreshGraph end on their first tick
        /// after it turns false, and manageIdle ends once it is true again.
        /// </summary>
        private bool _TrainingIsStarted;
        /// <summary>
        /// Target distance: the divisor in updateBox, so a distance equal to it fills a whole bar,
        /// and the text of the label between the two bars.
        /// </summary>
        private float _Distance;
        /// <summary>
        /// Set by startRec and cleared after the next position event, so the first fix after a
        /// start or resume is handled specially in _Locator_PositionChanged.
        /// </summary>
        private bool _isAfterStartOrResumeTrainingPoint;

        /// <summary>
        /// Header menu icon; its tap recognizer is wired to TapGesture_Tapped.
        /// </summary>
        private Image menuIcon;
        /// <summary>
        /// Toolbar images in display order; _StartStopIcon is always first, followed by the names
        /// from GetToolbarIconsName.
        /// </summary>
        private List<Image> toolbarIcons;

        /// <summary>
        /// Stat labels in pairs: each "A" label shows the current session and each "B" label shows
        /// the stored run at the replay cursor.
        /// </summary>
        private Label lblDistanceA;
        private Label lblDistanceB;
        private Label lblSpeedA;
        private Label lblSpeedB;
        private Label lblAvPaceA;
        private Label lblAvPaceB;
        private Label lblAvSpeedA;
        private Label lblAvSpeedB;
        private Label lblHeartRatePercA;
        private Label lblHeartRatePercB;
        private Label lblDurationA;
        private Label lblDurationB;
        private Label lblKcalA;
        private Label lblKcalB;

        /// <summary>
        /// Black outer frames of the two bars, each _BoxHeight tall; box1 is the current session
        /// and box2 the stored run.
        /// </summary>
        private ShapeView box1;
        private ShapeView box2;
        /// <summary>
        /// Yellow fills anchored to the bottom of their frames, starting at height 0; updateBox
        /// grows them as distance increases.
        /// </summary>
        private ShapeView boxInside1;
        private ShapeView boxInside2;

        /// <summary>
        /// Chooses between the map layout and the two-bar layout in drawContent; in map mode
        /// doLocation also runs.
        /// </summary>
        private bool _MapMode;

        /// <summary>
        /// Passed by ref to PlayBgAudio, which uses it to track the background audio on/off state.
        /// </summary>
        private bool _MusicOn;

        /// <summary>
        /// Toolbar start/pause icon. startRec sets its source to iconPause.png and stopRec to
        /// icon1.png, and the icon tap handler switches on that file name.
        /// </summary>
        private Image _StartStopIcon;
        /// <summary>
        /// Stop/pause button; doAction decides what to do from its current text.
        /// </summary>
        private Button _StopButton;

        /// <summary>
        /// Full height of a bar in layout units: a distance equal to _Distance gives a fill of
        /// exactly 200.
        /// </summary>
        private const int _BoxHeight = 200;
        /// <summary>
        /// Vocal help intervals read from settings (minutes and distance). A value of 0 disables
        /// that announcer, because refreshGraph calls speechMin and speech only when their interval
        /// is positive.
        /// </summary>
        private int _VocalHelpMinutes;
        private float _VocalHelpKm;
        /// <summary>
        /// Thresholds already announced, carried across page switches through the constructor and
        /// goToMap so the map page and this page continue the same schedule.
        /// </summary>
        private float _VocalHelpKmCounter;
        private int _VocalHelpMinutesCounter;
        /// <summary>
        /// Distance of the stored run at the replay cursor. It starts from the cDistance argument,
        /// is updated by refreshGraph, and is compared against the current distance for the
        /// auto-switch and the spoken lead.
        /// </summary>
        private double _CurrentDistanceB;
        /// <summary>
        /// Read once per page. When true, the interval announcements are silenced and the stop
        /// button leaves for StartPage without completing the training.
        /// </summary>
        private bool _IsTrialExpired;

        /// <summary>
        /// When false, the position handler opens the map page by itself once the current total
        /// distance reaches _CurrentDistanceB; when true, that automatic switch never happens.
        /// </summary>
        private bool _ForceSwitch;

        /// <summary>
        /// Ticks counted by manageIdle while paused; refreshGraph resets it on its next run.
        /// </summary>
        private int _IdleSeconds;
        /// <summary>
        /// Consecutive seconds below speed 1, counted by refreshTimer; manageIdlePosition
        /// auto-pauses when it reaches _AutoMapPause.
        /// </summary>
        private int _IdlePosition;

        /// <summary>
        /// Set when recording was paused by idleness. The position handler stays attached in that
        /// state so movement can resume recording without a tap.
        /// </summary>
        private bool _TrainingAutoStopped;

        /// <summary>
        /// Once true, SetPlayersDistance is not called again; it is set by refreshGraph at the end
        /// of the replay or by ActivityCompleted.
        /// </summary>
        private bool _DistanceFreezed;

        /// <summary>
        /// Idle seconds needed before auto-pause; a setting of 0 or one that cannot be parsed
        /// becomes 5.
        /// </summary>
        private int _AutoMapPause;
        /// <summary>
        /// Session seconds that must pass before auto-pause may trigger; a setting of 0 or one that
        /// cannot be parsed becomes 30.
        /// </summary>
        private int _AutoMapPauseStart;

        /// <summary>
        /// Last text sent to text-to-speech. Each announcement is skipped when its text equals
        /// this, so the same phrase is never spoken twice in a row.
        /// </summary>
        private string _LastSpeek;
        /// <summary>
        /// Activity type passed to GetKcalFromDuration and forwarded to the map page; the
        /// constructor default is "Running".
        /// </summary>
        private string _TrainingType;

        /// <summary>
        /// Setting that enables both auto-pause in manageIdlePosition and auto-resume in the
        /// position handler.
        /// </summary>
        private bool _AutoMapPauseStartBike;

        /// <summary>
        /// Points saved for this session. DatabaseHelper.SavePoint receives it by ref, the SavedOn
        /// of its last element gives the gap to the current fix, and it is handed to the completion
        /// and snapshot calls.
        /// </summary>
        List<TrainingPoint> SavedPoints;

        /// <summary>
        /// Database record of the session itself, loaded in the constructor and passed to
        /// GetAvgPaceB.
        /// </summary>
        private Training _MyTrainingRun;
        /// <summary>
        /// Passed through unchanged to the map page.
        /// </summary>
        private bool _SnapshotTaken;

        /// <summary>
        /// Running distance that adds one second of travel at the reported speed per position
        /// event; while auto-stopped, DistanceIsChanged compares new fixes against the current
        /// value to detect movement.
        /// </summary>
        private double _CheckDistanceCurrent;
        private double _CheckDistancePrev;
        /// <summary>
        /// GPS indicator in the header row of the stats grid, colored by the GPS property.
        /// </summary>
        private Label lblGPS;
        /// <summary>
        /// Unit code: when it is "Mi", distances and speeds are multiplied by 0.621371 (kilometres
        /// to miles) before display or speech.
        /// </summary>
        private string _UM = "Km";

        private int _UserEta;
        /// <summary>
        /// Selects the active announcer: "Km" lets speech() talk and AppResources.Minutes lets
        /// speechMin() talk. When the setting is empty the constructor picks a value.
        /// </summary>
        private string _VocalType = "";
        /// <summary>
        /// Master switch for all spoken messages, toggled by the mute icons.
        /// </summary>
        private bool _VocalHelpOn = true;


        /// <summary>
        /// Forwarded to SavePoint and to the map page.
        /// </summary>
        private bool _workOffline;
        /// <summary>
        /// Toolbar grid kept so the mute handlers can find and swap the mute icon.
        /// </summary>
        private Grid _ToolbarGrid;

        /// <summary>
        /// Start time shifted back by the seconds already recorded, so that now minus this value
        /// gives the total active duration across pauses.
        /// </summary>
        private DateTime _StartNOW;
        /// <summary>
        /// Set by handleDisappearing; every timer callback returns false once it is set, so no
        /// timer keeps running for a page that has been left.
        /// </summary>
        private bool IamOUT;
        /// <summary>
        /// Generation number of the current startRec call; each timer registered there keeps
        /// running only while its captured number still matches.
        /// </summary>
        private int _RecStarts;
        /// <summary>
        /// Position marker on the map, created by doLocation and moved on each position event; in
        /// bar mode it stays null.
        /// </summary>
        private Circle _CircleA;
        private Xamarin.Forms.GoogleMaps.Position _LastCircleAPosition;
        /// <summary>
        /// Assigned only in map mode, so in bar mode it stays null and the position handler skips
        /// map updates.
        /// </summary>
        private Xamarin.Forms.GoogleMaps.Map map;
        /// <summary>
        /// Values for the current session, recomputed by the position handler and refreshUI.
        /// _CurrentAvgPaceA is filled through a ref by GetAvgPaceA and stored with the next saved
        /// point.
        /// </summary>
        private double _CurrentAvgPaceA;
        private double _CurrentAvgSpeedA;
        private double _CurrentSpeedA;
        private double _PrevDistance;
        private double _CurrentAvgSpeedB;
        private double _CurrentDistanceA;
        /// <summary>
        /// Elapsed active seconds, recomputed each second by updateDuration; it is persisted by
        /// stopRec and used by startRec to shift _StartNOW.
        /// </summary>
        private int _CurrentTotalSecondsA;
        /// <summary>
        /// Set to false by the constructor; handleDisappearing stops a running recording only while
        /// it is false.
        /// </summary>
        private bool _DontStop;
        private SnapshotPage _SnapshotPage;
        private string _GPS = "off";

        /// <summary>
        /// Text state of the GPS indicator as returned by ShowGPSOnOff; setting it recolors lblGPS.
        /// </summary>
        public string GPS
        {
            get
            {
                return _GPS;
            }
            set
            {
                // "off" turns the indicator red and any other value turns it green; the field is
                // stored before the color changes.
                _GPS = value;
                if (value == "off")
                {
                    LayoutHelper.UpdateLabelColor(ref lblGPS, Color.Red);
                    return;
                }
                LayoutHelper.UpdateLabelColor(ref lblGPS, Color.Green);
            }
        }

        /// <summary>
        /// Builds the page either fresh or from state handed over by the map page (counters,
        /// duration, distances, saved points), then starts recording muted so no start or resume
        /// phrase is spoken. An exception at any step is logged, and the steps after it do not run.
        /// </summary>
        public TrainingBarPage(long trainingId, Training trainingRun, TrainingStat trainingStat, List<TrainingPoint> points, int trainingPointIndex,
            float distance, bool mapMode = false, float vocalHelpKmCounter = 0, int vocalHelpMinutesCounter = 0, bool forceSwitch = false, int totalDuration = 0,
            bool distanceFreezed = false, double cDistance = 0, string trainingType = "Running", List<TrainingPoint> savedPoints = null, bool snapshotTaken = false, bool workOffline = false)
        {

            try
            {

                InitializeComponent();


                // Flags restored from the caller, forwarded again when switching to the map.
                _workOffline = workOffline;

                _SnapshotTaken = snapshotTaken;


                SettingsHelper.CurrentWindowName = "TrainingBarPage";

                // Applies this page's orientation rules; CurrentWindowName is set just before.
                DeviceHelper.ManageOrientationForCurrentPage();

                _UserEta = DatabaseHelper.GetUserEta();

                // Created before drawContent, because drawContent places this label in the stats
                // grid by ref.
                lblGPS = LayoutHelper.CreateLabel("GPS", 0, Color.Red, Color.Black,
                LayoutOptions.Center, LayoutOptions.Center);

                SavedPoints = savedPoints;

                // An empty list replaces null so the Count checks and the ref SavePoint calls
                // below always have a list to work on.
                if (SavedPoints == null)
                {
                    SavedPoints = new List<TrainingPoint>();
                }

                _TrainingType = trainingType;

                // Convert.ToBoolean returns false for a null string, so a missing setting leaves
                // auto-pause off.
                _AutoMapPauseStartBike = Convert.ToBoolean(DatabaseHelper.GetSetting("AutoMapPauseStartBike"));

                _LastSpeek = "";

                _CurrentDistanceB = cDistance;

                _DistanceFreezed = distanceFreezed;


                // Seconds already recorded before this page; startRec uses them to shift _StartNOW
                // so the duration continues instead of restarting at zero.
                _CurrentTotalSecondsA = totalDuration;

                _DontStop = false;

                _ForceSwitch = forceSwitch;

                _IsTrialExpired = DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId);

                _VocalHelpKmCounter = vocalHelpKmCounter;
                _VocalHelpMinutesCounter = vocalHelpMinutesCounter;
                _UM = DatabaseHelper.GetUm();

                _MapMode = mapMode;
                _MyTrainingId = trainingId;
                // Own record loaded by local id; it can be null, which GetAvgPaceB receives as is.
                _MyTrainingRun = DatabaseHelper.GetTrainingByLocalId(trainingId);
                _TrainingRun = trainingRun;
                _TrainingStat = trainingStat;

                _TrainingPoint = points;
                // points must not be null: reading Count on null throws, and the catch then skips
                // the rest of the setup, including startRec.
                _TrainingPointCount = points.Count;
                _TrainingPointShowingIndex = trainingPointIndex;

                _Distance = distance;

                // Runs after the fields above are set, because the layout reads _TrainingStat, the
                // replay cursor and count, _UM, _MapMode and _Distance.
                drawContent();

                // The locator must exist before startRec below, which starts listening on it and
                // attaches the position handler.
                myLoc = new LocationHelper();
                _Locator = myLoc.GetLocator();

                _VocalHelpOn = TrainingHelper.GetVocalHelpState();
                _VocalType = DatabaseHelper.GetSetting("VocalType");

                // Interval settings are read only when vocal help is on; a value that cannot be
                // parsed leaves 0, which disables that announcer.
                if (_VocalHelpOn)

                {
                    _VocalHelpMinutes = 0;
                    int.TryParse(DatabaseHelper.GetSetting("Minutes"), out _VocalHelpMinutes);

                    _VocalHelpKm = 0;
                    float.TryParse(DatabaseHelper.GetSetting("Km"), out _VocalHelpKm);

                    // With no stored vocal type, a positive minutes interval selects time-based
                    // messages and otherwise distance-based ones are used.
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

                // Example: a missing or "0" setting makes the page auto-pause after 5 idle
                // seconds, and only once the session is over 30 seconds long.
                int.TryParse(DatabaseHelper.GetSetting("AutoMapPause"), out _AutoMapPause);

                if (_AutoMapPause == 0)
                {
                    _AutoMapPause = 5;
                }

                _AutoMapPauseStart = 0;

                int.TryParse(DatabaseHelper.GetSetting("AutoMapPauseStart"), out _AutoMapPauseStart);

                if (_AutoMapPauseStart == 0)
                {
                    _AutoMapPauseStart = 30;
                }


                // Passing true mutes the start/resume phrase for this automatic start.
                startRec(true);


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'TrainingBarPage()':{0}", ex.Message));
            }            

        }
        /// <summary>
        /// Builds the whole page: header, toolbar, stats grid, then either the two bars with the
        /// target distance or the map, then the stop button. The B labels are prefilled from
        /// _TrainingStat only when the replay cursor is already at or past the last point, as when
        /// the page is rebuilt after the replay ended.
        /// </summary>
        private void drawContent()
        {

            try
            {

                menuIcon = LayoutHelper.GetIcon("menuIcon.png");

                var headerGrid = LayoutHelper.GetHeaderGrid(menuIcon);
                // Tapping anywhere on the header asks whether to leave the training.
                addTapGesture(ref headerGrid);
                _StartStopIcon = LayoutHelper.GetIcon("icon1.png", 25);

                // One recognizer is shared by all toolbar cells; the handler finds the tapped icon
                // through the sender grid's first child.
                TapGestureRecognizer tapToolbarGesture = new TapGestureRecognizer();

                tapToolbarGesture.Tapped += IconTapGesture_Tapped;


                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += TapGesture_Tapped;
                menuIcon.GestureRecognizers.Add(tapGesture);

                // Icon names are requested with the fixed arguments "bar" and "Running", whatever
                // _TrainingType is.
                List<string> icons = LayoutHelper.GetToolbarIconsName("bar", "Running");

                toolbarIcons = new List<Image>();

                // Added first so the start/pause icon is the first toolbar cell.
                toolbarIcons.Add(_StartStopIcon);

                foreach (string iconName in icons)
                {

                    Image iconToolbar = LayoutHelper.GetIcon(iconName, 25);

                    toolbarIcons.Add(iconToolbar);

                }

                Grid toolbarGrid = LayoutHelper.GetToolbarGrid(toolbarIcons, ref tapToolbarGesture);
                _ToolbarGrid = toolbarGrid;

                // The stored distance is converted to miles when the unit is "Mi" and then
                // formatted; "000.0" is used when there is no summary.
                string myDistance = (_TrainingStat == null) ? "000.0" : _TrainingStat.Distance.ToString();
                if (_UM == "Mi" && _TrainingStat != null)
                {
                    myDistance = (_TrainingStat.Distance * 0.621371).ToString();
                }
                
                myDistance = LayoutHelper.GetFormattedKmTeltalioManner(myDistance);

                // A fixed zero text used for lblSpeedB on a finished replay, since the stored
                // summary provides no current speed.
                string myAvgSpeed = "00.00";
                string myAvgPace = (_TrainingStat == null) ? "00:00" : _TrainingStat.AvPace.ToString();

                myAvgPace = LayoutHelper.GetFormattedMinute(myAvgPace);

                string myAvSpeed = (_TrainingStat == null) ? "0" : LayoutHelper.GetFormattedKmTeltalioManner(_TrainingStat.AvSpeed.ToString());
                string myDuration = (_TrainingStat == null) ? "0:00:00" : _TrainingStat.TotalTime.ToString();
                myDuration = LayoutHelper.GetFormattedDuration(myDuration);

                Grid userGrid = new Grid();
                userGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                userGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                userGrid.Padding = 5;
                userGrid.ColumnSpacing = 0;
                userGrid.RowSpacing = 5;
                userGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26, GridUnitType.Absolute) });
                userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                lblDistanceA = LayoutHelper.CreateLabel("000.0", 0, Color.White);
                lblDistanceB = LayoutHelper.CreateLabel("000.0", 0, Color.White);

                // Each B label below gets the stored summary only when the replay cursor has
                // reached the end; otherwise it keeps its zero placeholder until refreshGraph
                // fills it.
                if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblDistanceB.Text = myDistance;
                }

                lblSpeedA = LayoutHelper.CreateLabel("00.00", 0, Color.White);
                lblSpeedB = LayoutHelper.CreateLabel("00.00", 0, Color.White);

                if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblSpeedB.Text = myAvgSpeed;
                }

                lblAvPaceA = LayoutHelper.CreateLabel("00:00", 0, Color.White);
                lblAvPaceB = LayoutHelper.CreateLabel("00:00", 0, Color.White);

                if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblAvPaceB.Text = myAvgPace;
                }

                lblAvSpeedA = LayoutHelper.CreateLabel("0", 0, Color.White);
                lblAvSpeedB = LayoutHelper.CreateLabel("0", 0, Color.White);

                if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblAvSpeedB.Text = myAvSpeed;
                }


                lblDurationA = LayoutHelper.CreateLabel("0:00:00", 0, Color.White);
                lblDurationB = LayoutHelper.CreateLabel("0:00:00", 0, Color.White);

                if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblDurationB.Text = myDuration;
                }

                lblKcalA = LayoutHelper.CreateLabel("0", 0, Color.White);
                lblKcalB = LayoutHelper.CreateLabel("0", 0, Color.White);

                // The calories line also checks _TrainingStat, because it reads TotalTime directly
                // instead of going through the null-checked strings above.
                if (_TrainingPoint != null && _TrainingStat != null && _TrainingPointShowingIndex >= _TrainingPointCount)
                {
                    lblKcalB.Text = LayoutHelper.GetFormattedKcal(LayoutHelper.GetKcalFromDuration(_TrainingStat.TotalTime, _TrainingType));
                }

                string myDistKey = DatabaseHelper.GetUm();

                // Header texts embed the unit code read here, for example "(Km)" and "(Kmh)".
                string lblDistance = string.Format("{0} ({1})", AppResources.DistanceLabel, myDistKey);
                string lblSpeed = string.Format("{0} ({1}h)", AppResources.Speed, myDistKey);
                string lblAvgPace = string.Format("{0} (min/{1})", AppResources.ReportLabelAvgPace, myDistKey);
                string lblAvgSpeed = string.Format("{0} ({1}h)", AppResources.ReportLabelAvgSpeed, myDistKey);
                string lblHeartRate = string.Format("{0} (%)", AppResources.HeartRate);
                string lblDuration = string.Format("{0} (h:mm:ss)", AppResources.Duration);
                string lblKcal = string.Format("kCal");

                string _UserLabel = AppResources.UserLabel;

                Label lblMeUser = LayoutHelper.CreateLabel("You", 0, Color.White);
                // Default opponent caption "You" with today's short date, replaced below when an
                // opponent nickname is set.
                Label lblOppUser = LayoutHelper.CreateLabel(string.Format("You\n{0}", DateTime.Now.ToLocalTime().ToString("d")), 0, Color.White);
                string lblOppUserDate = string.Empty;


                if (!string.IsNullOrEmpty(SettingsHelper.OpponentNickname))
                {
                    string startOn = string.Empty;

                    // The date line is added only when a stored run exists, so an opponent with no
                    // run shows just the nickname.
                    if (_TrainingRun != null)
                    {
                        startOn = _TrainingRun.StartOn.ToString("d");
                    }
                    lblOppUserDate = startOn;
                    string lblOppUserText = SettingsHelper.OpponentNickname;
                    if (!string.IsNullOrEmpty(lblOppUserDate))
                    {
                        lblOppUserText += "\n" + lblOppUserDate;
                    }

                    lblOppUser = LayoutHelper.CreateLabel(lblOppUserText, 0, Color.White);

                }

                Color separatorColor = Color.White;

                // Row counter: the header row with the GPS label comes first, followed by
                // duration, distance, speed, average pace and calories in that order.
                int gridR = 0;

                LayoutHelper.AddChildrenToGridGPS(ref userGrid, gridR++, ref lblMeUser, _UserLabel, ref lblOppUser, separatorColor, ref lblGPS);
                lblOppUser.FontSize = 14;

                LayoutHelper.AddChildrenToGrid(ref userGrid, gridR++, ref lblDurationA, lblDuration, ref lblDurationB);
                LayoutHelper.AddChildrenToGrid(ref userGrid, gridR++, ref lblDistanceA, lblDistance, ref lblDistanceB);
                LayoutHelper.AddChildrenToGrid(ref userGrid, gridR++, ref lblSpeedA, lblSpeed, ref lblSpeedB);
                LayoutHelper.AddChildrenToGrid(ref userGrid, gridR++, ref lblAvPaceA, lblAvgPace, ref lblAvPaceB);
                LayoutHelper.AddChildrenToGrid(ref userGrid, gridR++, ref lblKcalA, lblKcal, ref lblKcalB, separatorColor);

                boxInside1 = new ShapeView
                {
                    ShapeType = ShapeType.Box,
                    HeightRequest = 0,
                    WidthRequest = 18,
                    Color = Color.Yellow,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };

                box1 = new ShapeView
                {
                    ShapeType = ShapeType.Box,
                    HeightRequest = _BoxHeight,
                    WidthRequest = 20,
                    Color = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    BorderColor = Color.White,
                    BorderWidth = 1,
                    Content = boxInside1
                };

                boxInside2 = new ShapeView
                {
                    ShapeType = ShapeType.Box,
                    HeightRequest = 0,
                    WidthRequest = 18,
                    Color = Color.Yellow,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };

                box2 = new ShapeView
                {
                    ShapeType = ShapeType.Box,
                    HeightRequest = _BoxHeight,
                    WidthRequest = 20,
                    Color = Color.Black,
                    HorizontalOptions = LayoutOptions.Center,
                    BorderColor = Color.White,
                    BorderWidth = 1,
                    Content = boxInside2
                };

                var content = new StackLayout
                {
                    Children =
                {
                    LayoutHelper.GetBox(500, LayoutHelper.GetHeaderHeight(), Color.White),
                    headerGrid
                }
                    ,
                    Padding = 0,
                    Spacing = 0
                };

                // Local map used only by the map branch; the field this.map is assigned only
                // there, so in bar mode it stays null.
                var map = new Xamarin.Forms.GoogleMaps.Map();
                Grid mapModeSpecificaArea = new Grid();

                if (!_MapMode)
                {

                    mapModeSpecificaArea.VerticalOptions = LayoutOptions.Center;
                    mapModeSpecificaArea.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    mapModeSpecificaArea.Padding = 5;
                    mapModeSpecificaArea.ColumnSpacing = 50;
                    mapModeSpecificaArea.RowSpacing = 5;
                    // Bar row layout: column 0 is the current session's bar, column 1 the target
                    // distance label, column 2 the stored run's bar.
                    mapModeSpecificaArea.HeightRequest = _BoxHeight;

                    mapModeSpecificaArea.Children.Add(box1, 0, 0);
                    Label lblKm = LayoutHelper.GetKmLabel(_Distance.ToString());
                    mapModeSpecificaArea.Children.Add(lblKm, 1, 0);
                    mapModeSpecificaArea.Children.Add(box2, 2, 0);

                    content.Children.Add(mapModeSpecificaArea);

                }
                else
                {
                    map = LayoutHelper.GetMap();
                    this.map = map;
                    content.Children.Add(map);
                }


                content.Children.Add(toolbarGrid);

                content.Children.Add(userGrid);

                var sepLine = new BoxView { HeightRequest = 1, BackgroundColor = Color.Black, Color = Color.Black, VerticalOptions = LayoutOptions.FillAndExpand };

                _StopButton = LayoutHelper.GetStopButton();
                // The stop button routes through _StopButton_Clicked, which runs doAction.
                _StopButton.Clicked += _StopButton_Clicked; ;
                content.Children.Add(_StopButton);

                this.BackgroundColor = Color.Black;
                

                this.Content = content;

                // doLocation runs after Content is set because it adds the marker circle to the
                // map created above.
                if (_MapMode)
                {
                    doLocation();
                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'drawContent()':{0}", ex.Message));
            }            
        }

        /// <summary>
        /// Attaches the header tap handler; the grid is passed by ref but only its recognizers
        /// change.
        /// </summary>
        private void addTapGesture(ref Grid grid)
        {

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += HeaderTapEvent_Tapped;
            grid.GestureRecognizers.Add(tap);

        }
        /// <summary>
        /// After confirmation, stops a running recording and then opens ActivitySelection.
        /// handleDisappearing then finds the flag already cleared, so it does not stop a second
        /// time before the page is removed.
        /// </summary>
        private async void HeaderTapEvent_Tapped(object sender, EventArgs e)
        {

            string retValue = await DisplayActionSheet(AppResources.TrainingHeaderActionSheet1Text, AppResources.TrainingHeaderActionSheet1Cancel, null, AppResources.TrainingHeaderActionSheet1OK);

            if (retValue == AppResources.TrainingHeaderActionSheet1OK)
            {

                if (_TrainingIsStarted)
                {
                    stopRec();
                }
                var goToStart = new ActivitySelection(false, null, null, null, true);
                NavigationPage.SetHasNavigationBar(goToStart, false);
                await Navigation.PushAsync(goToStart);
                handleDisappearing();
                Navigation.RemovePage(this);

            }

        }
        private void TapGesture_Tapped(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Dispatches toolbar taps on the file name of the tapped cell's first image. Cells that
        /// are not a grid, have no children, or hold a non-file image are ignored.
        /// </summary>
        private async void IconTapGesture_Tapped(object sender, EventArgs e)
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

                FileImageSource source = tappedImage.Source as FileImageSource;

                if (source == null)
                {
                    return;
                }

                string fileName = source.File;

                switch (fileName)
                {

                    // The pause icon stops recording and then offers to complete or resume; the
                    // start icon starts recording.
                    case "iconPause.png":
                    case "icon1.png":

                        // The same branch toggles recording, so the icon's file name decides only
                        // whether the dialog below is shown afterwards.
                        if (_TrainingIsStarted == false)
                        {
                            startRec();
                        }
                        else
                        {
                            stopRec();
                        }

                        // Only a pause asks; a pause icon still shown while paused just starts.
                        if (fileName == "iconPause.png" && !_TrainingIsStarted)
                        {
                            // DisplayAlert returns true for the complete button, which finishes
                            // the activity, and false for resume, which starts recording again.
                            if (await DisplayAlert("Pause", AppResources.PausePopupText, AppResources.PopupPausedComplete, AppResources.PopupPausedResume))
                            {
                                await ActivityCompleted();
                            }
                            else
                            {
                                startRec();
                            }
                        }

                        break;

                    case "icon2.png":

                        // Toggles background audio; _MusicOn is updated through the ref.
                        DeviceHelper.PlayBgAudio("sample.mp3", ref _MusicOn);

                        break;

                    case "icon3.png":

                        // Manual switch to the map passes true; the automatic switch from the
                        // position handler passes false.
                        goToMap(true);

                        break;

                    case "icon4.png":


                        switchMode("barIcon");


                        break;

                    case "icon6.png":


                        switchMode("mapIcon");


                        break;

                    case "iconMusic.png":

                        // Opens an external app through the platform IDeviceInfo service.
                        DependencyService.Get<IDeviceInfo>().LaunchExternalApp("com.google.android.music");

                        break;

                    case "iconMute.png":

                        // Each mute icon flips the flag and swaps its own image to the other file,
                        // so the next tap hits the opposite case.
                        _VocalHelpOn = !_VocalHelpOn;

                        LayoutHelper.GetIconFromGrid(_ToolbarGrid, "iconMute.png").Source = Xamarin.Forms.ImageSource.FromFile("iconMuteOff.png");
                        break;

                    case "iconMuteOff.png":

                        _VocalHelpOn = !_VocalHelpOn;

                        LayoutHelper.GetIconFromGrid(_ToolbarGrid, "iconMuteOff.png").Source = Xamarin.Forms.ImageSource.FromFile("iconMute.png");
                        break;

                }



            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'IconTapGesture_Tapped()':{0}", ex.Message));
            }

        }



        /// <summary>
        /// Hands the running session to the map page. Recording is paused silently (mute, not
        /// auto-stopped, so the position handler is detached and duration and replay index are
        /// persisted), and every counter, point list and distance is passed to TrainingPage so it
        /// continues the same session. This page is then torn down and removed.
        /// </summary>
        private void goToMap(bool forceSwitch)
        {
            if (_TrainingIsStarted)
            {
                stopRec(false, true);
            }

            var goToCurrentMap = new TrainingPage(0, 0, 0, _Distance.ToString(), _MyTrainingId, _TrainingRun, _TrainingStat, _TrainingPoint, _TrainingPointShowingIndex, _TrainingType, false, _VocalHelpKmCounter, _VocalHelpMinutesCounter, forceSwitch, _CurrentTotalSecondsA, _DistanceFreezed, _CurrentDistanceB, false, SavedPoints, _SnapshotTaken, null, _workOffline);
            NavigationPage.SetHasNavigationBar(goToCurrentMap, false);
            Navigation.PushAsync(goToCurrentMap);
            handleDisappearing();
            Navigation.RemovePage(this);
        }


        private void switchMode(string tappedIcon)
        {
        }

        /// <summary>
        /// Pauses recording: clears the started flag so the recording timers end on their next
        /// tick, persists the duration and replay index, and starts the paused-time counter. An
        /// auto-stop keeps the position handler attached so movement can resume. The pause phrase
        /// is spoken only when vocal help is on, some time was recorded, mute is false, no other
        /// audio plays, and it was not the last phrase spoken.
        /// </summary>
        private async void stopRec(bool autoStopped = false, bool mute = false)
        {

            try
            {

                _TrainingAutoStopped = autoStopped;

                // While the app is minimized the button and icon are left untouched; refreshUI
                // later syncs them through UpdateButtons.
                if (!SettingsHelper.IsMinimized)
                {
                    _StopButton.Text = AppResources.StopButtonText;
                    _StartStopIcon.Source = "icon1.png";
                }

                _TrainingIsStarted = false;

                if (autoStopped == false)
                {
                    _Locator.PositionChanged -= _Locator_PositionChanged;
                }

                // Stores the elapsed seconds with the training so a later start can continue from
                // them.
                DatabaseHelper.StopTraining(_MyTrainingId, _CurrentTotalSecondsA);

                DatabaseHelper.SaveLastTrainingPointShowingIndex(_MyTrainingId, _TrainingPointShowingIndex);

                // A new manageIdle timer is started for each pause and ends as soon as recording
                // restarts or the page is left.
                Device.StartTimer(TimeSpan.FromSeconds(SettingsHelper.RefreshPointInterval), manageIdle);

                if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && _CurrentTotalSecondsA > 0 && mute == false && !_LastSpeek.Equals(AppResources.VocaleHelpPause))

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
        /// Starts or resumes recording. Example: with 120 seconds recorded, resuming at 10:00:00
        /// sets _StartNOW to 09:58:00, so one second later updateDuration shows 121 seconds. The
        /// resume phrase is spoken when time was already recorded, and the start phrase when none
        /// was.
        /// </summary>
        private async void startRec(bool mute = false)

        {

            try
            {
                _StartNOW = DateTime.Now.ToLocalTime().AddSeconds(-_CurrentTotalSecondsA);

                DatabaseHelper.SetTrainingStartOn(_MyTrainingId);

                if (!SettingsHelper.IsMinimized)
                {
                    _StopButton.Text = AppResources.PauseActivityLabel;
                    _StartStopIcon.Source = "iconPause.png";
                }

                _TrainingIsStarted = true;

                _isAfterStartOrResumeTrainingPoint = true;

                // Listening is started only once; a resume reuses the running listener.
                if (_Locator != null && !_Locator.IsListening)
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
                // After an auto-stop the handler is still attached, so attaching it again here
                // would make every fix be handled twice.
                if (!_TrainingAutoStopped)
                {
                    _Locator.PositionChanged += _Locator_PositionChanged;
                }

                _TrainingAutoStopped = false;

                // A later start replaces these timers: the old ones end on their next tick.
                int recStart = ++_RecStarts;
                // Registered in order: duration and idle count every second, replay and UI every
                // RefreshPointInterval seconds, auto-pause check every second.
                Device.StartTimer(TimeSpan.FromSeconds(1), () => recStart == _RecStarts && refreshTimer());

                Device.StartTimer(TimeSpan.FromSeconds(SettingsHelper.RefreshPointInterval), () => recStart == _RecStarts && refreshGraph());

                Device.StartTimer(TimeSpan.FromSeconds(1), () => recStart == _RecStarts && manageIdlePosition());

                var audioIsPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                if (!audioIsPlaying && _VocalHelpOn && _CurrentTotalSecondsA > 0 && mute == false && !_LastSpeek.Equals(AppResources.VocaleHelpResume))

                {

                    _LastSpeek = AppResources.VocaleHelpResume;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.VocaleHelpResume);
                    DependencyService.Get<IAudio>().DeActivateSession();

                }
                else if (!audioIsPlaying && _VocalHelpOn && _CurrentTotalSecondsA == 0 && mute == false && !_LastSpeek.Equals(AppResources.ActivityStarted))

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
        /// One-second tick: refreshes duration and calories and counts idle seconds. Example: five
        /// ticks in a row below speed 1 bring _IdlePosition to 5, which with the default threshold
        /// triggers auto-pause. Returning false ends the timer once paused or left.
        /// </summary>
        private bool refreshTimer()
        {


            if (!_TrainingIsStarted || IamOUT)
            {
                return false;
            }

            updateDuration();

            // Each second below 1 unit per hour counts as one idle second for auto-pause.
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


        /// <summary>
        /// Auto-pause check. After _AutoMapPauseStart seconds and with the setting on, reaching
        /// _AutoMapPause idle seconds triggers stopRec(true) and ends this timer. While paused, the
        /// idle count is reset and the timer ends; otherwise it keeps running.
        /// </summary>
        private bool manageIdlePosition()
        {

            if (IamOUT)
            {
                return false;
            }

            if (_TrainingIsStarted && _CurrentTotalSecondsA > _AutoMapPauseStart && _AutoMapPauseStartBike == true)
            {

                if (_IdlePosition >= _AutoMapPause)
                {
                    _IdlePosition = 0;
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
        /// Counts ticks spent paused, every RefreshPointInterval seconds; the timer ends when
        /// recording restarts or the page is left.
        /// </summary>
        private bool manageIdle()
        {


            if (_TrainingIsStarted || IamOUT)
            {
                return false;
            }

            _IdleSeconds++;

            return true;
        }



        /// <summary>
        /// Handles each GPS fix. While auto-stopped, a fix resumes recording only when
        /// DistanceIsChanged reports movement, and other fixes are ignored. A fix is saved only
        /// when more than 4 seconds have passed since the last saved point. Every handled fix
        /// updates speed, averages, the map marker and the GPS indicator, and may trigger the
        /// switch to the map.
        /// </summary>
        private void _Locator_PositionChanged(object sender, PositionEventArgs e)
        {
            try
            {
                if (_TrainingAutoStopped && !_TrainingIsStarted && _AutoMapPauseStartBike)
                {

                    if (LocationHelper.DistanceIsChanged(e.Position, _CheckDistanceCurrent))
                    {
                        _TrainingIsStarted = true;
                        startRec();

                    }
                    else
                    {
                        return;
                    }

                }

                var myPosition = new Xamarin.Forms.GoogleMaps.Position(e.Position.Latitude, e.Position.Longitude);

                // Both timestamps are truncated to whole seconds. Example: a last save at
                // 10:00:03.9 and a fix at 10:00:08.2 become 10:00:03 and 10:00:08, giving a gap of
                // exactly 5.
                DateTime now = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                DateTime lastSaved = DateTime.MinValue;

                if (SavedPoints != null && SavedPoints.Count > 0)
                {
                    lastSaved = new DateTime(SavedPoints[SavedPoints.Count - 1].SavedOn.Year, SavedPoints[SavedPoints.Count - 1].SavedOn.Month, SavedPoints[SavedPoints.Count - 1].SavedOn.Day, SavedPoints[SavedPoints.Count - 1].SavedOn.Hour, SavedPoints[SavedPoints.Count - 1].SavedOn.Minute, SavedPoints[SavedPoints.Count - 1].SavedOn.Second);
                }

                TimeSpan diff = now - lastSaved;

                // With no saved points the gap is taken as 1 second, because lastSaved is still
                // DateTime.MinValue.
                int seconds = 1;

                if (SavedPoints != null && SavedPoints.Count > 0)
                {
                    seconds = Convert.ToInt32(diff.TotalSeconds);
                }

                // The first fix after a start or resume uses 5 seconds instead of the real gap,
                // which would include the paused time; 5 also passes the "more than 4" test, so
                // this fix is always saved.
                if (_isAfterStartOrResumeTrainingPoint && SavedPoints != null && SavedPoints.Count > 0)
                {
                    seconds = 5;
                }


                // Runs for every handled fix, including those not saved, so the movement check
                // keeps growing.
                updateCheckDistance(e.Position);

                if (SavedPoints == null || SavedPoints.Count == 0 || seconds > 4)
                {
                    updateDistanceLabel(e.Position, seconds);

                    // The very first fix of a session with no saved points updates the distance
                    // but is not saved.
                    if (!(_isAfterStartOrResumeTrainingPoint && SavedPoints != null && SavedPoints.Count == 0))
                    {
                        DatabaseHelper.SavePoint(e.Position, _MyTrainingId, this._CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, now, ref SavedPoints, 0, 0, _workOffline);
                    }
                }

                _isAfterStartOrResumeTrainingPoint = false;

                if (map != null && _CircleA != null)
                {
                    _CircleA.Center = myPosition;
                    _LastCircleAPosition = myPosition;
                    LayoutHelper.RefreshMap(map, myPosition, myPosition, _CircleA);
                }

                {

                    // Speed is converted with ConvertSpeedToKmh and then to miles for "Mi"; the
                    // result drives lblSpeedA and the idle count in refreshTimer.
                    double CurrentSpeed = LocationHelper.ConvertSpeedToKmh(float.Parse(e.Position.Speed.ToString()));

                    if (_UM == "Mi")
                    {
                        CurrentSpeed = CurrentSpeed * 0.621371;
                    }

                    _CurrentSpeedA = CurrentSpeed;


                    double CurrentAvgSpeed = 0;

                    // GetAvgSpeed returns text; a value that cannot be parsed leaves 0. The same
                    // query runs again below for the total distance.
                    double.TryParse(TrainingHelper.GetAvgSpeed(_MyTrainingId, 0d), out CurrentAvgSpeed);


                    _CurrentAvgSpeedA = CurrentAvgSpeed;


                    double AvgSpeed = 0;

                    double.TryParse(TrainingHelper.GetAvgSpeed(_MyTrainingId, 0d), out AvgSpeed);

                    var Distance = LocationHelper.GetTotalDistance(_MyTrainingId, AvgSpeed, _CurrentTotalSecondsA);

                    // Unless forced to stay, reaching the stored run's distance at the replay
                    // cursor switches to the map automatically.
                    if (!_ForceSwitch && Distance >= _CurrentDistanceB)
                    {

                        goToMap(false);
                    }



                }

                // The indicator is recomputed from the fix accuracy and the locator on every
                // handled event.
                GPS = LocationHelper.ShowGPSOnOff(e.Position.Accuracy, _Locator);

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in '_Locator_PositionChanged()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// Shifts the current check distance into the previous one and adds one second of travel at
        /// the fix speed, whatever the real time between fixes was.
        /// </summary>
        private void updateCheckDistance(Plugin.Geolocator.Abstractions.Position position)
        {
            try
            {
                _CheckDistancePrev = _CheckDistanceCurrent;

                _CheckDistanceCurrent = _CheckDistancePrev + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), 1);



            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateCheckDistance()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// Redraws the A side on every refreshGraph tick: it keeps the screen on for Android,
        /// converts to miles when needed, lets GetAvgPaceA update _CurrentAvgPaceA by ref, grows
        /// the first bar, and syncs the button and icon with the started flag.
        /// </summary>
        private void refreshUI()
        {


            if (Device.RuntimePlatform == "Android")
            {
                DeviceDisplay.KeepScreenOn = true;
            }

            double myDistance = _CurrentDistanceA;

            if (_UM == "Mi")
            {
                myDistance = _CurrentDistanceA * 0.621371;
            }

            LayoutHelper.UpdateLabel(ref lblDistanceA, LayoutHelper.GetFormattedKmTeltalioManner(myDistance.ToString()));
            LayoutHelper.UpdateLabel(ref lblSpeedA, LayoutHelper.GetFormattedKm(_CurrentSpeedA.ToString(), "N1"));

            LayoutHelper.UpdateLabel(ref lblAvPaceA, LayoutHelper.GetAvgPaceA(_MyTrainingId, myDistance, _CurrentTotalSecondsA, ref _CurrentAvgPaceA));

            LayoutHelper.UpdateLabel(ref lblAvSpeedA, LayoutHelper.GetFormattedKmTeltalioManner(_CurrentAvgSpeedA.ToString()));

            updateBox(_CurrentDistanceA, ref boxInside1);

            LayoutHelper.UpdateButtons(ref _StopButton, ref _StartStopIcon, _TrainingIsStarted);
        }


        /// <summary>
        /// Map-mode setup: creates a locator, starts listening if needed, takes one fix, colors the
        /// GPS indicator, places a 1-metre marker circle, saves that fix as a point and centers the
        /// map. startRec later finds the locator already listening and skips starting it again.
        /// </summary>
        private async void doLocation()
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

                var localPosition = await _Locator.GetPositionAsync(TimeSpan.FromMilliseconds(myLoc.Timeout));

                GPS = LocationHelper.ShowGPSOnOff(localPosition.Accuracy, _Locator);

                var myPosition = new Xamarin.Forms.GoogleMaps.Position(localPosition.Latitude, localPosition.Longitude);

                _CircleA = new Circle
                {
                    Center = myPosition,
                    FillColor = Color.Blue,
                    Radius = Xamarin.Forms.GoogleMaps.Distance.FromMeters(1),
                    StrokeColor = Color.White,
                    StrokeWidth = 4
                };

                map.Circles.Add(_CircleA);

                _LastCircleAPosition = myPosition;

                DatabaseHelper.SavePoint(localPosition, _MyTrainingId, this._CurrentDistanceA, _CurrentTotalSecondsA, _CurrentAvgPaceA, DateTime.Now.ToLocalTime(), ref SavedPoints, 0, 0, _workOffline);

                LayoutHelper.RefreshMap(map, myPosition, myPosition, _CircleA);


            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'doLocation()':{0}", ex.Message));
            }

        }


        /// <summary>
        /// Replay tick, every RefreshPointInterval seconds while recording. Each tick advances the
        /// stored run by one point; from index 2 on, the B distance, bar and pace come from that
        /// point, and the B average speed is the mean of points 0 through the cursor. Example:
        /// speeds 10, 12, 14 with the cursor at 2 give (10+12+14)/3 = 12. It also refreshes the A
        /// side and the announcements.
        /// </summary>
        private bool refreshGraph()
        {

            try
            {
                // Recorded before the guard, so it is updated even on the tick that ends the
                // timer.
                _PrevDistance = _CurrentDistanceA;

                if (!_TrainingIsStarted || IamOUT)
                {
                    return false;
                }

                double AvgSpeed = 0;

                // Paused-time ticks are discarded once recording is running again.
                if (_IdleSeconds > 0)
                {
                    _IdleSeconds = 0;
                }

                _TrainingPointShowingIndex++;

                if (_TrainingPoint != null && _TrainingPointCount > _TrainingPointShowingIndex)
                {


                    double avgSpeedTemp = _TrainingPoint[0].Speed;

                    if (_TrainingPointShowingIndex > 1)
                    {
                        double distanceB = 0;

                        for (int pointIndex = 1; pointIndex <= _TrainingPointShowingIndex; pointIndex++)
                        {
                            avgSpeedTemp = avgSpeedTemp + _TrainingPoint[pointIndex].Speed;
                        }

                        // Divides by the cursor plus one because point 0 was already counted in
                        // the starting sum.
                        AvgSpeed = avgSpeedTemp / (_TrainingPointShowingIndex + 1);

                        _CurrentAvgSpeedB = AvgSpeed;

                        distanceB = _TrainingPoint[_TrainingPointShowingIndex].ProgressiveDistance;

                        _CurrentDistanceB = distanceB;

                        double myDistance = _CurrentDistanceB;

                        if (_UM == "Mi")
                        {
                            myDistance = _CurrentDistanceB * 0.621371;
                        }

                        LayoutHelper.UpdateLabel(ref lblDistanceB, LayoutHelper.GetFormattedKmTeltalioManner(myDistance.ToString()));

                        updateBox(distanceB, ref boxInside2);

                        // An empty pace result leaves lblAvPaceB unchanged.
                        var avgPace = LayoutHelper.GetAvgPaceB(_MyTrainingRun, _TrainingRun, myDistance, _CurrentTotalSecondsA);
                        if (!string.IsNullOrEmpty(avgPace))
                        {
                            LayoutHelper.UpdateLabel(ref lblAvPaceB, avgPace);
                        }
                    }

                    // The current stored speed at the cursor is shown for every in-range index,
                    // including index 1, where AvgSpeed is still 0.
                    double mySpeed = _TrainingPoint[_TrainingPointShowingIndex].Speed;

                    if (_UM == "Mi")
                    {
                        mySpeed = mySpeed * 0.621371;
                    }

                    LayoutHelper.UpdateLabel(ref lblSpeedB, LayoutHelper.GetFormattedKm(mySpeed.ToString(), "N1"));

                    LayoutHelper.UpdateLabel(ref lblAvSpeedB, LayoutHelper.GetFormattedKmTeltalioManner(AvgSpeed.ToString()));


                }
                else if (_TrainingPoint != null && _TrainingPointShowingIndex >= _TrainingPointCount && !_DistanceFreezed)
                {

                    // After the replay ends, both distances are saved once, but only if a B
                    // average was ever computed, that is if the cursor passed index 1.
                    if (_CurrentAvgSpeedB > 0)
                    {
                        DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                        _DistanceFreezed = true;
                    }

                }

                refreshUI();

                // Each announcer runs only when its interval is positive; which one actually
                // speaks is decided inside by _VocalType.
                if (_VocalHelpMinutes > 0)
                {
                    speechMin();
                }

                if (_VocalHelpKm > 0)
                {
                    speech();
                }

                manageOppoLabelColor();


                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'refreshGraph()':{0}", ex.Message));
                // Errors are logged and true is returned, so the replay timer keeps running after
                // a failed tick.
                return true;
            }
        }

        /// <summary>
        /// Grays all B labels when there are no stored points or the replay has ended, and keeps
        /// them white otherwise; it is skipped while minimized.
        /// </summary>
        private void manageOppoLabelColor()
        {

            try
            {
                if (SettingsHelper.IsMinimized)
                {
                    return;
                }

                Color newColor = Color.White;

                if (_TrainingPoint == null || _TrainingPointShowingIndex >= _TrainingPointCount)
                {

                    newColor = Color.Gray;

                }


                lblDurationB.TextColor = newColor;
                lblDistanceB.TextColor = newColor;
                lblSpeedB.TextColor = newColor;
                lblAvSpeedB.TextColor = newColor;
                lblAvPaceB.TextColor = newColor;
                lblKcalB.TextColor = newColor;



            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'manageOppoLabelColor()':{0}", ex.Message));
            }



        }

        /// <summary>
        /// Distance-based announcement of the lead or gap to the stored run, fired whenever the
        /// total distance passes the next multiple of _VocalHelpKm. Example: interval 1, counter 2,
        /// distance 3.05 gives 1.05 ≥ 1, so it announces and sets the counter to 1 ×
        /// Convert.ToInt32(3.05) = 3. The counter moves even when nothing is spoken.
        /// </summary>
        private async void speech()
        {

            try
            {
                double AvgSpeed = 0;

                double.TryParse(TrainingHelper.GetAvgSpeed(_MyTrainingId, 0d), out AvgSpeed);

                double distance = LocationHelper.GetTotalDistance(_MyTrainingId, AvgSpeed, _CurrentTotalSecondsA);

                if (distance - _VocalHelpKmCounter >= _VocalHelpKm)
                {

                    bool audioIsPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                    double quot = 0;

                    string text = string.Empty;

                    // Factor from one unit to its smaller unit: 1000 for kilometres to metres,
                    // 5280 for miles to feet.
                    int multiplier = 1000;

                    if (_UM == "Mi")
                    {
                        multiplier = 5280;
                    }

                    // A larger current distance selects the "ahead" texts (the b variants), and
                    // otherwise the "behind" texts.
                    if (distance > _CurrentDistanceB)
                    {

                        text = AppResources.VocalHelpText1b;

                        string uMLabel = AppResources.Km;

                        quot = distance - _CurrentDistanceB;

                        if (_UM == "Mi")
                        {
                            uMLabel = AppResources.Miles;
                            quot = quot * 0.621371;
                        }

                        // Gaps under one unit are spoken in the smaller unit as a whole number.
                        // Example: 0.35 km ahead becomes 350, and in miles 0.35 × 0.621371 × 5280
                        // ≈ 1148 feet.
                        if (quot < 1)
                        {
                            quot = Convert.ToInt32(quot * multiplier);
                            uMLabel = AppResources.VocaleHelpMessage4;

                            if (_UM == "Mi")
                            {
                                uMLabel = AppResources.Foot;
                            }
                        }

                        quot = Math.Round(quot, 1);
                        text = string.Format("{0} {1} {2} {3}", text, quot.ToString(), uMLabel, AppResources.VocalHelpText2b);

                    }


                    else
                    {


                        text = AppResources.VocalHelpText1;

                        string uMLabel = AppResources.Km;

                        quot = _CurrentDistanceB - distance;

                        if (_UM == "Mi")
                        {
                            uMLabel = AppResources.Miles;
                            quot = quot * 0.621371;
                        }


                        if (quot < 1)
                        {
                            quot = Convert.ToInt32(quot * multiplier);
                            uMLabel = AppResources.VocaleHelpMessage4;

                            if (_UM == "Mi")
                            {
                                uMLabel = AppResources.Foot;
                            }

                        }

                        quot = Math.Round(quot, 1);
                        text = string.Format("{0} {1} {2} {3}", text, quot.ToString(), uMLabel, AppResources.VocalHelpText2);



                    }

                    // Counter set to the last whole multiple reached, so the next announcement
                    // comes at the following multiple of the interval.
                    int countKm = Convert.ToInt32((float)distance / _VocalHelpKm);

                    _VocalHelpKmCounter = _VocalHelpKm * countKm;

                    // Speaks only when vocal help is on, the type is "Km", the trial is active, no
                    // other audio plays and the text differs from the last one.
                    if (!audioIsPlaying && _VocalHelpOn && _VocalType == "Km" && !_IsTrialExpired && !_LastSpeek.Equals(text))

                    {
                        _LastSpeek = text;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(text);
                        DependencyService.Get<IAudio>().DeActivateSession();

                    }

                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'speech()':{0}", ex.Message));
            }

        }

        /// <summary>
        /// Time-based announcement comparing _CurrentDistanceA with _CurrentDistanceB, fired when
        /// the minutes since the stored StartOn exceed the counter by at least one interval.
        /// Example: interval 5, counter 5, 11 minutes elapsed gives 6 ≥ 5, so it announces and sets
        /// the counter to 10; the next one comes at 15 minutes. It returns quietly when the record
        /// is missing.
        /// </summary>
        private async void speechMin()
        {

            try
            {

                Training t = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);

                if (t == null)
                {
                    return;
                }

                var distance = _CurrentDistanceA;


                if ((DateTime.Now - t.StartOn).TotalMinutes - _VocalHelpMinutesCounter >= _VocalHelpMinutes)
                {

                    bool audioIsPlaying = DependencyService.Get<IAudio>().OtherAudioPlaying();

                    double quot = 0;

                    string text = string.Empty;

                    int multiplier = 1000;

                    if (_UM == "Mi")
                    {
                        multiplier = 5280;
                    }

                    if (distance > _CurrentDistanceB)
                    {

                        text = AppResources.VocalHelpText1b;

                        string uMLabel = AppResources.Km;

                        quot = distance - _CurrentDistanceB;

                        if (_UM == "Mi")
                        {
                            uMLabel = AppResources.Miles;
                            quot = quot * 0.621371;
                        }

                        if (quot < 1)
                        {
                            quot = Convert.ToInt32(quot * multiplier);
                            uMLabel = AppResources.VocaleHelpMessage4;

                            if (_UM == "Mi")
                            {
                                uMLabel = AppResources.Foot;
                            }
                        }

                        quot = Math.Round(quot, 1);
                        text = string.Format("{0} {1} {2} {3}", text, quot.ToString(), uMLabel, AppResources.VocalHelpText2b);

                    }


                    else
                    {


                        text = AppResources.VocalHelpText1;

                        string uMLabel = AppResources.Km;

                        quot = _CurrentDistanceB - distance;

                        if (_UM == "Mi")
                        {
                            uMLabel = AppResources.Miles;
                            quot = quot * 0.621371;
                        }


                        if (quot < 1)
                        {
                            quot = Convert.ToInt32(quot * multiplier);
                            uMLabel = AppResources.VocaleHelpMessage4;

                            if (_UM == "Mi")
                            {
                                uMLabel = AppResources.Foot;
                            }

                        }

                        quot = Math.Round(quot, 1);
                        text = string.Format("{0} {1} {2} {3}", text, quot.ToString(), uMLabel, AppResources.VocalHelpText2);



                    }

                    // The counter advances by exactly one interval per announcement, spoken or
                    // not.
                    _VocalHelpMinutesCounter = _VocalHelpMinutesCounter + _VocalHelpMinutes;

                    // Speaks only for the minutes vocal type, with the same audio, trial and
                    // repeat checks as the distance announcer.
                    if (!audioIsPlaying && _VocalHelpOn && _VocalType == AppResources.Minutes && !_IsTrialExpired && !_LastSpeek.Equals(text))

                    {
                        _LastSpeek = text;
                        DependencyService.Get<IAudio>().ActivateSession();
                        await CrossTextToSpeech.Current.Speak(text);
                        DependencyService.Get<IAudio>().DeActivateSession();

                    }

                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'speechMin()':{0}", ex.Message));
            }

        }


        /// <summary>
        /// Sets _CurrentDistanceA to the progressive distance of the last saved point plus the
        /// travel at the fix speed over the given seconds, so each saved point extends the previous
        /// one instead of adding up every fix. The labels are updated later by refreshUI.
        /// </summary>
        private void updateDistanceLabel(Plugin.Geolocator.Abstractions.Position position, int seconds)
        {

            try
            {

                TrainingPoint lastSavedDistance = TrainingHelper.GetLastSavedDistance(SavedPoints);

                double prevSavedDistance = 0;

                if (lastSavedDistance != null)
                {
                    prevSavedDistance = lastSavedDistance.ProgressiveDistance;
                }

                _CurrentDistanceA = prevSavedDistance + LocationHelper.GetDistance(LocationHelper.ConvertSpeedToKmh(float.Parse(position.Speed.ToString())), seconds);


            }   
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateDistanceLabel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Example: with a 5-unit target, a distance of 2.5 gives a height of 2.5 × 200 / 5 = 100.
        /// Only positive heights are applied, so a zero distance keeps the previous height; nothing
        /// is done while minimized.
        /// </summary>
        private void updateBox(double myDistance, ref ShapeView boxToUpdate)
        {
            try
            {

                if (SettingsHelper.IsMinimized)
                {
                    return;
                }
                var height = (myDistance * (_BoxHeight) / _Distance);

                if (height > 0)
                {
                    boxToUpdate.HeightRequest = height;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateBox()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Recomputes elapsed seconds from _StartNOW, rounded to the nearest second, and shows
        /// duration and calories. The B duration mirrors A only while the elapsed time stays within
        /// the stored run's length and the replay is still going, so it stops at the stored run's
        /// total. B calories use A's duration while the replay lasts.
        /// </summary>
        private void updateDuration()
        {


            try
            {

                _CurrentTotalSecondsA = Convert.ToInt32((DateTime.Now.ToLocalTime() - _StartNOW).TotalSeconds);

                var seconds = _CurrentTotalSecondsA;

                string sSeconds = seconds.ToString();

                LayoutHelper.UpdateLabel(ref lblDurationA, LayoutHelper.GetFormattedDuration(sSeconds));

                if (_TrainingRun != null && (_TrainingRun.EndOn.ToLocalTime() - _TrainingRun.StartOn.ToLocalTime()).TotalSeconds >= seconds)
                {

                    if (_TrainingPointShowingIndex < _TrainingPointCount)
                    {
                        LayoutHelper.UpdateLabel(ref lblDurationB, LayoutHelper.GetFormattedDuration(sSeconds));
                    }

                }

                string kCal = LayoutHelper.GetFormattedKcal(LayoutHelper.GetKcalFromDuration(_CurrentTotalSecondsA, _TrainingType));

                LayoutHelper.UpdateLabel(ref lblKcalA, kCal);

                if (_TrainingRun != null && _TrainingPointShowingIndex < _TrainingPointCount)
                {

                    LayoutHelper.UpdateLabel(ref lblKcalB, kCal);

                }

            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'updateDuration()':{0}", ex.Message));
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async void stopListening()
        {
            await _Locator.StopListeningAsync();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Must run before the page is left. It stops a running recording unless _DontStop is set,
        /// sets IamOUT so every timer ends on its next tick, clears the started flag, and disposes
        /// the text-to-speech instance.
        /// </summary>
        private void handleDisappearing()
        {

            if (_TrainingIsStarted && !_DontStop)
            {
                stopRec();
            }
            else if (_TrainingAutoStopped)
            {
                // An auto-stop left the position handler attached; the page is left, so it goes.
                _Locator.PositionChanged -= _Locator_PositionChanged;
            }

            // Set after the stop, so that stopRec still runs normally and the timers end on their
            // next check.
            IamOUT = true;

            _TrainingIsStarted = false;

            ((IDisposable)CrossTextToSpeech.Current).Dispose();

            CrossTextToSpeech.Dispose();

            GC.Collect();
        }

        /// <summary>
        /// Shows the loading indicator and runs doAction on a background task; doAction moves back
        /// to the main thread and hides the indicator on every path.
        /// </summary>
        private void _StopButton_Clicked(object sender, EventArgs e)
        {

            try
            {
                LayoutHelper.ShowLoading(true);
                Task.Run(() =>
                {

                doAction(sender);

            });

            }
            catch (Exception ex)
            {
                LayoutHelper.ShowLoading();
                LogHelper.WriteLog(string.Format("Error in '_StopButton_Clicked()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Decides from the button text. While recording, the text is PauseActivityLabel (set by
        /// startRec), so a press pauses. After stopRec it is StopButtonText, which falls through:
        /// with an expired trial the stop phrase is spoken and StartPage opens without completing,
        /// otherwise the activity is completed.
        /// </summary>
        private async void doAction(object sender)
        {

            Device.BeginInvokeOnMainThread(async () =>
            {

                try
                {

                    var button = sender as Xamarin.Forms.Button;

                    if (button == null || string.IsNullOrEmpty(button.Text))
                    {
                        LayoutHelper.ShowLoading();
                        return;
                    }

                    if (button.Text == AppResources.StartActivityLabel)
                    {
                        startRec();
                        LayoutHelper.ShowLoading();
                        return;
                    }

                    if (button.Text == AppResources.PauseActivityLabel)
                    {
                        stopRec();
                        LayoutHelper.ShowLoading();
                        return;
                    }

                    if (_IsTrialExpired)
                    {

                        if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                        {
                            _LastSpeek = AppResources.StopButtonText;
                            DependencyService.Get<IAudio>().ActivateSession();
                            await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                            DependencyService.Get<IAudio>().DeActivateSession();

                        }

                        var startPage = new StartPage();

                        NavigationPage.SetHasNavigationBar(startPage, false);
                        await Navigation.PushAsync(startPage);
                        handleDisappearing();
                        LayoutHelper.ShowLoading();
                        return;
                    }


                    await ActivityCompleted();

                    return;

                }
                catch (Exception ex)
                {
                    // Errors whose message contains "busy" also show an alert before being logged;
                    // the finally block always hides the loading indicator.
                    if (ex.Message.ToLower().Contains("busy"))
                    {
                        await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                    }
                    LogHelper.WriteLog(string.Format("Error in 'doAction()':{0}", ex.Message));
                }
                finally
                {
                    LayoutHelper.ShowLoading();

                }

            });


        }

        /// <summary>
        /// Finishes the session: speaks the stop phrase, saves both distances if not frozen yet,
        /// marks the training completed with its saved points, bumps the user's completed counter
        /// and announces the winner or loser when both runs exist. It then opens the snapshot page,
        /// which is of type MySelf when both runs share a server user id and Challenge otherwise,
        /// before tearing down and removing this page.
        /// </summary>
        private async Task ActivityCompleted()
        {
            try
            {
                if (!DependencyService.Get<IAudio>().OtherAudioPlaying() && _VocalHelpOn && !_LastSpeek.Equals(AppResources.StopButtonText))
                {
                    _LastSpeek = AppResources.StopButtonText;
                    DependencyService.Get<IAudio>().ActivateSession();
                    await CrossTextToSpeech.Current.Speak(AppResources.StopButtonText);
                    DependencyService.Get<IAudio>().DeActivateSession();

                }

                // Skipped when refreshGraph already saved the distances at the end of the replay.
                if (!_DistanceFreezed)
                {
                    DatabaseHelper.SetPlayersDistance(_MyTrainingId, _CurrentDistanceA, _CurrentDistanceB);
                    _DistanceFreezed = true;
                }



                DatabaseHelper.SetTrainingAsCompleted(_MyTrainingId, SavedPoints);
                DatabaseHelper.UpdateCompletedTrainingsCounter(SettingsHelper.LoggedUserId);

                Training t = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);

                if (t != null && _TrainingRun != null)
                {
                    var LabelWinner = AppResources.LabelWinner;


                    if (!TrainingHelper.AmIWinner(t, _TrainingRun))
                    {
                        LabelWinner = AppResources.LabelLoser;
                    }
                    TrainingHelper.SpeechText(LabelWinner);


                }

                var snapshotType = SnapshotType.Challenge;
                if (_TrainingRun != null && t != null && (t.UserIdFromServer == _TrainingRun.UserIdFromServer))
                {
                    snapshotType = SnapshotType.MySelf;
                }

                _SnapshotPage = new SnapshotPage(t, _TrainingRun, SavedPoints, _TrainingPoint, _CurrentDistanceA, _CurrentDistanceB, snapshotType);


                NavigationPage.SetHasNavigationBar(_SnapshotPage, false);
                await Navigation.PushAsync(_SnapshotPage);
                LayoutHelper.ShowLoading();
                handleDisappearing();
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                if (ex.Message.ToLower().Contains("busy"))
                {
                    await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
                }
                LogHelper.WriteLog(string.Format("Error in 'doAction()':{0}", ex.Message));
            }

        }




    }

}
