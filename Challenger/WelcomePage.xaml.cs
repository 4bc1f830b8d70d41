/*
 * Builds a screen that lists suggested opponent trainings and starts an activity from the chosen
 * one. The constructor assembles a StackLayout in a fixed child order, and GetTrainings later
 * swaps children 4 and 5 and toggles child 6 by index. Results come from the web service, or from
 * TrainingHelper when resuming, and are kept in _Res and drawn in slices of 15 starting at
 * _LastStartIndex. Scrolling to the bottom draws the next slice, with the scroll handler detached
 * until a one-second timer reattaches it. The start button reads the weather entries and
 * SettingsHelper.SelectedTrainingId, then pushes BikePage or TrainingPage.
 */
using System;
using Challenger.Resources;


using Newtonsoft.Json;
using Xamarin.Forms;
using System.Collections.Generic;
using Splat;
using System.Linq;
using Color = Xamarin.Forms.Color;
using System.Threading.Tasks;
using Xamarin.Auth;
using System.Diagnostics;
using System.Net.Http;
using XFShapeView;
using Acr.UserDialogs;

namespace Challenger
{
    public partial class WelcomePage : ContentPage
    {
        /// <summary>
        /// Kept so OnSizeAllocated can hide the start button in landscape; it stays null when the
        /// constructor returns early because no user is logged in.
        /// </summary>
        Button _BtnStartActivity;
        Entry temp;
        Entry wind;
        Entry humidity;
        StackLayout sl;
        /// <summary>
        /// Passed by ref to LayoutHelper.GetTrainingChoiseGrid, which can therefore replace the
        /// instance; that is why GetTrainings writes it back into sl.Children[5] after each draw.
        /// </summary>
        ScrollView trainingGrid;


        /// <summary>
        /// Scroll offset from the previous Scrolled event, compared with the new one so only
        /// downward movement loads more results.
        /// </summary>
        double _LastScrolledY;
        /// <summary>
        /// Full result list from the last GetTrainings call; paging reads slices of it and it is
        /// stored even when null or empty.
        /// </summary>
        List<ITrainingChoise> _Res;
        /// <summary>
        /// Index of the first result in the slice currently drawn; it moves in steps of 15 and
        /// never goes below 0.
        /// </summary>
        int _LastStartIndex;
        bool _Drawing;
        Grid _CompleteGrid;

        /// <summary>
        /// Checkbox state toggled by BtnMyTraining_Clicked; it starts true to match the checked
        /// image set on that button.
        /// </summary>
        bool _MyTraining;

        /// <summary>
        /// Distance as parsed from the constructor argument; it is handed on to the training page
        /// unconverted, unlike the local copy that GetTrainings turns from miles into kilometres.
        /// </summary>
        double _Distance;
        string _TrainingType;
        string _OpponentType;

