/*
 * Builds and runs a settings screen for the logged-in user, with every control created in code
 * rather than markup. The constructor creates the pickers, entries, date picker and switch, stacks
 * them as label and control rows in one grid, and then fills them through _LoadValues from stored
 * settings and the user record. The two vocal-type handlers enable one help entry of each pair and
 * zero the other. SaveSettings reads every control back, applies defaults, derives extra values,
 * writes one settings dictionary and updates changed profile fields. The _SettingsSaved flag makes
 * sure the Done button and OnDisappearing save only once between them.
 */
using System;
using System.Collections.Generic;
using Rox.Xamarin.Video.Portable;
using Plugin.DeviceOrientation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.DeviceOrientation.Abstractions;
using Challenger.Resources;

namespace Challenger
{
	public partial class SettingsPage : ContentPage
    {
        /// <summary>
        /// Pickers whose selected item is a string from the option list built in the constructor;
        /// SaveSettings reads SelectedItem.ToString() from them.
        /// </summary>
        private CustomPicker _DistanceFreq;
        private CustomPicker _UnitOfMeasure;
        private CustomPicker _VocalType;
        private CustomPicker _VocalTypeB;
        private CustomPicker _Timeout;
        private CustomPicker _ActivityType;

        /// <summary>
        /// Numeric text entries; SaveSettings parses their text, and most parsed values fall back
        /// to a default when they come out as zero.
        /// </summary>
        private CustomEntry _HelpMinute;
        private CustomEntry _HelpMinuteB;
        private CustomEntry _HelpKm;
        private CustomEntry _HelpKmB;
        private CustomEntry _AutoMapPause;
        private CustomEntry _AutoMapPauseStart;
        private CustomEntry _XY;
        private CustomEntry _Z;
        private CustomEntry _P2;
        private CustomEntry _P3;
        private CustomEntry _P4;
        private CustomEntry _P5;
        private CustomEntry _P6;
        private CustomEntry _Weight;
        private CustomEntry _BikeWeight;
        private CustomEntry _BpmCoeff;

        /// <summary>
        /// Labels kept as fields, unlike most other row labels, which are local variables in the
        /// constructor.
        /// </summary>
        private Label _HelpMinuteLabel;
        private Label _HelpMinuteLabelB;
        private Label _HelpKmLabel;
        private Label _HelpKmLabelB;
        private Label _AutoMapPauseLabel;
        private Label _AutoMapPauseStartLabel;
        private Label _XYLabel;
        private Label _ZLabel;
        private Label _AutoMapPauseStartBikeLabel;

        /// <summary>
        /// Birthdate picker, filled from the user record; SaveSettings derives the stored "Eta"
        /// value from it.
        /// </summary>
        private DatePicker _Eta;

        /// <summary>
        /// Toggle that SaveSettings stores as the string "1" when on and "0" when off.
        /// </summary>
        private Switch _AutoMapPauseStartBike;

        /// <summary>
        /// Refers to the same grid as the constructor's mainGrid once construction is done.
        /// </summary>
        private Grid _Grid;

        /// <summary>
        /// User record loaded once in the constructor; may be null, so every use below checks it
        /// first.
        /// </summary>
        private User _CUser;
        /// <summary>
        /// Set only at the end of a successful SaveSettings, so the Done button and OnDisappearing
        /// do not save twice. It stays false if saving throws, and the next trigger then tries
        /// again.
        /// </summary>
        private bool _SettingsSaved = false;


