/*
 * Shows the result report for one locally stored training, and compares it with the challenger
 * training it was run against when there is one. The constructor loads both trainings and their
 * points from the database. It builds a fixed page of header, winner box, summary and column
 * headers above a scrollable grid, then fills the first 30 distance rows on a background task.
 * Further rows arrive five at a time as the grid scrolls: FillingRows allows one load at a time,
 * and the main thread places the cells. Whether a challenger exists (_Alone) decides the column
 * layout, which header grids appear and which stack child the orientation handler hides.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Challenger.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
	public partial class ActivityReport : ContentPage
	{
		#region Fields
		/// <summary>
		/// Training being reported, loaded by its local id.
		/// </summary>
		Training _MyTr;
		/// <summary>
		/// Challenger training found by server id through _MyTr.ChallengerWith; null puts the page
		/// in single-training mode.
		/// </summary>
		Training _ChgTr;
		/// <summary>
		/// Root stack of the report, kept so the banner handlers can restore it and OnSizeAllocated
		/// can toggle its children by index.
		/// </summary>
		StackLayout _SL;
		ScrollView _RowsView;
		/// <summary>
		/// Scrolling grid of distance rows; its RowDefinitions.Count is the row index where the
		/// next batch starts.
		/// </summary>
		Grid _Grid;
		Grid _HeaderGrid;
		Grid _HeaderGridAB;
		Grid _GridProtrait;

		/// <summary>
		/// Unit setting read on the background task; equal to UmType.Mi means distances are
		/// converted to miles.
		/// </summary>
		string um;
		Color leftLabelColor;
		Color rightLabelColor;
		int totalDistance;
		/// <summary>
		/// Row frequency setting passed to the row builder, forced to at least 1.
		/// </summary>
		int ReportDistanceFreq;
		/// <summary>
		/// True while a batch of rows is being built or added; it is cleared on the main thread
		/// after the cells are placed, so scroll events in between start no new load.
		/// </summary>
		bool FillingRows;
		List<TrainingPoint> _Points;
		List<TrainingPoint> _ChgPoints;
		bool _ShowAltitude;
		bool _Alone;

		Button _BtnShare;
		Button _BtnHome;
		/// <summary>
		/// Column widths from LayoutHelper, chosen by mode; toggleAltitude may later override some
		/// of them.
		/// </summary>
		int _GridWidth;
		int _GridWidthL;
		int _GridDistanceWidth;
		string _MapCapturePath;
		bool _NoSocialShare;
		#endregion

		#region Constructors
		public ActivityReport(long trainingId, string mapCapturePath, bool noSocialShare = false)
		{
			try
			{
				InitializeComponent();
				_NoSocialShare = noSocialShare;
				_MapCapturePath = mapCapturePath;
				Training myTr = DatabaseHelper.GetTrainingByLocalId(trainingId);

				// Without the training there is nothing to show: the page pops itself without
				// animation and returns, leaving _SL and the grids null.
				if (myTr == null)
				{
					Navigation.PopAsync(false);
					return;
				}

				_MyTr = myTr;

				Training chgTr = null;
				// ChallengerWith holds a server id; 0 or less means the training was not a
				// challenge.
				if (myTr.ChallengerWith > 0)
				{
					chgTr = DatabaseHelper.GetTrainingByServerId(myTr.ChallengerWith);
				}
				_ChgTr = chgTr;
				if (chgTr != null)
				{
					_ChgPoints = DatabaseHelper.GetPointsForTraining(chgTr.Id);
				}

				// Single mode follows from the missing challenger training, not from
				// ChallengerWith alone, so a challenge whose opponent training is not stored
				// locally is shown alone.
				bool alone = false;
				if (_ChgTr == null)
					alone = true;
				_Alone = alone;
				_GridWidth = LayoutHelper.GetReportGridColWidth(alone);
				_GridWidthL = LayoutHelper.GetReportGridColWidthL(alone);
				_GridDistanceWidth = LayoutHelper.GetReportGridDistanceColWidth(alone);

				_ShowAltitude = false;
				_Points = DatabaseHelper.GetPointsForTraining(trainingId);

				ColumnDefinitionCollection columnDefinitions = new ColumnDefinitionCollection();
				// Single mode uses seven columns: a fixed 70 distance column, two of _GridWidth,
				// _GridWidthL widened by 10 and by 60, then two more of _GridWidthL. Compare mode
				// uses twelve: distance, four of _GridWidth, seven of _GridWidthL.
				if (alone)
				{
					columnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{ Width = new GridLength(70, GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL + 10), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL + 60), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
				};
				}
				else
				{
					columnDefinitions = new ColumnDefinitionCollection { 
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridDistanceWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidth), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
					new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(Convert.ToDouble(_GridWidthL), GridUnitType.Absolute) },
					};
				}

				// Height depends on mode and on whether altitude is shown; the page starts without
				// it.
				_RowsView = new ScrollView { HeightRequest = DeviceHelper.GetReportScrollViewHeight(_Alone, false) };
				// The first batch is 30 rows; every later batch is started by this handler.
				_RowsView.Scrolled += _RowsView_Scrolled;

				_Grid = new Grid
				{
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Padding = 0,
					ColumnSpacing = 1,
					RowSpacing = 1,
					BackgroundColor = Color.FromRgba(255, 255, 255, 0.5),
					ColumnDefinitions = columnDefinitions
				};


				_RowsView.Content = _Grid;

				SettingsHelper.CurrentWindowName = "ActivityReport";
				DeviceHelper.ManageOrientationForCurrentPage();

				var backButtonImg = LayoutHelper.GetIcon("menuIcon.png", 0);

				TapGestureRecognizer tapGestureRecognizer1 = new TapGestureRecognizer();
				tapGestureRecognizer1.Tapped += TapGesture_Tapped;
				backButtonImg.GestureRecognizers.Add(tapGestureRecognizer1);

				_HeaderGrid = LayoutHelper.GetReportDistanceHeaderGrid(chgTr, _GridWidth, _GridWidthL, alone, _GridDistanceWidth);
				// The A/B header is built in both modes so toggleAltitude can resize it, but it is
				// only added to the page when there is a challenger.
				_HeaderGridAB = LayoutHelper.GetReportDistanceHeaderGridAB(_GridWidth, _GridWidthL, alone, 100);

				var stackLayout = new StackLayout { Padding = 0, Spacing = 0 };

				//Header
				var headerGrid = LayoutHelper.GetHeaderGrid2(backButtonImg);
				stackLayout.Children.Add(LayoutHelper.GetBox(500, LayoutHelper.GetHeaderHeight(), Color.White));
				stackLayout.Children.Add(headerGrid);

				//Challenger Box
				if (chgTr != null)
					stackLayout.Children.Add(LayoutHelper.GetWinnerBox(myTr, chgTr));

				// Shows the activity type, with any asterisk removed from the resource label.
				stackLayout.Children.Add(LayoutHelper.CreateLabel(string.Format("{0}: {1}", AppResources.ActivityTypeLabel.Replace("*", "").Trim(), _MyTr.TrainingMode), 0, Color.White));

				//Riepilogo
				var resGrid = LayoutHelper.GetReportResumeGrid(trainingId, _Points, _ChgPoints);
				stackLayout.Children.Add(resGrid);

				// Order matters: OnSizeAllocated hides child 3 when alone (box, header, type
				// label, summary) and child 4 otherwise, where the winner box shifts the summary
				// down by one.
				stackLayout.Children.Add(_HeaderGrid);

				if (!alone)
					stackLayout.Children.Add(_HeaderGridAB);

				stackLayout.Children.Add(_RowsView);

				var boxView = new BoxView();
				boxView.BackgroundColor = Color.Black;
				boxView.Color = Color.Black;
				boxView.VerticalOptions = LayoutOptions.FillAndExpand;
				stackLayout.Children.Add(boxView);

				var shareBtn = new Button
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					Text = AppResources.Save,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = Color.FromRgb(255, 0, 1)
				};
				shareBtn.Clicked += BtnShare_Clicked;
				_BtnShare = shareBtn;

				var homeBtn = new Button
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.End,
					Text = AppResources.Save,
					TextColor = Color.White,
					FontAttributes = FontAttributes.Bold,
					BackgroundColor = Color.FromRgb(255, 0, 1)
				};
				homeBtn.Clicked += BtnHome_Clicked;
				_BtnHome = homeBtn;


				boxView = new BoxView();
				boxView.HorizontalOptions = LayoutOptions.FillAndExpand;
				boxView.BackgroundColor = Color.Black;
				boxView.Color = Color.Black;
				boxView.HeightRequest = 10;
				stackLayout.Children.Add(shareBtn);

				var indMIsBusy = new ActivityIndicator
				{
					IsEnabled = true,
					IsRunning = true,
					IsVisible = false,
					BindingContext = this
				};
				// The indicator's visibility follows the page's IsBusy through the binding.
				indMIsBusy.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
				stackLayout.Children.Add(indMIsBusy);

				BackgroundColor = Color.Black;
				Content = stackLayout;

				_SL = stackLayout;
				User myUser = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
				// The push is sent only when the challenger training belongs to another server
				// user; type 1 if this user won, 2 otherwise.
				if (chgTr != null && myUser != null && myUser.IdFromServer != chgTr.UserIdFromServer)
				{
					bool winner = TrainingHelper.AmIWinner(myTr, chgTr);
					int type = 1;
					if (!winner)
						type = 2;
					DependencyService.Get<IService>().SendChallengePush((int)myUser.IdFromServer, (int)chgTr.IdFromServer, type);
				}

				// Settings, unit and total distance are read off the UI thread, then the first 30
				// rows are built starting from row 0.
				Task.Run(() =>
				{
					leftLabelColor = Color.White;
					rightLabelColor = Color.White;

					ReportDistanceFreq = 1;
					// A missing or non-numeric setting fails TryParse and gives 1; "0" or "-3"
					// parse but are raised to 1 by the next check.
					if (!int.TryParse(DatabaseHelper.GetSetting("ReportDistanceFrequency"), out ReportDistanceFreq))
						ReportDistanceFreq = 1;

					if (ReportDistanceFreq <= 0)
						ReportDistanceFreq = 1;

					um = DatabaseHelper.GetUm();

					double d = myTr.MyDistance;
					// Example in miles: MyDistance 5000 becomes 3106.855, which Convert.ToInt32
					// rounds to 3107.
					if (um == UmType.Mi.ToString())
						d = d * 0.621371;

					totalDistance = Convert.ToInt32(d);

					fillReportRows(myTr, chgTr, 0, 30);

				});

			}
			catch (Exception ex)
			{
				// Any failure during construction is only logged, so the page may stay partly
				// built.
				LogHelper.WriteLog(string.Format("Error in 'ActivityReport()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// Replaces the whole page content with a banner image chosen by trial state and language,
		/// using the Italian image when the culture name starts with "it". Both tapping the image
		/// and the close button put _SL back.
		/// </summary>
		void showBannerFreeExpiration()
		{
			var lang = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			var imgPath = "";
			if (!DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId))
			{
				if (lang.Name.StartsWith("it", StringComparison.OrdinalIgnoreCase))
					imgPath = "FreeScadra.png";
				else
					imgPath = "FreeExpire.png";
			}
			else
			{
				if (lang.Name.StartsWith("it", StringComparison.OrdinalIgnoreCase))
					imgPath = "FreeScaduta.png";
				else
					imgPath = "FreeExpired.png";
			}

			var img = new Image
			{
				Aspect = Aspect.AspectFit,
				Source = ImageSource.FromFile(imgPath)
			};

			var imgTapGesture = new TapGestureRecognizer();
			imgTapGesture.Tapped += img_tapped;
			img.GestureRecognizers.Add(imgTapGesture);

			img.VerticalOptions = LayoutOptions.End;

			var closeButton = new Button();
			closeButton.Text = "[X] " + AppResources.ClosePopup;
			closeButton.Clicked += cpClicked;
			closeButton.VerticalOptions = LayoutOptions.Start;

			var stack = new StackLayout();
			stack.VerticalOptions = LayoutOptions.Center;
			stack.Children.Add(img);
			stack.Children.Add(closeButton);

			Content = stack;

		}

		void cpClicked(object sender, EventArgs e)
		{
			Content = _SL;
		}


		void img_tapped(object sender, EventArgs e)
		{
			Content = _SL;
			// The report is restored before the store page opens, so it is what the user sees on
			// return.
			DeviceHelper.OpenProVersionInStore();
		}
		#endregion

		/// <summary>
		/// Resizes the scroll view for the altitude state, then in compare mode resets the distance
		/// column and the next one or two columns of all three grids to matching widths. On iOS,
		/// when visible and the model string contains neither "X" nor "Plus", fixed widths of 60
		/// and 50 replace the LayoutHelper values.
		/// </summary>
		void toggleAltitude(bool visibile)
		{
			try
			{
				_RowsView.HeightRequest = DeviceHelper.GetReportScrollViewHeight(_Alone, visibile);

				if (_Alone)
					return;

				int distWidth = LayoutHelper.GetReportGridDistanceColWidth(_Alone);
				int widthFact = LayoutHelper.GetReportGridColWidth(_Alone);
				//change distance width column
				if (Device.RuntimePlatform == Device.iOS)
				{
					if (visibile && !DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("X") && !DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("Plus"))
					{
						distWidth = 60;
						widthFact = 50;
					}
				}

				var i = 0;
				foreach (var item in _HeaderGrid.ColumnDefinitions)
				{
					if (i == 0)//grid header
					{
						item.Width = new GridLength(Convert.ToDouble(distWidth), GridUnitType.Absolute);
					}
					if (i == 1)//grid header
					{
						// Header column 1 sits above A/B columns 1 and 2, so it gets twice their
						// width; with the iOS values that is 100.
						item.Width = new GridLength(Convert.ToDouble(widthFact * 2), GridUnitType.Absolute);
					}
					i++;
				}

				i = 0;
				foreach (var item in _HeaderGridAB.ColumnDefinitions)
				{
					if (i == 0)//grid header
					{
						item.Width = new GridLength(Convert.ToDouble(distWidth), GridUnitType.Absolute);
					}
					else if (i == 1 || i == 2)//grid header
					{
						item.Width = new GridLength(Convert.ToDouble(widthFact), GridUnitType.Absolute);
					}
					i++;
				}

				i = 0;
				foreach (var item in _Grid.ColumnDefinitions)
				{
					if (i == 0)
					{
						item.Width = new GridLength(Convert.ToDouble(distWidth), GridUnitType.Absolute);
					}
					else if (i == 1 || i == 2)
					{
						item.Width = new GridLength(Convert.ToDouble(widthFact), GridUnitType.Absolute);
					}
					i++;
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'toggleAltitude()':{0}", ex.Message));
			}

		}

		void _RowsView_Scrolled(object sender, ScrolledEventArgs e)
		{
			if (!FillingRows)
			{
				FillingRows = true;
				// Captured before the task starts, so the batch begins right after the rows
				// already present.
				int rowStartIndex = _Grid.RowDefinitions.Count;
				Task.Run(() =>
				{
					fillReportRows(_MyTr, _ChgTr, rowStartIndex, 5);
				});
			}
		}



		async void fillReportRows(Training myTr, Training chgTr, int rowStartIndex, int rowsToLoad)
		{
			var _self = this;
			try
			{
				FillingRows = true;

				var childs = LayoutHelper.GetReportDistanceGrid(myTr, chgTr, rowStartIndex, rowsToLoad, um, leftLabelColor, rightLabelColor, totalDistance, ReportDistanceFreq, _Points, _ChgPoints, _Alone);
				// Cells are built on the background thread, but Grid changes run on the main
				// thread.
				Device.BeginInvokeOnMainThread(async () =>
					{
						var testInt = -1;
						foreach (var item in childs)
						{
							// A row definition of height 18 is added each time a higher row index
							// appears, which expects childs ordered by row; rows 0,0,1,1,2 add
							// three definitions.
							if (testInt < item.Row)
							{
								_self._Grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) });
								testInt = item.Row;
							}
							_self._Grid.Children.Add(item.View, item.Col, item.Row);
						}

						// With no cells at all a blank label fills the grid; no RowDefinition is
						// added, so the next scroll starts again from row 0.
						if (_self._Grid.Children.Count == 0)
						{
							_self._Grid.Children.Add(LayoutHelper.CreateLabel("", 0, Color.White));
						}

						FillingRows = false;
					});
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(string.Format("Error in 'fillReportRows()':{0}", ex.Message));
			}
		}
		#region Events
		/// <summary>
		/// The menu icon opens settings on top of this page; OnAppearing repeats the window setup
		/// when the user comes back.
		/// </summary>
		void TapGesture_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new SettingsPage());
		}

		/// <summary>
		/// Makes a header image open activity selection through HeaderTapEvent_Tapped.
		/// </summary>
		void addTapGesture(ref Image item)
		{
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += HeaderTapEvent_Tapped;
			item.GestureRecognizers.Add(tapGestureRecognizer);
		}

		/// <summary>
		/// Opens activity selection without share data and removes this page, so Back does not
		/// return to the report.
		/// </summary>
		void HeaderTapEvent_Tapped(object sender, EventArgs e)
		{
			ActivitySelection act = new ActivitySelection(false, null, null, null, true);
			NavigationPage.SetHasNavigationBar(act, false);
			Navigation.PushAsync(act);
			Navigation.RemovePage(this);
		}

		/// <summary>
		/// Marks the training as shared in the database before opening selection with the share
		/// popup. A message containing "busy" in any case shows an alert; any other error is thrown
		/// again with only its message.
		/// </summary>
		async void BtnShare_Clicked(object sender, EventArgs e)
		{
			try
			{
				DatabaseHelper.SetTrainingShareFlag(_MyTr, true);
				goToActivitySelection(true);
			}
			catch (Exception ex)
			{
				if (ex.Message.ToLower().Contains("busy"))
				{
					await DisplayAlert(AppResources.ErrorTitle, AppResources.BusyError, "OK");
				}
				else
					throw new Exception(string.Format("Error in 'Btn_Clicked()':{0}", ex.Message));
			}
		}

		/// <summary>
		/// With the share popup, the training, both point lists and _NoSocialShare are passed on;
		/// without it, nulls and true are passed, as in HeaderTapEvent_Tapped.
		/// </summary>
		void goToActivitySelection(bool showSharePopup)
		{

			var showBanner = false;
			// showBanner is true only for trainings of type "Running".
			if (_MyTr != null && _MyTr.TrainingType == "Running")
				showBanner = true;

			ActivitySelection act;
			if (showSharePopup)
				act = new ActivitySelection(showBanner, _MyTr, _Points, _ChgPoints, _NoSocialShare);
			else
				act = new ActivitySelection(showBanner, null, null, null, true);

			NavigationPage.SetHasNavigationBar(act, false);
			// Push then remove, so the report is replaced in the navigation stack rather than left
			// under the new page.
			Navigation.PushAsync(act);
			Navigation.RemovePage(this);
		}

		void BtnHome_Clicked(object sender, EventArgs e)
		{
			goToActivitySelection(false);
		}
		#endregion

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// With no local training the constructor returns before _SL is set.
			if (_SL == null)
				return;


			// Landscape (width greater than height, say 800 by 400) hides the summary grid and
			// sets _ShowAltitude; portrait shows it again.
			var index = _Alone ? 3 : 4;
			if (width > height)
			{
				_ShowAltitude = true;
				_SL.Children[index].IsVisible = false;
			}
			else
			{
				_ShowAltitude = false;
				_SL.Children[index].IsVisible = true;
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Repeated on every appearance because the constructor sets these only once, when the
			// page is created.
			SettingsHelper.CurrentWindowName = "ActivityReport";
			DeviceHelper.ManageOrientationForCurrentPage();

		}
	}
}
