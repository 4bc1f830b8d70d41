/*
 * Builds, in code, a page where the user picks an activity type and a challenge type. From there
 * it starts a training or bike session, the welcome/opponent flow, the last training or the list
 * of past trainings. The constructor creates the pickers, entries and buttons, restores the saved
 * picker choices through getFilters, and schedules checkForSyncro on a one-shot timer.
 * checkForSyncro may upload pending data on a background task and then hands over to
 * checkForActivityToResume, which after two seconds may show an ads popup or a social share popup.
 * When the ads popup finishes, checkForSyncro runs again with _CheckActivityToResume cleared, so
 * the ads step is not reached a second time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.DeviceOrientation.Abstractions;
using Plugin.Geolocator.Abstractions;
using Plugin.Media;
using System.Threading.Tasks;
using Challenger.UserTrainings;
using Plugin.DeviceOrientation;
using Xamarin.Forms.Xaml;
using XFShapeView;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Diagnostics;
using Challenger.Services;
using Plugin.Connectivity;
using Challenger.Helper;
using Acr.UserDialogs;
using Challenger.Popup;
using Challenger.Interface;
using Challenger.Resources;

namespace Challenger
{
	public partial class ActivitySelection : ContentPage
	{
		#region Declarations
		/// <summary>
		/// _SL is the page's single vertical stack: every control built in the constructor goes
		/// into it, and it becomes the ScrollView's content.
		/// </summary>
		StackLayout _SL;
		StackLayout _SL2;
		/// <summary>
		/// The SelectedIndex of these two pickers is passed to LocalizationHelper to get English
		/// activity and opponent names, so the order of their items matters.
		/// </summary>
		CustomPicker _OpponentTypePicker;
		CustomPicker _ActivityTypePicker;
		CustomEntry _Distance;
		CustomEntry _OpponentPicker;
		CustomEntry _Pace;
		CustomEntry _Duration;
		Button _NoOpponentCheckbox;
		Button _LastTrainingButton;
		Button _StartActivityButton;
		Button _ViewMyTrainingButton;
		Label _lblOpponent;
		Label _lblDistance;
		Label _lblPace;
		Label _lblDuration;
		Xamarin.Forms.Switch _NYCMarathonBannerFlag;

		/// <summary>
		/// Loaded once in the constructor and may be null; checkForActivityToResumeLasped treats a
		/// null user as not biking.
		/// </summary>
		User _CUser;
		/// <summary>
		/// These three come from the constructor and are only handed to
		/// TrainingHelper.ShareToSocial when a share popup is shown.
		/// </summary>
		Training _MyTr = null;
		List<TrainingPoint> _Points;
		List<TrainingPoint> _ChgPoints;
		List<string> _ActivityTypes;
		List<string> _OpponentTypes;
		bool _IsTrialExpired;
		/// <summary>
		/// Starts from the showBanner argument. It is turned off when the
		/// "DontShowNYCMarathonBanner" setting is "1" or when getFilters resolves the activity to
		/// Biking.
		/// </summary>
		bool _ShowNYCMarathonBanner;
		/// <summary>
		/// When true, no share popup follows the ads popup or the resume check; the constructor's
		/// default is true.
		/// </summary>
		bool _NoSocialShare;
        /// <summary>
        /// AdsPopupFinished clears this, so its own call to checkForSyncro does not schedule the
        /// resume check, and with it the ads popup, again.
        /// </summary>
        bool _CheckActivityToResume = true;
		string _NYCMarathonPurchaseID = "com.challengerpro.nycmarathon";
		#endregion

		#region Constructor
		/// <summary>
		/// showBanner asks for the ads popup, and the three share arguments let a finished training
		/// be shared once the page is up. noSocialShare, true by default, suppresses that sharing.
		/// Any exception is rethrown as a new Exception that keeps only the original message,
		/// prefixed with the method name.
		/// </summary>
		public ActivitySelection(bool showBanner = false, Training shareMyTr = null, List<TrainingPoint> sharePoints = null, List<TrainingPoint> shareChgPoints = null, bool noSocialShare = true)
		{
			try
			{
				SettingsHelper.CurrentWindowName = "ActivitySelection";
				DeviceHelper.ManageOrientationForCurrentPage();


                _MyTr = shareMyTr;
                _Points = sharePoints;
                _ChgPoints = shareChgPoints;
				_NoSocialShare = noSocialShare;

                InitializeComponent();

				//update user token
				if (!string.IsNullOrWhiteSpace(SettingsHelper.UserToken))
				{
					DatabaseHelper.UpdateUserToken(SettingsHelper.UserToken);
				}
				_ShowNYCMarathonBanner = showBanner;
				// Example: showBanner is true but the setting reads "1", so the banner stays off.
				if (_ShowNYCMarathonBanner && DatabaseHelper.GetSetting("DontShowNYCMarathonBanner") == "1")
				{
					_ShowNYCMarathonBanner = false; // don't show advert again
				}
				User u = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
				_CUser = u;
				// The rating prompt needs a network, a known user with at least one completed
				// training, and more than 15 whole days since LastRatingDate. TimeSpan.Days
				// truncates, so 15 days and 23 hours gives 15 and no prompt, while 16 days
				// prompts. The date is updated before the prompt shows, so the next prompt waits a
				// full period even if this one is dismissed.
				if (ConnectionHelper.NetworkIsAvailable() && u != null && u.CompletedTrainings > 0)
				{
					if ((System.DateTime.Now - u.LastRatingDate).Days > 15)
					{
						DatabaseHelper.UpdateLastRatingDate(SettingsHelper.LoggedUserId);
						DependencyService.Get<IAppRating>().Show();
					}
				}
				// Kept in a field here; checkForSyncro asks DatabaseHelper for the trial state
				// again rather than reading this field.
				_IsTrialExpired = DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId);
				SettingsHelper.OpponentNickname = string.Empty;

				// Stop tracking listener
				LocationHelper locationHelper = new LocationHelper();
				// A fresh LocationHelper is asked for its locator, and a listener still running
				// from an earlier session is stopped. StopListeningAsync is not awaited, so the
				// constructor carries on before it completes.
				if (locationHelper != null && locationHelper.GetLocator() != null)
				{
					if (locationHelper.GetLocator().IsListening)
					{
						locationHelper.GetLocator().StopListeningAsync();
					}
				}
                // Reset so no earlier training stays selected; the Challenge-offline and
                // last-training paths set it again just before navigating.
                SettingsHelper.SelectedTrainingId = 0;


				// The index order here is what GetActivityTypeEN receives, and getFilters' last
				// fallback, index 1, selects the second entry, Biking.
				_ActivityTypes = new List<string> () {
					AppResources.Running,
					AppResources.Biking
				};

				// The order matters in the same way for GetOpponentTypeEN in doAction.
				_OpponentTypes = new List<string> () {
					AppResources.NoChallenge,
					AppResources.ChallengeMyself,
					AppResources.ChallengeRealUser,
					AppResources.ChallengeVirtualUser,
					AppResources.NoChallengeOffline,
					AppResources.ChallengeOffline,
					AppResources.ResumeActivity,
				};

				Image headerImage = LayoutHelper.GetIcon("menuIcon.png");

				// Tapping the menu icon in the header opens SettingsPage.
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += TapGesture_Tapped;
				headerImage.GestureRecognizers.Add(tapGestureRecognizer);

				_SL = new StackLayout
				{
					Spacing = 0,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				// A white box of header height comes first, then the header grid holding the menu
				// icon.
				_SL.Children.Add(LayoutHelper.GetBox(500, LayoutHelper.GetHeaderHeight(), Color.White));
				_SL.Children.Add(LayoutHelper.GetHeaderGrid2(headerImage));

				Label lblTitle = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.White,
					Text = AppResources.ActivitySelectionTitle,
					FontAttributes = FontAttributes.Bold
				};
				_SL.Children.Add(lblTitle);

				_SL.Children.Add(addLabel(AppResources.ActivityTypeLabel));
				_ActivityTypePicker = addPicker("ActivityType", _ActivityTypes);
				_SL.Children.Add(_ActivityTypePicker);

				_SL.Children.Add(addLabel(AppResources.OpponentTypeLabel));
				// The handler is attached after addPicker has already set SelectedIndex to 0, so
				// it does not run for the initial NoChallenge selection. The constructor sets the
				// matching visibility itself further down.
				_OpponentTypePicker = addPicker("OpponentType", _OpponentTypes);
				_OpponentTypePicker.SelectedIndexChanged += _OpponentTypePicker_SelectedIndexChanged;
				_SL.Children.Add(_OpponentTypePicker);

				_NoOpponentCheckbox = LayoutHelper.GetCheckBox(AppResources.WithoutChallengeLabel, false, 300);

				_lblOpponent = addLabel(AppResources.SelectOpponentLabel);
				_SL.Children.Add(_lblOpponent);
				// "---" is a placeholder for challenge types that need no typed opponent; the
				// change handler resets or clears it.
				_OpponentPicker = new CustomEntry { Name = "Opponent", Keyboard = Keyboard.Default, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromRgb(33, 32, 32), TextColor = Color.FromRgb(161, 161, 161), Text = "---", IsVisible = false };
				_SL.Children.Add(_OpponentPicker);

				_lblPace = addLabel(AppResources.SelectOpponentPaceLabel);
				_SL.Children.Add(_lblPace);
				// Pace, Duration and Distance start hidden. doAction replaces commas with dots in
				// them, so "5,5" is sent on as "5.5".
				_Pace = new CustomEntry { Name = "Pace", Text = "", Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromRgb(33, 32, 32), TextColor = Color.FromRgb(161, 161, 161), IsVisible = false };
				_SL.Children.Add(_Pace);

				_lblDuration = addLabel(AppResources.SelectOpponentDurationLabel);
				_SL.Children.Add(_lblDuration);
				_Duration = new CustomEntry { Name = "Duration", Text = "", Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromRgb(33, 32, 32), TextColor = Color.FromRgb(161, 161, 161), IsVisible = false };
				_SL.Children.Add(_Duration);


				// The distance label ends with the unit returned by DatabaseHelper.GetUm, in
				// parentheses.
				string distanceLabel = string.Format("{0} ({1})", AppResources.DistanceLabel, DatabaseHelper.GetUm());
				_lblDistance = addLabel(distanceLabel);
				_SL.Children.Add(_lblDistance);
				_Distance = new CustomEntry { Name = "Distance", Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromRgb(33, 32, 32), TextColor = Color.FromRgb(161, 161, 161), IsVisible = false };
				_SL.Children.Add(_Distance);

				// This BoxView expands vertically, pushing the buttons added after it toward the
				// bottom of the stack.
				var lastLine = new BoxView { BackgroundColor = Color.Black, Color = Color.Black, VerticalOptions = LayoutOptions.FillAndExpand };
				_SL.Children.Add(lastLine);
				_LastTrainingButton = new Button
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					Text = AppResources.StartActivityLastTrainingLabel,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = Color.FromRgb(255, 0, 1)
				};
				_LastTrainingButton.Clicked += StartLastTraining_Clicked;
				_SL.Children.Add(_LastTrainingButton);

				lastLine = new BoxView { HorizontalOptions=LayoutOptions.FillAndExpand, BackgroundColor = Color.Black, Color = Color.Black, HeightRequest=10 };
				_SL.Children.Add(lastLine);
				_ViewMyTrainingButton = new Button
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.Center,
					Text = AppResources.MyTrainings,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = Color.FromRgb(255, 0, 1)
				};
				_ViewMyTrainingButton.Clicked += ViewMyTrainingButton_Clicked;

				_StartActivityButton = new Button
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					Text = AppResources.FindOpponent,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = Color.FromRgb(255, 0, 1)
				};
				_StartActivityButton.Clicked += StartActivityButton_Clicked;


				// Two equal star columns put My trainings on the left and the start button on the
				// right, in one auto-height row.
				Grid gridButtons = new Grid {
					RowDefinitions = {
						new RowDefinition { Height = GridLength.Auto }
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
					}
				};
				gridButtons.Children.Add(_ViewMyTrainingButton, 0, 0);
				gridButtons.Children.Add(_StartActivityButton, 1, 0);

				_SL.Children.Add(gridButtons);
				// Called only once the pickers exist, because it sets their selection.
				getFilters();

				var indicator = new ActivityIndicator
				{
					IsEnabled = true,
					IsRunning = true,
					IsVisible = false,
					BindingContext = this
				};
				// The spinner is bound to the page's own IsBusy, since its BindingContext is the
				// page.
				indicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
				_SL.Children.Add(indicator);


				var scroll = new ScrollView
				{
					Content = _SL
				};

				this.BackgroundColor = Color.Black;
				this.Content = scroll;

				// The initial state for the default NoChallenge selection, which the change
				// handler never saw. The opponent, distance, pace and duration fields are hidden,
				// the last-training button is hidden, and the start caption is reset.
				_OpponentPicker.IsVisible = false;
				_Distance.IsVisible = false;
				_lblOpponent.IsVisible = false;
				_lblDistance.IsVisible = false;
				_lblPace.IsVisible = false;
				_lblDuration.IsVisible = false;
				_Pace.IsVisible = false;
				_Duration.IsVisible = false;
				_LastTrainingButton.IsVisible = false;
				_StartActivityButton.Text = AppResources.StartActivityLabel;

                // A 1 ms timer defers checkForSyncro until after construction; it returns false,
                // so the timer fires only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(1), checkForSyncro);
            }
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'ActivitySelection()':{0}", ex.Message));
			}
		    }

        /// <summary>
        /// Syncs only when the trial is not expired, the network is up and
        /// SincroHelper.IncomingUpload is true. The sync runs on a background task behind a
        /// progress popup, and the resume check is then scheduled on the main thread if
        /// _CheckActivityToResume is set. Without a sync, the resume check is called directly. It
        /// returns false so a timer that calls it stops.
        /// </summary>
        bool checkForSyncro()
        {
			var mLoaderPopupPage = new LoaderPopupPage();
            try
            {
				if (!DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId)
					&& ConnectionHelper.NetworkIsAvailable()
					&& SincroHelper.IncomingUpload()
                  )
               {
					// The popup is passed by ref, and the same instance goes to SyncAll and to the
					// catch block that hides it.
					LayoutHelper.ShowProgress(ref mLoaderPopupPage, true);
					SettingsHelper.IsSync = true;
					Task.Run(() =>
                    {

						//  Syncro
                        List<TrainingPoint> pointsBeforeUpload = DatabaseHelper.GetTrainingPointsToUpload(0);
						List<Training> trainingBeforeUpload = DatabaseHelper.GetTrainingsToUpload(false);
						SincroHelper.Skip = false;
						SincroHelper.SyncAll(ref mLoaderPopupPage);
                        
                        
						if (_CheckActivityToResume)
						{
							List<TrainingPoint> pointsAfterUpload = DatabaseHelper.GetTrainingPointsToUpload(0);
							if ((trainingBeforeUpload.Count > 0 || pointsBeforeUpload.Count > 0)
								&& pointsAfterUpload.Count == 0)
							{
								// The resume check starts a timer and may show popups, so in both
								// outcomes it is marshalled back to the main thread.
								Device.BeginInvokeOnMainThread(() =>
									{
										this.checkForActivityToResume();
									});
								return;

							}

							Device.BeginInvokeOnMainThread(() =>
													{
														this.checkForActivityToResume();
													});
						}
					});
				}
				else
				{
                    if (_CheckActivityToResume)
                    {
                        checkForActivityToResume();
                    }
				}

            }
            catch (Exception ex) {
				// On failure the sync flag is reset, the progress popup is hidden and the error
				// message is shown.
				SettingsHelper.IsSync = false;
				LayoutHelper.ShowProgress(ref mLoaderPopupPage, false);
				DisplayAlert(AppResources.ErrorTitle, ex.Message,"OK");

            }
            return false;
        }

        /// <summary>
        /// Waits two seconds with a one-shot timer before the ads and share step; scheduling errors
        /// are logged, not rethrown.
        /// </summary>
        void checkForActivityToResume()
        {
            try
            {
                Device.StartTimer(TimeSpan.FromSeconds(2), checkForActivityToResumeLasped);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'checkForActivityToResume()':{0}", ex.Message));
            }
        }
		/// <summary>
		/// Runs once, since it returns false. With the banner flag set, the item not purchased and
		/// the user not biking, it opens the ads popup and subscribes to AdsPopupPage.Finished. It
		/// then returns, leaving the share to AdsPopupFinished. Otherwise it shares when a training
		/// and its points were passed in and sharing is allowed.
		/// </summary>
		bool checkForActivityToResumeLasped()
		{
			String dontshowChampionTour19Banner = DatabaseHelper.GetSetting("DontShowChampionsTour19Banner");
			if (_CUser!=null)
			{
				var regForCTour = _CUser.RegisteredForChampionsTour19;
			}

			if (_ShowNYCMarathonBanner && !DatabaseHelper.ItemIsPurchased(_NYCMarathonPurchaseID))
			{
				// The ad is shown only when the user's activity is not "Bike". A missing user or a
				// null or empty Activity counts as not biking.
				if (_CUser == null || String.IsNullOrEmpty(_CUser.Activity) || _CUser.Activity != "Bike")
				{
					LayoutHelper.ShowAdsPopupAsync(_ShowNYCMarathonBanner,_CUser, _NYCMarathonPurchaseID, false);
					AdsPopupPage.Finished +=AdsPopupFinished;
					return false;
				}
			}
			if (_MyTr != null && _Points != null && !_NoSocialShare)
				{
						ShowSharePopup();
				}

			return false;
		}

		/// <summary>
		/// Unsubscribes first so later Finished events no longer reach this page. Clearing
		/// _CheckActivityToResume lets checkForSyncro sync again without scheduling another ads
		/// popup. Here only _NoSocialShare gates the share call.
		/// </summary>
		void AdsPopupFinished(object sender, EventArgs e)
		{
			try
			{
				AdsPopupPage.Finished -= AdsPopupFinished;
				_CheckActivityToResume = false;
				checkForSyncro();
				if (!_NoSocialShare)
				{
				     ShowSharePopup();
				}
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'AdsPopupFinished()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Forwards the training, its points and the challenge points to TrainingHelper; errors are
		/// rethrown with the method name.
		/// </summary>
		void ShowSharePopup()
		{
			try
			{
					TrainingHelper.ShareToSocial(_MyTr, _Points, _ChgPoints);
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'ShowSharePopup()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Asks only when DatabaseHelper reports trainings to resume. On Yes it opens WelcomePage
		/// with opponent type "Resume Activity", distance "0", the current opponent text, and pace
		/// and duration with commas turned into dots. It sets ChgIsPC to true first.
		/// </summary>
		async void checkForActivityToResumeDOAsync()
		{
			if (DatabaseHelper.GetTrainingsToResume().Count == 0)
			{
				return;
			}
			string ans = await DisplayActionSheet(AppResources.UncompletedTrainingMessage, "No", null, AppResources.Yes);
				if (ans == AppResources.Yes)
				{
					string sectionType = Helper.LocalizationHelper.GetActivityTypeEN(_ActivityTypePicker.SelectedIndex);
					string opponentType = "Resume Activity";
					SettingsHelper.ChgIsPC = true;
					string opponentNickname = _OpponentPicker.Text;
					string opponentDistance = "0";
					string pace = _Pace.Text.Replace(",", ".");
					string duration = _Duration.Text.Replace(",", ".");

					await Navigation.PushAsync(new WelcomePage(sectionType, opponentType, string.Empty, opponentNickname, opponentDistance, pace, duration));
				}
		}

		async void _CreateFakeTraining()
		{
			DatabaseHelper.CreateFakeTraining();
		}

		/// <summary>
		/// The activity choice is taken first from the saved "ActivityType" setting, then from the
		/// user's record, and finally defaults to Biking. If the result cannot be selected, the
		/// user's record is tried again with case-insensitive matching, and then index 1 is forced.
		/// </summary>
		void getFilters()
		{
			try
			{
				string activityType = DatabaseHelper.GetSetting("ActivityType");
				if (String.IsNullOrEmpty(activityType))
				{
					//if user selected another language, before compile this page, we try from the user of DB (initialize as first time)
					activityType = DatabaseHelper.GetActivityTypeFromUser(SettingsHelper.LoggedUserId);
					if (!String.IsNullOrEmpty(activityType))
					{
						// The user's field may hold several types separated by ";". A single entry
						// is used, and more than one falls back to Running: "Race;Bike" gives
						// Running, while "Bike" gives Biking.
						var selTypes = activityType.Split(new string[]{";"}, StringSplitOptions.RemoveEmptyEntries);
						if (selTypes.Length == 1)
						{
							activityType = selTypes[0];
						} else
						{
							activityType = AppResources.Running;
						}
						// The stored English values "Race" and "Bike" are mapped to the localised
						// picker items; any other single value is kept as it is.
						if (activityType == "Race")
						{
							activityType = AppResources.Running;
						} else if (activityType == "Bike")
						{
							activityType = AppResources.Biking;
						}
					}
				}
				if (String.IsNullOrEmpty(activityType))
				{
					activityType = AppResources.Biking;
				}
				// Biking turns the banner off, matching the ads check that skips biking users.
				if (activityType == AppResources.Biking)
				{
					_ShowNYCMarathonBanner = false;
				}
				string opponentType = DatabaseHelper.GetSetting("OpponentType");
				if (String.IsNullOrEmpty(opponentType))
				{
					opponentType = AppResources.NoChallenge;
				}

				if (!String.IsNullOrEmpty(activityType))
				{
					// If the value is not among the picker items, for example one saved under
					// another UI language, SelectedIndex stays -1 and the retry below runs.
					_ActivityTypePicker.SelectedItem = activityType;
				}
				if (_ActivityTypePicker.SelectedIndex == -1)
				{
					// The retry compares "race" and "bike" after ToLower, so "RACE" or "Bike"
					// still map to the localised items.
					activityType = DatabaseHelper.GetActivityTypeFromUser(SettingsHelper.LoggedUserId);
					if (!String.IsNullOrEmpty(activityType))
					{
						var selTypes = activityType.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
						if (selTypes.Length == 1)
						{
							activityType = selTypes[0];
						} else
						{
							activityType = AppResources.Running;
						}
						if (activityType.ToLower() == "race")
						{
							activityType = AppResources.Running;
						} else if (activityType.ToLower() == "bike")
						{
							activityType = AppResources.Biking;
						}
						_ActivityTypePicker.SelectedItem = activityType;
					}
				}
				if (_ActivityTypePicker.SelectedIndex == -1)
				{
					// Last resort: index 1, the second activity in _ActivityTypes.
					_ActivityTypePicker.SelectedIndex = 1;
				}
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'getFilters()':{0}", ex.Message));
			}
		}

		void TapGesture_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new SettingsPage());
		}

		/// <summary>
		/// After confirmation and a network check, the last training is requested from IService
		/// using the server-side user id, and a null result shows an alert. Otherwise the filters
		/// are saved, the training's server id goes into SelectedTrainingId, and TrainingPage opens
		/// with its distance. A timed-out request shows the server error; other errors are rethrown
		/// wrapped.
		/// </summary>
		async void StartLastTraining_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				// Every time creates a blank user
				SettingsHelper.OpponentNickname = string.Empty;
				string ans = await DisplayActionSheet(AppResources.ActivitySelectionActionSheet1Text, AppResources.ActivitySelectionActionSheet1Cancel, null, AppResources.ActivitySelectionActionSheet1OK);
				if (ans == AppResources.ActivitySelectionActionSheet1OK)
				{
					if (!ConnectionHelper.NetworkIsAvailable())
					{
						await DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
						return;
					}
					IService service = DependencyService.Get<IService>();
					ITrainingChoise myLastTraining = service.GetLastTraining(DatabaseHelper.GetUserIdFromServer(SettingsHelper.LoggedUserId));
                    if (myLastTraining == null)
                    {
						await DisplayAlert(AppResources.ErrorTitle, AppResources.NoLastTraining, "OK");
						return;
                    }

					saveFilters();
					string filterDistance = myLastTraining.Distance.ToString();
					SettingsHelper.SelectedTrainingId = myLastTraining.OidFromServer;
					string sectionType = Helper.LocalizationHelper.GetActivityTypeEN(_ActivityTypePicker.SelectedIndex);

					// TrainingPage is used here whatever activity type is selected.
					TrainingPage trPage = new TrainingPage(0, 0, 0, filterDistance, 0, null, null, null, 0, sectionType, false, 0, 0, false, 0, false, 0, false, null, false, null, false);
					NavigationPage.SetHasNavigationBar(trPage, false);
					await Navigation.PushAsync(trPage);
				}
			}
			catch (Exception ex)
			{
				if (ex.Message.Contains("The request timed out"))
				{
					await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
				}
				else
				{
					throw new System.Exception(string.Format("Error in 'StartLastTraining_Clicked()':{0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// Only a picker with a selection adds its key. If neither has one, an empty dictionary is
		/// passed to SaveSettings. The keys are the ones getFilters reads back.
		/// </summary>
		void saveFilters()
		{
			try
			{
				Dictionary<string, string> dict = new Dictionary<string, string>();
				if (_ActivityTypePicker != null && _ActivityTypePicker.SelectedItem != null)
				{
					dict.Add("ActivityType", _ActivityTypePicker.SelectedItem.ToString());
				}
				if (_OpponentTypePicker != null && _OpponentTypePicker.SelectedItem != null)
				{
					dict.Add("OpponentType", _OpponentTypePicker.SelectedItem.ToString());
				}
				DatabaseHelper.SaveSettings(dict);
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'saveFilters()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// On iOS, location services and permission are checked first. Offline choices then open a
		/// session page directly, and every other choice goes through doAction on a background task
		/// behind the loading indicator. Timeout or "unreachable" messages show the server error,
		/// and other errors are rethrown under the name Btn_Clicked.
		/// </summary>
		async void StartActivityButton_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				if (Device.RuntimePlatform == "iOS")
    			{
					// With location services off, an alert is shown and the native page is opened
					// if supported; a failure to open it is ignored, and the click ends.
					if (!DependencyService.Get<ILocalize>().LocationServicesEnabled())
					{
						await DisplayAlert("", AppResources.iOSLocalizationServicesNotEnabled, "OK");
						try
						{
							DependencyService.Get<IAlert>().OpenLocationServicesPage();
						}
						catch (Exception)
						{
							//not supported native Setting page
						}
						return;
					}
					if (!DependencyService.Get<ILocalize>().CheckLocalizationPermission())
                    {

						// A listener is started only while "GPSPermissionsRequested" is missing or
						// "false" in any case. Success and failure both store "1", so this block
						// is skipped afterwards.
						if (DatabaseHelper.GetSetting("GPSPermissionsRequested") == null ||
							DatabaseHelper.GetSetting("GPSPermissionsRequested").ToLower().Equals("false"))
                        {
						
								LocationHelper locationHelper = new LocationHelper();
								IGeolocator locator = locationHelper.GetLocator();
							
								var t = DatabaseHelper.GetSetting("GPSPermissionsRequested");
							// Nothing is started when the locator is already listening.
							if (!locator.IsListening)
                            {
							
								if (DependencyService.Get<ILocalize>().LocationServicesEnabled())
								{
									if ((!DependencyService.Get<ILocalize>().CheckLocalizationPermission() && (t == null || t.ToLower().Equals("false"))) ||
										DependencyService.Get<ILocalize>().CheckLocalizationPermission())
									{
										try
										{
											await locator.StartListeningAsync(TimeSpan.FromMilliseconds(locationHelper.Timeout), locationHelper.MinDistance, false, new ListenerSettings
											{
												ActivityType = ActivityType.Other,
												AllowBackgroundUpdates = true,
												DeferLocationUpdates = false,
												DeferralDistanceMeters = 0,
												DeferralTime = TimeSpan.FromMilliseconds(1),
												ListenForSignificantChanges = false,
												PauseLocationUpdatesAutomatically = false 
											});
                                    var par = new Dictionary<string, string>();
                                    par.Add("GPSPermissionsRequested", "1");
                                    DatabaseHelper.SaveSettings(par);
										}
                                        catch (Exception)
                                        {
											var par = new Dictionary<string, string>();
											par.Add("GPSPermissionsRequested", "1");
											DatabaseHelper.SaveSettings(par);
                                        }
									}
								}
							}
						}
					}
				
					// If permission is still missing at this point, the settings page is opened
					// and the click ends.
					if (!DependencyService.Get<ILocalize>().CheckLocalizationPermission())
					{
						await DisplayAlert("", AppResources.iOSLocalizationPermissionsNotEnabled, "OK");
						DependencyService.Get<IAlert>().OpenSettingPage();
						return;
					}
				}
				// NoChallengeOffline, ChallengeOffline or an empty selection skip doAction and
				// build the session page right here.
				if (_OpponentTypePicker.SelectedItem.ToString() == AppResources.NoChallengeOffline ||
					_OpponentTypePicker.SelectedItem.ToString() == AppResources.ChallengeOffline ||
					String.IsNullOrEmpty(_OpponentTypePicker.SelectedItem.ToString()))
				{
					string sectionType = Helper.LocalizationHelper.GetActivityTypeEN(_ActivityTypePicker.SelectedIndex);
					Training onlineTraining = null;
					TrainingStat myOnlineTrainingStat = null;
					List<TrainingPoint> pointsOnlineTraining = null;
					bool isOffline = true;
					double distance = 0;
					// For ChallengeOffline, the latest offline training for this activity is
					// loaded. If one is found, isOffline becomes false and its stats, points and
					// server id are used, with the distance taken from the stats. If none is
					// found, a plain offline session with distance 0 starts.
					if (_OpponentTypePicker.SelectedItem.ToString() == AppResources.ChallengeOffline)
                    {
						onlineTraining = DatabaseHelper.GetLatestOfflineTraining(sectionType);
						if (onlineTraining != null)
                        {
							isOffline = false;
							myOnlineTrainingStat = DatabaseHelper.GetTrainingStatByLocalId(onlineTraining.Id);
							pointsOnlineTraining = DatabaseHelper.GetPointsForTraining(onlineTraining.Id);
							SettingsHelper.SelectedTrainingId = onlineTraining.IdFromServer;
                        }
						if (myOnlineTrainingStat != null)
                        {
							distance = myOnlineTrainingStat.Distance;
                        }
                    }

					// "Biking" is the English name from GetActivityTypeEN; any other value opens
					// TrainingPage.
					if (sectionType == "Biking")
					{
						BikePage bp = new BikePage(0, 0, 0, distance.ToString(), 0, onlineTraining, myOnlineTrainingStat, pointsOnlineTraining, 0, sectionType, isOffline, 0, 0, false, 0, false, 0, false, null, false, null, true);
						NavigationPage.SetHasNavigationBar(bp, false);
						Navigation.PushAsync(bp);
					}
					else
					{
						TrainingPage tp = new TrainingPage(0, 0, 0, distance.ToString(), 0, onlineTraining, myOnlineTrainingStat, pointsOnlineTraining, 0, sectionType, isOffline, 0, 0, false, 0, false, 0, false, null, false, null, true);
						NavigationPage.SetHasNavigationBar(tp, false);
						Navigation.PushAsync(tp);
					}
				}
				else
				{
					// doAction posts its work back to the main thread, and its finally block hides
					// the indicator shown here.
					LayoutHelper.ShowLoading(true);
						Task.Run(() => {
							doAction();
                        });
                }
			}
			catch (Exception ex)
			{
				LayoutHelper.ShowLoading(false);
				if (ex.Message.Contains("The request timed out") || ex.Message.ToLower().Contains("unreachable"))
				{
					DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
				}
				else
				{
					throw new System.Exception(string.Format("Error in 'Btn_Clicked()':{0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// Opens the past trainings with the navigation bar shown, unlike the session pages, which
		/// hide it.
		/// </summary>
		async void ViewMyTrainingButton_Clicked(object sender, System.EventArgs e)
		{
			try
			{
				UserPreviousTrainings upTp = new UserPreviousTrainings();
				NavigationPage.SetHasNavigationBar(upTp, true);
				await Navigation.PushAsync(upTp);
			}
			catch (Exception ex)
			{
				LayoutHelper.ShowLoading(false);
				if (ex.Message.Contains("The request timed out")|| ex.Message.ToLower().Contains("unreachable"))
				{
					await DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
				}
				else
				{
					throw new System.Exception(string.Format("Error in 'ViewMyTrainingButton_Clicked()':{0}", ex.Message));
				}
			}
		}

		/// <summary>
		/// Everything runs on the main thread because it reads controls and navigates; the finally
		/// block hides the loading indicator on every path.
		/// </summary>
		void doAction()
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				try
				{
					// Every time creates a blank user
					SettingsHelper.OpponentNickname = string.Empty;

					saveFilters();
					// A blank distance becomes "0" and is written back into the entry.
					if (String.IsNullOrWhiteSpace(_Distance.Text))
					{
						_Distance.Text = "0";
					}
					string sectionType = Challenger.Helper.LocalizationHelper.GetActivityTypeEN(_ActivityTypePicker.SelectedIndex);
					string opponentType = Challenger.Helper.LocalizationHelper.GetOpponentTypeEN(_OpponentTypePicker.SelectedIndex);
					// ChgIsPC depends on the English opponent name containing "virtual", so it
					// does not depend on the UI language.
					if (opponentType.ToLower().Contains("virtual"))
					{
						SettingsHelper.ChgIsPC = true;
					}
					else
					{
						SettingsHelper.ChgIsPC = false;
					}
					string opponentNickname = _OpponentPicker.Text;
					String pace = _Pace.Text.Replace(",", ".");
					String duration = _Duration.Text.Replace(",", ".");
					string opponentDistance = _Distance.Text.Replace(",",".");
					// Any choice except NoChallenge goes through WelcomePage with the opponent
					// details. NoChallenge opens the session page directly with no opponent data
					// and isOffline true.
					if (_OpponentTypePicker.SelectedItem.ToString() != AppResources.NoChallenge)
					{
						Navigation.PushAsync(new WelcomePage(sectionType, opponentType, string.Empty, opponentNickname, opponentDistance, pace, duration));
					}
					else
					{
						if (sectionType == "Biking")
						{
							BikePage bp = new BikePage(0, 0, 0, opponentDistance, 0, null, null, null, 0, sectionType, true, 0, 0, false, 0, false, 0, false, null, false, null, false);
							NavigationPage.SetHasNavigationBar(bp, false);
							Navigation.PushAsync(bp);
						} else
						{
							TrainingPage tp = new TrainingPage(0, 0, 0, opponentDistance, 0, null, null, null, 0, sectionType, true, 0, 0, false, 0, false, 0, false, null, false, null, false);
							NavigationPage.SetHasNavigationBar(tp, false);
							Navigation.PushAsync(tp);
						}
					}
				}
				catch (Exception ex)
				{
					if (ex.Message.Contains("The request timed out"))
					{
						DisplayAlert(AppResources.ErrorTitle, AppResources.ServerError, "OK");
					}
					else
					{
						throw new System.Exception(string.Format("Error in 'doAction()':{0}", ex.Message));
					}
				}
				finally
				{
					LayoutHelper.ShowLoading(false);
				}
			});
		}

		/// <summary>
		/// Runs on each opponent-type change after construction. It sets which entries and labels
		/// are visible, the opponent text, the start caption and the last-training button.
		/// </summary>
		void _OpponentTypePicker_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				var picker = sender as CustomPicker;
				if (picker is CustomPicker)
				{
					string selected = (sender as CustomPicker).SelectedItem as String;
					bool visible = false;
					// The opponent, distance, pace and duration fields are shown only for
					// real-user or virtual-user challenges.
					if (selected == AppResources.ChallengeRealUser || selected == AppResources.ChallengeVirtualUser)
					{
						visible = true;
					}
					_OpponentPicker.IsVisible = visible;
					_Distance.IsVisible = visible;
					_lblOpponent.IsVisible = visible;
					_lblDistance.IsVisible = visible;
					_lblPace.IsVisible = visible;
					_lblDuration.IsVisible = visible;
					_Pace.IsVisible = visible;
					_Duration.IsVisible = visible;

					if (selected == "Challenge user - Same times")
					{
						_OpponentPicker.IsVisible = true;
						_lblOpponent.IsVisible = true;
					}
					// Other types clear pace and duration so stale values are not passed on by
					// doAction.
					if (selected != AppResources.ChallengeRealUser && selected != AppResources.ChallengeVirtualUser)
					{
						_Pace.Text = "";
						_Duration.Text = "";
					}
					// "---" stays for NoChallenge, ChallengeMyself, ResumeActivity and
					// ChallengeOffline; other types get an empty entry to type into.
					_OpponentPicker.Text = "---";
					if (selected != AppResources.NoChallenge &&
						selected != AppResources.ChallengeMyself &&
						selected != AppResources.ResumeActivity &&
						selected != AppResources.ChallengeOffline)
                    {
						_OpponentPicker.Text = "";
					}
					_StartActivityButton.Text = AppResources.StartActivityLabel;
					// Captions: Load my training, Resume activity, or Find opponent; every other
					// type keeps the generic start label.
					if(selected == AppResources.ChallengeMyself)
						_StartActivityButton.Text = AppResources.LoadMyTraining;
					else if (selected == AppResources.ResumeActivity)
                        _StartActivityButton.Text = AppResources.ResumeActivity;
					else if(selected == AppResources.ChallengeRealUser || selected == AppResources.ChallengeVirtualUser)
						_StartActivityButton.Text = AppResources.FindOpponent;
					// The last-training button shows only for ChallengeMyself and
					// ChallengeOffline, and the opponent entry is then prefilled with the logged
					// user's nickname in place of "---".
					if (selected != AppResources.ChallengeMyself && selected != AppResources.ChallengeOffline)
					{
						_LastTrainingButton.IsVisible = false;
					}
                    else
                    {
						_LastTrainingButton.IsVisible = true;
						User u = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
						if (u != null)
                        {
							_OpponentPicker.Text = u.Nickname;
                        }
                    }
				}
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in '_OpponentTypePicker_SelectedIndexChanged()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Adds the items in list order and selects the first one when the list is not empty; no
		/// handlers are attached here.
		/// </summary>
		CustomPicker addPicker(string pickerName, List<string> items)
		{
			try
			{
				CustomPicker pickerControl = new CustomPicker { Name = pickerName };
				foreach (string item in items)
				{
					pickerControl.Items.Add(item);
				}
				if (pickerControl.Items.Count > 0)
				{
					pickerControl.SelectedIndex = 0;
				}
				pickerControl.HorizontalOptions = LayoutOptions.FillAndExpand;
				pickerControl.BackgroundColor = Color.FromRgb(33, 32, 32);
				pickerControl.TextColor = Color.FromRgb(161, 161, 161);
				return pickerControl;
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'addPicker()':{0}", ex.Message));
			}
		}

		void getAvailableUsers()
		{
		}

		/// <summary>
		/// Creates a white label, appends it to _SL itself, and returns it.
		/// </summary>
		Label addLabel(String text)
		{
			try
			{
				Label label = new Label
				{
					TextColor = Color.White,
					Text = text
				};
				_SL.Children.Add(label);
				return label;
			}
			catch (Exception ex)
			{
				throw new System.Exception(string.Format("Error in 'addLabel()':{0}", ex.Message));
			}
		}

		#endregion
	}
}