        public WelcomePage(string activityType, string opponentType, string diffAlt, string opponent, string distance, string pace, string duration)
        {
            try
            {
                InitializeComponent();
                SettingsHelper.CurrentWindowName = "WelcomePage";

                DeviceHelper.ManageOrientationForCurrentPage();

                // Empty pace and duration default to "0" so the double.Parse calls below succeed.
                // Distance gets no default, so an empty or non-numeric distance throws and is
                // rethrown with this constructor's name.
                if (string.IsNullOrEmpty(pace))
                {
                    pace = "0";
                }

                if (string.IsNullOrEmpty(duration))
                {
                    duration = "0";
                }

                _TrainingType = activityType;
                _OpponentType = opponentType;
                SettingsHelper.OpponentNickname = opponent;
                _Distance = double.Parse(distance);

                //reset selected training id
                SettingsHelper.SelectedTrainingId = 0;

                User user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId); //get user logged
                // Without a logged user the page stops here, before any layout is assigned to
                // Content and before _BtnStartActivity is set.
                if (user == null)
                {
                    return;
                }

                string nickname = user.Nickname;
                if (string.IsNullOrEmpty(nickname))
                {
                    nickname = user.FirstName + " " + user.LastName;
                }

                TapGestureRecognizer tapImage = new TapGestureRecognizer();
                tapImage.Tapped += Tap_Tapped;

                var titleLabel = new Label
                {
                    Text = AppResources.SuggestedOpponents,
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };

                var noteLabel = new Label
                {
                    Text = "",
                    FontSize = 12,
                    TextColor = Color.White
                };

                var mapTitle = new Label
                {
                    Text = string.Format(AppResources.GetTrainingsByDistance),
                    FontSize = 12,
                    TextColor = Color.White
                };

                // These entries are read later by doAction with int.Parse, so a non-empty value
                // must be a whole number such as 21, not 21.5.
                temp = new Entry
                {
                    Placeholder = "Temperature",
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 80,
                    Keyboard = Keyboard.Numeric
                };

                wind = new Entry
                {
                    Placeholder = "Wind",
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 80,
                    Keyboard = Keyboard.Numeric
                };

                humidity = new Entry
                {
                    Placeholder = "Humidity",
                    HorizontalOptions = LayoutOptions.Center,
                    WidthRequest = 80,
                    Keyboard = Keyboard.Numeric
                };


                //i don't want this option now
                Button btnMyTraining = new Button()
                {
                    Text = "My training",
                    Image = (FileImageSource)"checkbox_Checked.png",
                    BackgroundColor = Color.White
                };
                btnMyTraining.Clicked += BtnMyTraining_Clicked;
                // Matches the checked image assigned to the button just above.
                _MyTraining = true;

                Grid myCGrid = LayoutHelper.GetBodyGrid();


                Button btnNewTrain = new Button()
                {
                    Text = "Get Trainings",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 100
                };
                btnNewTrain.Clicked += Btn1_Clicked;


                BoxView boxView = new BoxView
                {
                    BackgroundColor = Color.Black,
                    Color = Color.Black,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };


                Button btnTraining = new Button
                {
                    Text = AppResources.StartActivityLabel,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1),
                };
                btnTraining.Clicked += Btn2_Clicked;

                _BtnStartActivity = btnTraining;

                trainingGrid = new ScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand
                };


                // Scroll paging is wired only when the opponent type does not contain "virtual",
                // compared case-insensitively; GetTrainings uses the same test before toggling
                // child 6.
                if (!opponentType.ToLower().Contains("virtual"))
                {
                    trainingGrid.Scrolled += _TrainingGridScrolled;
                }



                Image menuImage = LayoutHelper.GetIcon("menuIcon.png", 0);



                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += TapGesture_Tapped;
                menuImage.GestureRecognizers.Add(tapGesture);


                // Child positions matter: 4 is the choice header, 5 the scrollable list and 6 the
                // black spacer, and GetTrainings addresses them by these indexes.
                sl = new StackLayout
                {
                    Padding = 0,
                    Spacing = 5,
                    Children = {
                        LayoutHelper.GetHeaderGrid2(menuImage),
                        titleLabel,
                        noteLabel,
                        myCGrid,
                        LayoutHelper.GetTrainingChoiseGridHeader(opponentType, _TrainingType),
                        trainingGrid,
                        boxView,
                        btnTraining
                    }
                };

                ActivityIndicator busyIndicator = new ActivityIndicator
                {
                    IsEnabled = true,
                    IsRunning = true,
                    IsVisible = false
                };
                // The indicator shows and hides with the page's own IsBusy property.
                busyIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
                busyIndicator.BindingContext = this;

                sl.Children.Add(busyIndicator);

                this.BackgroundColor = Color.Black;

                Content = sl;