        /// <summary>
        /// Builds the whole page in code, then loads values, applies the vocal-type enable rules
        /// and selects the activity type. The steps run in that order because each one writes into
        /// controls the earlier steps created.
        /// </summary>
        public SettingsPage()
        {
            try
            {
                // Loads the XAML part before any of the code-built content replaces the page's
                // Content.
                InitializeComponent();
                // Records this page's name in the shared settings helper before orientation
                // handling, which runs next, is applied for the current page.
                SettingsHelper.CurrentWindowName = "SettingsPage";
                DeviceHelper.ManageOrientationForCurrentPage();
                // Black filler that expands vertically, so it takes up spare height between the
                // scroll area and the controls fixed at the bottom.
                BoxView bv = new BoxView();
                bv.BackgroundColor = Color.Black;
                bv.Color = Color.Black;
                bv.VerticalOptions = LayoutOptions.FillAndExpand;

                // Done button at the bottom of the page; its handler saves and then pops this
                // page.
                Button backBtn = new Button();
                backBtn.HorizontalOptions = LayoutOptions.FillAndExpand;
                backBtn.VerticalOptions = LayoutOptions.End;
                backBtn.Text = AppResources.Done;
                backBtn.TextColor = Color.White;
                backBtn.FontAttributes = FontAttributes.Bold;
                backBtn.BackgroundColor = Color.FromRgb(255, 0, 1);
                backBtn.Clicked += Btn_Clicked;

                // The user may be missing. The header then shows an empty nickname, and the
                // profile values are neither loaded nor compared when saving.
                User cUser = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
                // Kept in a field because _LoadValues and SaveSettings read it long after the
                // constructor returns.
                _CUser = cUser;
                string username = string.Empty;
                if(cUser != null)
                {
                    username = cUser.Nickname;
                }
                // The nickname is shown in a header-style label, restyled smaller and grey so it
                // reads as a value under the "Username" heading.
                Label headerLabel = getHeaderLabel(username);
                headerLabel.FontSize = 12;
                headerLabel.TextColor = Color.FromRgb(161, 161, 161);
                Grid distanceFrequencyGrid = getGrid();
                // Options are plain strings; _LoadValues selects the stored string directly and
                // falls back to "1", and SaveSettings parses the selected one as a double.
                var distanceFrequencyOptions = new List<string> { "1", "5", "10", "20" };
                _DistanceFreq = LayoutHelper.CreateCustomPicker("DistancePicker", distanceFrequencyOptions);
                distanceFrequencyGrid.Children.Add(_DistanceFreq, 0, 0);

                Grid unitOfMeasureGrid = getGrid();
                // "Km" is a literal while the miles option is localized; _LoadValues and
                // SaveSettings compare against these exact strings to map to the stored "Miles"
                // flag.
                var unitOfMeasureOptions = new List<string> { "Km", AppResources.Miles };
                _UnitOfMeasure = LayoutHelper.CreateCustomPicker("UnitOfMeasurePicker", unitOfMeasureOptions);
                unitOfMeasureGrid.Children.Add(_UnitOfMeasure, 0, 0);

                // The running labels get a " (Running)" suffix so they can be told apart from the
                // biking pair built further down.
                _HelpKmLabel = getHeaderLabel(AppResources.VocaleHelpKmSetting + " (Running)");
                _HelpMinuteLabel = getHeaderLabel(AppResources.VocaleHelpMinSetting + " (Running)");

                Grid helpMinuteGrid = getGrid();
                // Every numeric entry on this page is created with the same width of 300, numeric
                // keyboard and dark background with grey text.
                _HelpMinute = LayoutHelper.CreateCustomEntry("HelpMinute", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                helpMinuteGrid.Children.Add(_HelpMinute);
                Grid helpKmGrid = getGrid();
                _HelpKm = LayoutHelper.CreateCustomEntry("HelpKm", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                helpKmGrid.Children.Add(_HelpKm);

                Grid vocalTypeGrid = getGrid();
                // One list instance serves both vocal-type pickers. The handlers compare the
                // selected item with AppResources.Minutes and the literal "Km", so these strings
                // must stay in step with them.
                var vocalTypeOptions = new List<string> { AppResources.Minutes, "Km" };
                _VocalType = LayoutHelper.CreateCustomPicker("VocalType", vocalTypeOptions);
                // Changing the running vocal type enables one of the running help entries and
                // zeroes the other.
                _VocalType.SelectedIndexChanged += _VocalType_SelectedIndexChanged;
                vocalTypeGrid.Children.Add(_VocalType, 0, 0);

                _HelpKmLabelB = getHeaderLabel(AppResources.VocaleHelpKmSetting + " (Biking)");
                _HelpMinuteLabelB = getHeaderLabel(AppResources.VocaleHelpMinSetting + " (Biking)");

                Grid helpMinuteGridB = getGrid();
                _HelpMinuteB = LayoutHelper.CreateCustomEntry("HelpMinuteB", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                helpMinuteGridB.Children.Add(_HelpMinuteB);
                Grid helpKmGridB = getGrid();
                _HelpKmB = LayoutHelper.CreateCustomEntry("HelpKmB", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                helpKmGridB.Children.Add(_HelpKmB);

                Grid vocalTypeGridB = getGrid();
                // Same option list as the running picker, but with its own handler that works on
                // the biking entries.
                _VocalTypeB = LayoutHelper.CreateCustomPicker("VocalTypeB", vocalTypeOptions);
                _VocalTypeB.SelectedIndexChanged += _VocalTypeB_SelectedIndexChanged;
                vocalTypeGridB.Children.Add(_VocalTypeB, 0, 0);


                // Auto-pause rows: two numeric entries and one switch, each with its own label.
                _AutoMapPauseLabel = getHeaderLabel(AppResources.AutoMapPauseLabel);
                Grid autoMapPauseGrid = getGrid();
                _AutoMapPause = LayoutHelper.CreateCustomEntry("AutoMapPause", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                autoMapPauseGrid.Children.Add(_AutoMapPause);

                _AutoMapPauseStartLabel = getHeaderLabel(AppResources.AutoMapPauseStartLabel);
                Grid autoMapPauseStartGrid = getGrid();
                _AutoMapPauseStart = LayoutHelper.CreateCustomEntry("AutoMapPauseStart", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                autoMapPauseStartGrid.Children.Add(_AutoMapPauseStart);

                _AutoMapPauseStartBikeLabel = getHeaderLabel(AppResources.AutoMapPauseStartBikeLabel);
                Grid autoMapPauseStartBikeGrid = getGrid();
                _AutoMapPauseStartBike = new Switch();
                autoMapPauseStartBikeGrid.Children.Add(_AutoMapPauseStartBike);
                // "XorY" and "Z" are literal label texts rather than resource strings.
                _XYLabel = getHeaderLabel("XorY");
                Grid xyGrid = getGrid();
                _XY = LayoutHelper.CreateCustomEntry("XY", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                xyGrid.Children.Add(_XY);
                _ZLabel = getHeaderLabel("Z");
                Grid zGrid = getGrid();
                _Z = LayoutHelper.CreateCustomEntry("Z", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                zGrid.Children.Add(_Z);


                Grid timeoutGrid = getGrid();
                // Timeout options are strings; SaveSettings stores the selected text unchanged,
                // and _LoadValues falls back to "3".
                var timeoutOptions = new List<string> { "1", "3", "5", "10" };
                _Timeout = LayoutHelper.CreateCustomPicker("UploadTimeout", timeoutOptions);
                timeoutGrid.Children.Add(_Timeout, 0, 0);


                // Minimum and maximum entries; SaveSettings derives the three values in between
                // from these two.
                var p2Label = getHeaderLabel(AppResources.CadenceMin);
                Grid p2Grid = getGrid();
                _P2 = LayoutHelper.CreateCustomEntry("p2", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                p2Grid.Children.Add(_P2);

                var p6Label = getHeaderLabel(AppResources.CadenceMax);
                Grid p6Grid = getGrid();
                _P6 = LayoutHelper.CreateCustomEntry("p6", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                p6Grid.Children.Add(_P6);

                var etaLabel = getHeaderLabel(string.Format("{0}", AppResources.Birthdate));
                Grid etaGrid = getGrid();
                // Day/month/year display format; the date itself comes from the user record in
                // _LoadValues.
                _Eta = new DatePicker();
                _Eta.Format = "dd/MM/yyyy";
                _Eta.WidthRequest = 300;

                _Eta.BackgroundColor = Color.FromRgb(33, 32, 32);
                _Eta.TextColor = Color.FromRgb(161, 161, 161);
                etaGrid.Children.Add(_Eta);

                var weightLabel = getHeaderLabel(string.Format("{0}", AppResources.Weight));
                Grid weightGrid = getGrid();
                _Weight = LayoutHelper.CreateCustomEntry("weight", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                weightGrid.Children.Add(_Weight);

                var bikeWeightLabel = getHeaderLabel(string.Format("{0}", AppResources.BikeWeight));
                Grid bikeWeightGrid = getGrid();
                _BikeWeight = LayoutHelper.CreateCustomEntry("bikeWeight", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                bikeWeightGrid.Children.Add(_BikeWeight);

                var bpmCoeffLabel = getHeaderLabel(string.Format("{0}", AppResources.BpmCoeff));
                Grid bpmCoeffGrid = getGrid();
                _BpmCoeff = LayoutHelper.CreateCustomEntry("bpmCoeff", 300, Keyboard.Numeric, Color.FromRgb(33, 32, 32), Color.FromRgb(161, 161, 161));
                bpmCoeffGrid.Children.Add(_BpmCoeff);

                var activityTypeLabel = getHeaderLabel(string.Format("{0}", AppResources.ActivityType));
                Grid activityTypeGrid = getGrid();
                // The options are localized strings; SetActivityType turns stored or user-derived
                // values into one of them before selecting it.
                _ActivityType = LayoutHelper.CreateCustomPicker("activityType", new List<string> { AppResources.Biking, AppResources.Running });
                activityTypeGrid.Children.Add(_ActivityType);

                // All navigation and social buttons share one click handler, which tells them
                // apart by their Name property.
                var activitySelectionBtn = new CustomButton() { Text = AppResources.ActivitySelectionTitle, Name = "ActivitySelection", TextColor = Color.White };
                activitySelectionBtn.Clicked += NavButton1_Clicked;

                var startPageBtn = new CustomButton() { Text = AppResources.StartPage, Name = "StartPage", TextColor = Color.White };
                startPageBtn.Clicked += NavButton1_Clicked;

                var logoffBtn = new CustomButton { Text = AppResources.Logoff, Name = "Logoff", TextColor = Color.White };
                logoffBtn.Clicked += NavButton1_Clicked;
                // Image-only buttons with empty text, laid out side by side in the menu grid
                // below.
                var facebook = new CustomButton { Text = "", Name = "Facebook", TextColor = Color.White, Image = "fb1.png" };
                facebook.Clicked += NavButton1_Clicked;
                var twitter = new CustomButton { Text = "", Name = "Twitter", TextColor = Color.White, Image = "tw1.png" };
                twitter.Clicked += NavButton1_Clicked;
                var instagram = new CustomButton { Text = "", Name = "Instagram", TextColor = Color.White, Image = "insta1.png" };
                instagram.Clicked += NavButton1_Clicked;
                var youtube = new CustomButton { Text = "", Name = "Youtube", TextColor = Color.White, Image = "yt1.png" };
                youtube.Clicked += NavButton1_Clicked;
                var homeBtn = new CustomButton { Text = "", Name = "Home", TextColor = Color.White, Image = "home1.png" };
                homeBtn.Clicked += NavButton1_Clicked;
                // One-column grid holding every settings row, one row per child.
                var mainGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };

                ContentView headerView = null;
                if (_CUser != null)
                {
                    var redeemOnce = _CUser.RegisteredForChampionsTour19;
                }

                // Row counter: each Add puts its child in the next row, so every heading label
                // sits directly above its control's grid. Inserting a row means adding a pair in
                // the right place; the rows below shift down by themselves.
                int i = 0;
                mainGrid.Children.Add(getHeaderLabel(AppResources.Username), 0, i++);

                mainGrid.Children.Add(headerLabel, 0, i++);
                mainGrid.Children.Add(getHeaderLabel(AppResources.MenuReportLabel), 0, i++);
                mainGrid.Children.Add(distanceFrequencyGrid, 0, i++);
                mainGrid.Children.Add(getHeaderLabel(AppResources.MenuVisualizationLabel), 0, i++);
                mainGrid.Children.Add(unitOfMeasureGrid, 0, i++);

                mainGrid.Children.Add(_HelpMinuteLabel, 0, i++);
                mainGrid.Children.Add(helpMinuteGrid, 0, i++);
                mainGrid.Children.Add(_HelpKmLabel, 0, i++);
                mainGrid.Children.Add(helpKmGrid, 0, i++);
                mainGrid.Children.Add(getHeaderLabel(AppResources.VocalType + " (Running)"), 0, i++);
                mainGrid.Children.Add(vocalTypeGrid, 0, i++);
                mainGrid.Children.Add(_HelpMinuteLabelB, 0, i++);
                mainGrid.Children.Add(helpMinuteGridB, 0, i++);
                mainGrid.Children.Add(_HelpKmLabelB, 0, i++);
                mainGrid.Children.Add(helpKmGridB, 0, i++);
                mainGrid.Children.Add(getHeaderLabel(AppResources.VocalType + " (Biking)"), 0, i++);
                mainGrid.Children.Add(vocalTypeGridB, 0, i++);
                mainGrid.Children.Add(_AutoMapPauseLabel, 0, i++);
                mainGrid.Children.Add(autoMapPauseGrid, 0, i++);
                mainGrid.Children.Add(_AutoMapPauseStartLabel, 0, i++);
                mainGrid.Children.Add(autoMapPauseStartGrid, 0, i++);
                mainGrid.Children.Add(_AutoMapPauseStartBikeLabel, 0, i++);
                mainGrid.Children.Add(autoMapPauseStartBikeGrid, 0, i++);
                mainGrid.Children.Add(p2Label, 0, i++);
                mainGrid.Children.Add(p2Grid, 0, i++);
                mainGrid.Children.Add(p6Label, 0, i++);
                mainGrid.Children.Add(p6Grid, 0, i++);
                mainGrid.Children.Add(etaLabel, 0, i++);
                mainGrid.Children.Add(etaGrid, 0, i++);
                mainGrid.Children.Add(weightLabel, 0, i++);
                mainGrid.Children.Add(weightGrid, 0, i++);
                mainGrid.Children.Add(bikeWeightLabel, 0, i++);
                mainGrid.Children.Add(bikeWeightGrid, 0, i++);
                mainGrid.Children.Add(bpmCoeffLabel, 0, i++);
                mainGrid.Children.Add(bpmCoeffGrid, 0, i++);
                mainGrid.Children.Add(activityTypeLabel, 0, i++);
                mainGrid.Children.Add(activityTypeGrid, 0, i++);
                // The app version comes from a platform service resolved through the dependency
                // service and is shown as "label: version".
                string version = DependencyService.Get<IDeviceInfo>().AppVersion();
                var Version = LayoutHelper.CreateLabel(AppResources.VersionLabel + "" + string.Format(": {0}", version), 0, Color.White);
                Version.VerticalOptions = LayoutOptions.Center;
                // Only the settings grid is scrollable; the header, menu and buttons added to
                // combo below stay fixed.
                var wrap = new StackLayout();
                if (headerView != null)
                    wrap.Children.Add(headerView);
                wrap.Children.Add(mainGrid);
                var scroll = new ScrollView();
                scroll.Content = wrap;

                // The five icon buttons take columns 0 to 4 of a single row.
                var menuGrid = getGrid();
                menuGrid.Children.Add(facebook, 0, 0);
                menuGrid.Children.Add(twitter, 1, 0);
                menuGrid.Children.Add(instagram, 2, 0);
                menuGrid.Children.Add(youtube, 3, 0);
                menuGrid.Children.Add(homeBtn, 4, 0);
                // Final page stack, top to bottom: icon header, scrolling settings, filler, icon
                // menu, activity selection, log off, version and Done.
                var combo = new StackLayout();
                combo.Padding = 0;
                combo.Spacing = 0;
                combo.Children.Add(LayoutHelper.GetHeaderGrid(LayoutHelper.GetIcon("menuIcon.png", 0), 39));
                combo.Children.Add(scroll);
                combo.Children.Add(bv);
                combo.Children.Add(menuGrid);
                combo.Children.Add(activitySelectionBtn);
                combo.Children.Add(logoffBtn);
                combo.Children.Add(Version);
                combo.Children.Add(backBtn);
                _Grid = mainGrid;
                // Must run after every control exists, because it writes into all of them.
                _LoadValues();
                // Called directly, with the pickers as sender, so the enabled and zeroed state of
                // the help entries matches the selection _LoadValues just made.
                _VocalType_SelectedIndexChanged(_VocalType, new EventArgs());
                _VocalTypeB_SelectedIndexChanged(_VocalTypeB, new EventArgs());
                this.BackgroundColor = Color.Black;
                this.Content = combo;

                // Runs last, after the content is set, and may override the activity picker with a
                // stored or user-derived value.
                SetActivityType();
            }

            catch (Exception ex)
            {
                // Rethrows with the method name put in front of the message; the original
                // exception is not attached as inner, so only its message survives.
                throw new Exception(String.Format("Error in 'SettingsPage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Picks the activity type to show. A stored "ActivityType" setting wins. Without one, the
        /// user's activity type is read: "Race" becomes the localized Running text, "Bike" becomes
        /// Biking, any other non-empty value is used as it is, and an empty value falls back to
        /// Biking.
        /// </summary>
        private void SetActivityType()
        {
            try
            {
                var activityType = DatabaseHelper.GetSetting("ActivityType");
                if (String.IsNullOrEmpty(activityType))
                {
                    activityType = DatabaseHelper.GetActivityTypeFromUser(SettingsHelper.LoggedUserId);
                    if (!String.IsNullOrEmpty(activityType))
                    {
                        if (activityType == "Race")
                            activityType = AppResources.Running;
                        else if (activityType == "Bike")
                            activityType = AppResources.Biking;
                    }
                    else
                    {
                        activityType = AppResources.Biking;
                    }
                }
                if (!String.IsNullOrEmpty(activityType))
                {
                    // Reached with a non-empty value on every path, because the empty user case
                    // already fell back to Biking.
                    _ActivityType.SelectedItem = activityType;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'SetActivityType()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Running vocal-type handler. "Minutes" enables the minute entry and disables the km
        /// entry, setting it to "0"; "Km" does the reverse. Any other selection, including none,
        /// changes nothing.
        /// </summary>
        private void _VocalType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = sender as CustomPicker;
                // Returns quietly if the sender is not a CustomPicker.
                if (picker == null)
                    return;
                string vocalType = picker.SelectedItem as string;

                if (vocalType == AppResources.Minutes)
                {
                    _HelpKm.IsEnabled = false;
                    // Zeroed so SaveSettings stores 0 for the interval that does not apply; the
                    // old value is lost.
                    _HelpKm.Text = "0";
                    _HelpMinute.IsEnabled = true;
                }
                else if (vocalType == "Km")
                {
                    _HelpKm.IsEnabled = true;
                    _HelpMinute.IsEnabled = false;
                    _HelpMinute.Text = "0";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in '_VocalType_SelectedIndexChanged()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Same rules as the running handler, applied to the biking entry pair.
        /// </summary>
        private void _VocalTypeB_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = sender as CustomPicker;
                if (picker == null)
                    return;
                string vocalType = picker.SelectedItem as string;

                if (vocalType == AppResources.Minutes)
                {
                    _HelpKmB.IsEnabled = false;
                    _HelpKmB.Text = "0";
                    _HelpMinuteB.IsEnabled = true;
                }
                else if (vocalType == "Km")
                {
                    _HelpKmB.IsEnabled = true;
                    _HelpMinuteB.IsEnabled = false;
                    _HelpMinuteB.Text = "0";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in '_VocalTypeB_SelectedIndexChanged()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// Handles every navigation and social button by its Name. The modal pop is requested
        /// first, without awaiting it, whatever button was pressed, and a name outside the cases
        /// does nothing further.
        /// </summary>
        private void NavButton1_Clicked(object sender, EventArgs e)
        {
            try
            {
                CustomButton btn = sender as CustomButton;

                if (btn == null)
                    return;

                // Fire-and-forget: the switch below runs without waiting for the pop to finish.
                Navigation.PopModalAsync();

                string name = btn.Name;
                switch (name)
                {

                    case "ActivitySelection":
                        // Opens activity selection with its navigation bar hidden, pushed onto the
                        // current navigation stack.
                        var activitySelectionPage = new ActivitySelection(false, null, null, null, true);
                        NavigationPage.SetHasNavigationBar(activitySelectionPage, false);
                        Navigation.PushAsync(activitySelectionPage);
                        break;
                    case "Home":
                        // External links open in the system browser through Device.OpenUri; the
                        // app itself stays on this page.
                        Device.OpenUri(new Uri("http://www.sportapp.example"));
                        break;
                    case "Logoff":
                        // Sets the stored automatic-login flag for the logged user to true, then
                        // makes a new navigation page rooted at the login page the app's main
                        // page. That drops the current navigation stack instead of pushing onto
                        // it.
                        DatabaseHelper.SetAutomaticLoginFlag(SettingsHelper.LoggedUserId, true);
                        LoginPage loginPage = new LoginPage();
                        NavigationPage.SetHasNavigationBar(loginPage, false);
                        Application.Current.MainPage = new NavigationPage(loginPage);
                        break;
                    case "Facebook":
                        Device.OpenUri(new Uri("https://www.facebook.com/sportapppage"));
                        break;
                    case "Twitter":
                        Device.OpenUri(new Uri("https://www.twitter.com/sportapp1"));
                        break;

                    case "Instagram":
                        Device.OpenUri(new Uri("https://www.instagram.com/sportapppage/"));
                        break;

                    case "Youtube":
                        Device.OpenUri(new Uri("https://www.youtube.com/channel/YOUR_CHANNEL_ID"));
                        break;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'NavButton1_Clicked()':{0}", ex.Message));
            }

        }

        /// <summary>
        /// Shows an action sheet whose buttons are the OK text and one extra text from resources.
        /// OK opens the home link; the other button sets the automatic-login flag to true and
        /// pushes the login page onto the current stack. Dismissing the sheet in any other way does
        /// nothing.
        /// </summary>
        private async void manageHomeButton()
        {
            var action = await DisplayActionSheet(AppResources.HomeActionSheet1Text, AppResources.HomeActionSheet1OK, null, new string[] { AppResources.HomeActionSheet1Cancel });
            if (action == AppResources.HomeActionSheet1OK)
            {
                
                Device.OpenUri(new Uri("http://www.sportapp.example"));
            }
            else
                if (action == AppResources.HomeActionSheet1Cancel)
            {
                DatabaseHelper.SetAutomaticLoginFlag(SettingsHelper.LoggedUserId, true);
                LoginPage loginPage = new LoginPage();
                NavigationPage.SetHasNavigationBar(loginPage, false);
                await Navigation.PushAsync(loginPage);
            }
        }


        /// <summary>
        /// Returns an unpadded grid that fills the width. On every platform other than iOS it gets
        /// one fixed row 50 units high; on iOS no row is defined, so its height follows the
        /// content.
        /// </summary>
        private Grid getGrid()
        {
            Grid grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Padding = 0, RowSpacing = 0, ColumnSpacing = 0 };
            if (Device.RuntimePlatform != "iOS")
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            }
            return grid;
        }

        /// <summary>
        /// Fills every control from stored settings, one key at a time, and replaces empty values
        /// (and for many keys also "0") with defaults. The help-interval pairs are handled as
        /// pairs: if both read "0", a default km interval is used instead.
        /// </summary>
        private void _LoadValues()
        {
            try
            {
                _DistanceFreq.SelectedItem = DatabaseHelper.GetSetting("ReportDistanceFrequency");
                // An empty stored value selects "1"; a non-empty value is assigned as it is.
                if (_DistanceFreq.SelectedItem == null || _DistanceFreq.SelectedItem.ToString() == "")
                    _DistanceFreq.SelectedItem = "1";
                if (Convert.ToBoolean(DatabaseHelper.GetSetting("Miles")))
                    _UnitOfMeasure.SelectedItem = AppResources.Miles;
                else
                    _UnitOfMeasure.SelectedItem = "Km";
                _HelpMinute.Text = DatabaseHelper.GetSetting("Minutes");
                if (String.IsNullOrEmpty(_HelpMinute.Text))
                    _HelpMinute.Text = "0";
                _HelpKm.Text = DatabaseHelper.GetSetting("Km");
                if (String.IsNullOrEmpty(_HelpKm.Text))
                    _HelpKm.Text = "0";
                // Both running intervals zero, for example both missing, gives a default km
                // interval of "0.5" with the minute interval left at "0".
                if (_HelpKm.Text == "0" && _HelpMinute.Text == "0")
                    _HelpKm.Text = "0.5";
                // Setting the selection here happens before the constructor's explicit handler
                // calls, which then disable and zero the entry that doesn't apply.
                _VocalType.SelectedItem = DatabaseHelper.GetSetting("VocalType");
                if (_VocalType.SelectedItem == null || _VocalType.SelectedItem.ToString() == "")
                    _VocalType.SelectedItem = "Km";
                _HelpMinuteB.Text = DatabaseHelper.GetSetting("MinutesB");
                if (String.IsNullOrEmpty(_HelpMinuteB.Text))
                    _HelpMinuteB.Text = "0";
                _HelpKmB.Text = DatabaseHelper.GetSetting("KmB");
                if (String.IsNullOrEmpty(_HelpKmB.Text))
                    _HelpKmB.Text = "0";
                // The biking pair works the same way as the running pair, but with a default km
                // interval of "5".
                if (_HelpKmB.Text == "0" && _HelpMinuteB.Text == "0")
                    _HelpKmB.Text = "5";
                _VocalTypeB.SelectedItem = DatabaseHelper.GetSetting("VocalTypeB");
                if (_VocalTypeB.SelectedItem == null || _VocalTypeB.SelectedItem.ToString() == "")
                    _VocalTypeB.SelectedItem = "Km";
                _AutoMapPause.Text = DatabaseHelper.GetSetting("AutoMapPause");
                // "0" counts as unset here, so a stored zero is shown as the default 5;
                // SaveSettings applies the same rule.
                if (String.IsNullOrEmpty(_AutoMapPause.Text) || _AutoMapPause.Text == "0")
                    _AutoMapPause.Text = "5";
                _AutoMapPauseStart.Text = DatabaseHelper.GetSetting("AutoMapPauseStart");
                if (String.IsNullOrEmpty(_AutoMapPauseStart.Text) || _AutoMapPauseStart.Text == "0")
                    _AutoMapPauseStart.Text = "30";
                bool autoMapPauseStartBike = Convert.ToBoolean(DatabaseHelper.GetSetting("AutoMapPauseStartBike"));
                _AutoMapPauseStartBike.IsToggled = autoMapPauseStartBike;
                _XY.Text = DatabaseHelper.GetSetting("XY");
                if (String.IsNullOrEmpty(_XY.Text) || _XY.Text == "0")
                    _XY.Text = "0.8";
                _Z.Text = DatabaseHelper.GetSetting("Z");
                if (String.IsNullOrEmpty(_Z.Text) || _Z.Text == "0")
                    _Z.Text = "1.01";
                // Falls back to "3" only when the selection is empty after the assignment.
                _Timeout.SelectedItem = DatabaseHelper.GetSetting("Timeout");
                if (_Timeout.SelectedItem == null || _Timeout.SelectedItem.ToString() == "")
                    _Timeout.SelectedItem = "3";
                // Read from keys "Pallino2ON" and "Pallino6ON"; zero or empty becomes 25 and 125,
                // matching the fallbacks in SaveSettings.
                _P2.Text = DatabaseHelper.GetSetting("Pallino2ON");
                if (String.IsNullOrEmpty(_P2.Text) || _P2.Text == "0")
                    _P2.Text = "25";
                _P6.Text = DatabaseHelper.GetSetting("Pallino6ON");
                if (String.IsNullOrEmpty(_P6.Text) || _P6.Text == "0")
                    _P6.Text = "125";
                // Without a user record the date picker keeps its own initial date.
                if (_CUser != null)
                    _Eta.Date = _CUser.DateOfBirth;
                _Weight.Text = DatabaseHelper.GetSetting("Weight");
                // An unset or zero stored weight falls back to the user's weight if it is
                // positive; otherwise the entry stays empty or "0", and SaveSettings then applies
                // its gender-based default.
                if (String.IsNullOrEmpty(_Weight.Text) || _Weight.Text == "0")
                {
                    if(_CUser != null && _CUser.Weight > 0)
                    {
                        _Weight.Text = _CUser.Weight.ToString();
                    }
                }
                    
                _BikeWeight.Text = DatabaseHelper.GetSetting("BikeWeight");
                if (String.IsNullOrEmpty(_BikeWeight.Text) || _BikeWeight.Text == "0")
                    _BikeWeight.Text = "8";
                 // Zero or empty shows 220; SaveSettings has no matching fallback, so what is
                 // typed here is what gets saved.
                 _BpmCoeff.Text = DatabaseHelper.GetSetting("BpmCoeff");
                if (String.IsNullOrEmpty(_BpmCoeff.Text) || _BpmCoeff.Text == "0")
                    _BpmCoeff.Text = "220";
            }

            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in '_LoadValues()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Shared factory for the white-on-black row labels; the constructor restyles one of them
        /// for the nickname.
        /// </summary>
        private Label getHeaderLabel(string text)
        {
            try
            {
                return new Label
                {
                    Text = text,
                    TextColor = Color.White,
                    BackgroundColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 14
                };
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'getHeaderLabel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Turns the controls back into a string dictionary and saves it in one call, then updates
        /// the user record where the date or the weights differ. Selection-based values go in as
        /// strings; numeric ones are parsed, defaulted and converted back with ToString.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                double ReportDistanceFrequency = 1;
                // Starts at 1, but TryParse always writes its out value, so a non-numeric
                // selection ends up as 0 rather than 1.
                if (_DistanceFreq != null && _DistanceFreq.SelectedItem != null && !String.IsNullOrEmpty(_DistanceFreq.SelectedItem.ToString()))
                    double.TryParse(_DistanceFreq.SelectedItem.ToString(), out ReportDistanceFrequency);

                string unitOfMeasure = "0";
                // Stores "1" when the localized miles option is selected and "0" for anything
                // else, including no selection.
                if (_UnitOfMeasure != null && _UnitOfMeasure.SelectedItem != null && _UnitOfMeasure.SelectedItem.ToString() == AppResources.Miles)
                    unitOfMeasure = "1";

                int helpMinute = 0;
                int.TryParse(_HelpMinute.Text, out helpMinute);

                float helpKm = 0;
                if (!String.IsNullOrEmpty(_HelpKm.Text))
                    _HelpKm.Text = _HelpKm.Text.Replace(",", ".");
                float.TryParse(_HelpKm.Text, out helpKm);

                // Assumes the picker has a selection; _LoadValues gives both vocal-type pickers a
                // "Km" fallback.
                var vocalType = _VocalType.SelectedItem.ToString();

                int helpMinuteB = 0;
                int.TryParse(_HelpMinuteB.Text, out helpMinuteB);

                float helpKmB = 0;
                if (!String.IsNullOrEmpty(_HelpKmB.Text))
                    _HelpKmB.Text = _HelpKmB.Text.Replace(",", ".");
                float.TryParse(_HelpKmB.Text, out helpKmB);

                var vocalTypeB = _VocalTypeB.SelectedItem.ToString();
                int autoMapPause = 0;

                int.TryParse(_AutoMapPause.Text, out autoMapPause);
                // Zero, which is also what a failed parse gives, becomes 5; for the next value it
                // becomes 30. Negative numbers pass through.
                if (autoMapPause == 0)
                    autoMapPause = 5;

                int autoMapPauseStart = 0;

                int.TryParse(_AutoMapPauseStart.Text, out autoMapPauseStart);
                if (autoMapPauseStart == 0)
                    autoMapPauseStart = 30;

                string autoMapPauseStartBike = "0";
                if (_AutoMapPauseStartBike != null && _AutoMapPauseStartBike.IsToggled)
                    autoMapPauseStartBike = "1";

                double xy = 0;
                double.TryParse(_XY.Text, out xy);
                // Zero or unparsable becomes 0.8 for XY and 1.01 for Z, the same defaults
                // _LoadValues shows.
                if (xy.Equals(0))
                    xy = 0.8;
                double z = 0;
                double.TryParse(_Z.Text, out z);
                if (z.Equals(0))
                    z = 1.01;

                var timeout = _Timeout.SelectedItem.ToString();
                int p2 = 0;
                int.TryParse(_P2.Text, out p2);
                // Unlike the fields above, these treat negatives as unset too: anything at or
                // below zero becomes 25 or 125.
                if (p2 <= 0)
                    p2 = 25;
                int p6 = 0;
                int.TryParse(_P6.Text, out p6);
                if (p6 <= 0)
                    p6 = 125;
                // If the minimum is above the maximum, both go back to 25 and 125, so the delta
                // below is never negative.
                if (p2 > p6)
                {
                    p2 = 25;
                    p6 = 125;
                }
                // Quarter of the range by integer division. With 25 and 125 the delta is 25,
                // giving 50, 75 and 100. With 30 and 100 it is 70/4 = 17, giving 47, 64 and 81, so
                // the last step to the maximum is 19 instead of 17.
                int delta = p6 - p2;
                delta = delta / 4;
                int p3 = p2 + delta;
                int p4 = p3 + delta;
                int p5 = p4 + delta;

                // Age in whole years from days divided by 365, ignoring leap days; 10,000 days
                // gives 27.
                var interval = DateTime.Now - _Eta.Date;
                int eta = interval.Days / 365;
                double weight = 0;
                double.TryParse(_Weight.Text, out weight);
                // A weight of 10 or less, including an empty entry, becomes 75 for a male user and
                // 55 otherwise, which also covers a missing user record.
                if (weight <= 10)
                {
                    if (_CUser != null && _CUser.Gender  == Gender.Male)
                        weight = 75;
                    else
                        weight = 55;
                }
                    

                double bikeWeight = 8;
                // The initial 8 doesn't survive a failed parse, because TryParse sets 0 when it
                // fails.
                double.TryParse(_BikeWeight.Text, out bikeWeight);

                int bpmCoeff = 0;
                int.TryParse(_BpmCoeff.Text, out bpmCoeff);


                // Key names must match the ones _LoadValues reads back. Pallino3ON to Pallino5ON
                // and Eta are only written here, never loaded onto this page.
                Dictionary<string, string> settings = new Dictionary<string, string>()
                {
                    {"ReportDistanceFrequency", ReportDistanceFrequency.ToString()},
                {"Miles", unitOfMeasure},
                {"Minutes", helpMinute.ToString()},
                {"Km", helpKm.ToString()},
                {"VocalType", vocalType},
                {"MinutesB", helpMinuteB.ToString()},
                {"KmB", helpKmB.ToString()},
                {"VocalTypeB", vocalTypeB},
                {"AutoMapPause", autoMapPause.ToString()},
                {"AutoMapPauseStart", autoMapPauseStart.ToString()},
                {"AutoMapPauseStartBike", autoMapPauseStartBike},
                {"XY", xy.ToString()},
                {"Z", z.ToString()},
                {"Timeout", timeout},
                {"Pallino2ON", p2.ToString()},
                {"Pallino3ON", p3.ToString()},
                {"Pallino4ON", p4.ToString()},
                {"Pallino5ON", p5.ToString()},
                {"Pallino6ON", p6.ToString()},
                {"Eta", eta.ToString()},
                {"Weight", weight.ToString()},
                {"BikeWeight", bikeWeight.ToString()},
                    {"BpmCoeff", bpmCoeff.ToString() }
                };
                // ActivityType is added only when something is selected, so an existing stored
                // value is kept otherwise.
                if (_ActivityType != null && _ActivityType.SelectedItem != null)
                {
                    settings.Add("ActivityType", _ActivityType.SelectedItem.ToString());
                }
                DatabaseHelper.SaveSettings(settings);
                // Profile updates run only with a user record. Weights are compared after
                // truncating to int, so 72.4 against a stored 72.9 counts as unchanged and no
                // update is made.
                if (_CUser != null && _Eta.Date != _CUser.DateOfBirth)
                    DatabaseHelper.UpdateUserDateOfBirth(_Eta.Date);
                if (_CUser != null && (int)weight != (int)_CUser.Weight)
                    DatabaseHelper.UpdateUserWeight(weight);
                if (_CUser != null && (int)bikeWeight != (int)_CUser.BikeWeight)
                    DatabaseHelper.UpdateUserBikeWeight(bikeWeight);
                // Reached only when every step above succeeded.
                _SettingsSaved = true;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'SaveSettings()':{0}", ex.Message));
            }

        }

        /// <summary>
        /// Saves when the page goes away, unless the Done button already did. An exception from
        /// saving is rethrown with this method's name in front of the message.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            try
            {
                if (!_SettingsSaved)
                    SaveSettings();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in 'OnDisappearing()':{0}", ex.Message));
            }
        }
        /// <summary>
        /// Saves before popping, without animation. Once the flag is set, the OnDisappearing that
        /// follows skips saving a second time.
        /// </summary>
        private void Btn_Clicked(object sender, EventArgs e)
        {
            if (!_SettingsSaved)
                SaveSettings();
            Navigation.PopAsync(false);
        }


    }
}