                // Called synchronously, so the service request finishes before the constructor
                // returns; distance, pace and duration are parsed again here as doubles.
                GetTrainings(activityType, opponentType, diffAlt, opponent, double.Parse(distance), double.Parse(pace), double.Parse(duration));
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'WelcomePage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Loads the next slice when the user scrolls down to the end. The maximum offset is
        /// content height minus viewport height, so content of 2000 in a 600-high view fires once
        /// ScrollY reaches 1400 while moving down. The handler removes itself so repeated bottom
        /// events cannot queue several pages, and _SetDrawingFalse reattaches it.
        /// </summary>
        void _TrainingGridScrolled(object sender, ScrolledEventArgs e)
        {
            ScrollView s = sender as ScrollView;
            var content = s.Content as Grid;


            var height = s.ContentSize.Height - s.Height;

            if (_LastScrolledY < e.ScrollY && e.ScrollY >= height) //height is equal to scrollview height
            {
                LayoutHelper.ShowLoading(true);
                s.Scrolled -= _TrainingGridScrolled;
                // The background task only posts the redraw back to the main thread, where layout
                // changes must run.
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _NavigateGridManually(1);
                    });

                });
                // The callback returns false, so this timer fires once after one second.
                Device.StartTimer(TimeSpan.FromSeconds(1), _SetDrawingFalse);

            }
            // Updated on every event, including the one that triggered a page load.
            _LastScrolledY = e.ScrollY;
        }

        /// <summary>
        /// Timer callback that hides the loading overlay and re-subscribes the scroll handler;
        /// returning false stops the timer from repeating.
        /// </summary>
        bool _SetDrawingFalse()
        {
            LayoutHelper.ShowLoading(false);
            trainingGrid.Scrolled += _TrainingGridScrolled;
            _Drawing = false;
            return false;
        }

        /// <summary>
        /// Moves the drawn slice by 15: direction 0 goes back and any other value goes forward.
        /// From 30 with 50 results, forward gives 45 and redraws from 45; with 40 results, 45 is
        /// past the end and nothing changes. From 10, backward gives -5, which is clamped to 0.
        /// </summary>
        void _NavigateGridManually(int direction)
        {
            int newStartIndex = _LastStartIndex;
            if (direction == 0)
            {
                newStartIndex = newStartIndex - 15;
            }
            else
            {
                newStartIndex = newStartIndex + 15;
            }

            if (newStartIndex < 0)
            {
                newStartIndex = 0;
            }
            else if (newStartIndex >= _Res.Count)
            {
                return;
            }


            _LastStartIndex = newStartIndex;

            // The maximum offset is captured before the redraw and restored without animation
            // afterwards, so the view stays near where the user stopped instead of jumping to the
            // top.
            double currentHeight = trainingGrid.ContentSize.Height - trainingGrid.Height;

            LayoutHelper.GetTrainingChoiseGrid(_Res, _OpponentType, newStartIndex, 15, ref trainingGrid, _TrainingType);
            trainingGrid.ScrollToAsync(0, currentHeight, false);
        }

        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            // The menu icon opens the settings page.
            Navigation.PushAsync(new SettingsPage());
        }

        //get Planned Trainings via Webservice
        private void GetTrainings(string activityType, string opponentType, string diffAlt, string opponent, double distance, double pace, double duration, bool workOffline = false)
        {
            try
            {

                // Pace values below 1 are rescaled by 100/60, so 0.30 becomes 0.5 before it is
                // sent to the service.
                if (pace < 1)
                {
                    pace = pace * 100 / 60;
                }

                // With the unit set to "Mi", distance is divided by 0.621371 (miles per
                // kilometre), so 5 miles is sent as about 8.05 kilometres.
                if (DatabaseHelper.GetUm() == "Mi")
                {
                    distance = distance / 0.621371;
                }

                // The constructor never passes workOffline, so it stays false; with true the
                // method does nothing.
                if (!workOffline)
                {
                    //if network is available
                    if (ConnectionHelper.NetworkIsAvailable() || opponentType == "Resume Activity")
                    {
                        List<ITrainingChoise> res = new List<ITrainingChoise>();

                        if (opponentType != "Resume Activity")
                        {
                            // The service expects the server-side user id, which is looked up from
                            // the local logged-in id.
                            int user_id = DatabaseHelper.GetUserIdFromServer(SettingsHelper.LoggedUserId);

                            //get list of trainings for user from webservice
                            res = DependencyService.Get<IService>().GetTrainingsV2(user_id, activityType, opponentType, diffAlt, opponent, distance, pace, duration);
                        }
                        else
                        {
                            // Resuming uses only local data, which is why the network check above
                            // lets this case through even when offline.
                            res = TrainingHelper.GetTrainingToResume();
                        }

                        _Res = res;
                        if (res != null && res.Count > 0)
                        {
                            // The first slice always starts at index 0.
                            LayoutHelper.GetTrainingChoiseGrid(res, opponentType, 0, 15, ref trainingGrid, _TrainingType);

                            //update sl
                            sl.Children[4] = LayoutHelper.GetTrainingChoiseGridHeader(opponentType, _TrainingType);
                            sl.Children[5] = trainingGrid;
                            sl.Children[5].IsVisible = true;

                            if (!opponentType.ToLower().Contains("virtual"))
                            { 
                                // The spacer is shown only for non-virtual opponents, matching the
                                // condition used for scroll paging.
                                sl.Children[6].IsVisible = true;
                            }
                        }
                        else
                        {
                            // With no results, a message replaces the choice header at index 4,
                            // and the list and spacer are hidden.
                            var NotrainingFoundLabel = new Label
                            {
                                Text = AppResources.WelcomePageResultMessage,
                                HorizontalOptions = LayoutOptions.Center,
                                FontSize = 24,
                                TextColor = Color.White
                            };
                            sl.Children[4] = NotrainingFoundLabel;
                            sl.Children[5].IsVisible = false;

                            if (!opponentType.ToLower().Contains("virtual"))
                            {
                                sl.Children[6].IsVisible = false;
                            }
                        }
                    }
                    else
                    {
                        // The alert is not awaited, so the method returns while it is still
                        // showing.
                        DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'GetTrainings()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The image reflects the state before the flip: when the flag is true the button turns
        /// unchecked, then the flag becomes false.
        /// </summary>
        void BtnMyTraining_Clicked(object sender, EventArgs e)
        {
            try
            {
                Button bt = sender as Button;
                if (bt == null)
                {
                    return;
                }

                //change image
                if (_MyTraining)
                {
                    bt.Image = (FileImageSource)"checkbox_Unchecked.png";
                }
                else
                {
                    bt.Image = (FileImageSource)"checkbox_Checked.png";
                }

                _MyTraining = !_MyTraining;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'BtnMyTraining_Clicked()':{0}", ex.Message));
            }
        }

        void Tap_Tapped(object sender, EventArgs e) //function to back to login page
        {
            try
            {
                // The automatic-login flag is set to true for the logged user before the login
                // page is pushed.
                DatabaseHelper.SetAutomaticLoginFlag(SettingsHelper.LoggedUserId, true);

                LoginPage lp = new LoginPage();
                NavigationPage.SetHasNavigationBar(lp, false);
                Navigation.PushAsync(lp);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'Tap_Tapped()':{0}", ex.Message));
            }
        }


        void Btn1_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the loading overlay, and doAction's finally hides it again. The work is started
        /// with Task.Run, but doAction marshals straight back to the main thread.
        /// </summary>
        void Btn2_Clicked(object sender, EventArgs e)
        {
            try
            {
                LayoutHelper.ShowLoading(true);

                Task.Run(() => {

                    doAction();
                });
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'Btn2_Clicked()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Empty or whitespace weather entries stay 0; any other text must parse as an int or the
        /// error is rethrown.
        /// </summary>
        async void doAction(){

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    int tempValue = 0;
                    int windValue = 0;
                    int humidityValue = 0;

                    if (!string.IsNullOrEmpty(temp.Text) && !string.IsNullOrWhiteSpace(temp.Text))
                    {
                        tempValue = int.Parse(temp.Text);
                    }

                    if (!string.IsNullOrEmpty(wind.Text) && !string.IsNullOrWhiteSpace(wind.Text))
                    {
                        windValue = int.Parse(wind.Text);
                    }

                    if (!string.IsNullOrEmpty(humidity.Text) && !string.IsNullOrWhiteSpace(humidity.Text))
                    {
                        humidityValue = int.Parse(humidity.Text);
                    }
                    

                    //get selected training
                    var trainingToStart = SettingsHelper.SelectedTrainingId;

                    // Zero means no suggestion was picked, since the constructor resets the id.
                    // The user must confirm with the OK choice, and the activity then starts with
                    // alone set to true.
                    if (trainingToStart == 0) //no training selected
                    {
                        string action = await DisplayActionSheet(AppResources.WelcomePageActionSheet1Text, AppResources.WelcomePageActionSheet1Cancel, null, new[] { AppResources.WelcomePageActionSheet1OK });
                        if (action == AppResources.WelcomePageActionSheet1OK)
                        {
                            goToTrainingView(tempValue, windValue, humidityValue, _TrainingType, true);
                        }
                    }
                    else //training selected, start to create new training
                    {
                        // With a selection, alone becomes true only when resuming a stored
                        // training whose TrainingMode contains "no challenge", compared
                        // case-insensitively.
                        bool alone = false;

                        if (_OpponentType == "Resume Activity")
                        {
                            Training training = DatabaseHelper.GetTrainingByLocalId(trainingToStart);
                            if (training != null && !string.IsNullOrEmpty(training.TrainingMode) && (training.TrainingMode.ToLower().Contains("no challenge")))
                            {
                                alone = true;
                            }
                        }
                        
                        goToTrainingView(tempValue, windValue, humidityValue, _TrainingType, alone);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("Error in 'doAction()':{0}", ex.Message));
                }
                finally
                {
                    // Because the try sits inside the async lambda, this runs only after the
                    // action sheet is answered or an error is raised.
                    LayoutHelper.ShowLoading(false);
                }
            });
        }

        /// <summary>
        /// When resuming, the id to resume is the selected training, and its stored TrainingType
        /// overrides the passed type unless the training or its type is null. The type must equal
        /// "Biking" exactly, case-sensitively, to open BikePage; every other type opens
        /// TrainingPage with the same argument list.
        /// </summary>
        void goToTrainingView(int tempValue, int windValue, int humidityValue, string trainingType, bool alone)
        {
            try
            {
                bool resuming = false;
                long trainToResume = 0;

                if (_OpponentType == "Resume Activity")
                {
                    resuming = true;
                    trainToResume = SettingsHelper.SelectedTrainingId;
                    trainingType = DatabaseHelper.GetTrainingByLocalId(trainToResume)?.TrainingType ?? trainingType;
                }

                //BIKING
                //redirect to training page
                if (trainingType == "Biking")
                {
                    //navigate to new page
                    BikePage tp = new BikePage(tempValue, windValue, humidityValue, this._Distance.ToString(), trainToResume, null, null, null, 0, trainingType, alone, 0, 0, false, 0, false, 0, resuming, null, false, null, false);
                    NavigationPage.SetHasNavigationBar(tp, false);

                    Navigation.PushAsync(tp);
                }
                else
                {
                    //navigate to new page
                    TrainingPage tp = new TrainingPage(tempValue, windValue, humidityValue, this._Distance.ToString(), trainToResume, null, null, null, 0, trainingType, alone, 0, 0, false, 0, false, 0, resuming, null, false, null, false);
                    NavigationPage.SetHasNavigationBar(tp, false);

                    Navigation.PushAsync(tp);
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'goToTrainingView()':{0}", ex.Message));
            }
        }


        /// <summary>
        /// Runs each time the page comes back into view, so the current window name and orientation
        /// handling are applied again, and the landscape notice is shown every time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SettingsHelper.CurrentWindowName = "WelcomePage";

            DeviceHelper.ManageOrientationForCurrentPage();

            DisplayAlert("", AppResources.ReportLandscapeWelcomePage, "OK");

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // With no logged user the constructor returns before the start button is set.
            if (_BtnStartActivity == null)
            {
                return;
            }

            // Landscape (width greater than height) hides the start button; a square or portrait
            // size shows it.
            if (width > height)
            {
                _BtnStartActivity.IsVisible = false;
            }
            else
            {
                _BtnStartActivity.IsVisible = true;
            }
        }
        
    }
}
