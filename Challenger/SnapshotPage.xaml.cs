/*
 * Shows a training result as a map, or as a photo picked from the gallery, and runs a
 * twelve-second countdown before the photo and next buttons are enabled. The constructor places
 * start markers and picks the route to draw from the snapshot type. Pressing next hands either the
 * map image or the stored photo stream to IScreenshot.Snapshot, then asks IBackground to complete
 * the activity. The report page comes back through the ShowActivityReport event, which is
 * subscribed in OnAppearing and removed in OnDisappearing, and it replaces this page on the
 * navigation stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Challenger.Resources;
using Challenger.Interface;

using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Challenger
{
	public partial class SnapshotPage : ContentPage
	{
		Grid _PhotoMapGrid;
		CustomMap _Map;
		Image _Photo;
		Label _lblCounter, _lblWait;
		/// <summary>
		/// Seconds left before the buttons unlock; set to 12 in the constructor and lowered by
		/// countdown.
		/// </summary>
		int _Counter;

		long _TrainingID;

		Button _BtnPhoto, _BtnNext;
		/// <summary>
		/// Second stream over the picked file, kept for takeSnapshotAsync when the photo is shown
		/// instead of the map; each run of the image source factory disposes the previous one.
		/// </summary>
		Stream _PhotoStream;

		public SnapshotPage (Training myTr, Training chgTr, List<TrainingPoint> savedPoints, List<TrainingPoint> chgPoints, double distanceA, double distanceB, SnapshotType type)
		{
			InitializeComponent ();
			_TrainingID = myTr.Id;
			_Counter = 12;
			_lblCounter = LayoutHelper.CreateLabel (_Counter.ToString (), 0, Color.White, Color.Black, LayoutOptions.CenterAndExpand, LayoutOptions.End, 24);

			_Map = LayoutHelper.GetMapForSocial ();

			_Map.Padding = new Thickness (5);

			_Photo = new Image ();
			_Photo.WidthRequest = _Map.WidthRequest;
			_Photo.HeightRequest = _Map.HeightRequest;

			// Circle A is added before circle B, so the challenge-complete branch can reach it
			// through Circles[0].
			Circle CircleA = new Circle ();
			CircleA.Center = TrainingHelper.GetStartPos (savedPoints);
			CircleA.FillColor = Color.Red;
			CircleA.Radius = Distance.FromMeters (1);
			CircleA.StrokeColor = Color.Red;
			CircleA.StrokeWidth = 4;
			_Map.Circles.Add (CircleA);

			Circle CircleB = new Circle ();
			if (chgPoints != null && chgPoints.Count > 0) {
				Position posB = new Position (chgPoints [0].Latitude, chgPoints [0].Longitude);
				CircleB.Center = posB;
				CircleB.FillColor = Color.Black;
				CircleB.Radius = Distance.FromMeters (1);
				CircleB.StrokeColor = Color.Black;
				CircleB.StrokeWidth = 4;
				_Map.Circles.Add (CircleB);
			}

			if (type == SnapshotType.Challenge) {
				// Zoom su mappa
				Position startPos = TrainingHelper.GetStartPos (savedPoints);
				LayoutHelper.MapSnapshot (ref _Map, startPos, chgPoints);
			} else if (type == SnapshotType.Complete || type == SnapshotType.Alone) {
				// Mappatura attività base	
				Polyline polyline = new Polyline ();
				polyline.StrokeWidth = 4;

				// A single saved point leaves the polyline empty, so the circles stay and the map
				// is not moved.
				if (savedPoints.Count > 1) {
					foreach (var element in savedPoints) 
						polyline.Positions.Add (new Position (element.Latitude, element.Longitude));
				}
				if (polyline.Positions.Count > 1) {
					// Se ci sono i punti nella parte di dietro (in sequenza) riempio la polilinea, altrimenti vado di cerchi
					_Map.Circles.Clear ();
					_Map.Polylines.Clear ();
					_Map.Polylines.Add (polyline);

					Position PositionStart = new Position (savedPoints [0].Latitude, savedPoints [0].Longitude);
					Position PositionStop = new Position (savedPoints [savedPoints.Count-1].Latitude, savedPoints [savedPoints.Count-1].Longitude);
					IList<Position> lstPos = polyline.Positions;
					_Map.MoveToRegion (MapSpan.FromPositions (lstPos), false);
				}
			} else { // Challenge Complete
				// Challenge complete: the winner decides whose route is drawn and which marker is
				// moved to the ghost point.
				bool iAmWinner = TrainingHelper.AmIWinner (myTr, chgTr);
				Polyline polyline = new Polyline ();
				polyline.StrokeWidth = 4;


				List<TrainingPoint> pointsToSearch;
				double distanceToSearch;
				// Winner: searches its own route at distanceB and moves circle 1. Loser: searches
				// the challenger route at distanceA and moves circle 0.
				if (iAmWinner) {
					pointsToSearch = savedPoints;
					distanceToSearch = distanceB;
				} else {
					pointsToSearch = chgPoints;
					distanceToSearch = distanceA;
				}
				TrainingPoint ghostPoint = getGhostPoint (pointsToSearch, distanceToSearch);
				if (ghostPoint != null) {
					if (!iAmWinner) {
						_Map.Circles [0].Center = new Position (ghostPoint.Latitude, ghostPoint.Longitude);
					} else if (_Map.Circles.Count > 1) {
						_Map.Circles [1].Center = new Position (ghostPoint.Latitude, ghostPoint.Longitude);
					}
				}
				// Every marker still present gets a stroke of 15, whichever branch ran above.
				for (int i = 0; i < _Map.Circles.Count; i++) {
					_Map.Circles [i].StrokeWidth = 15;
				}

				if (pointsToSearch.Count > 1) {
					foreach (var element in pointsToSearch) 
						polyline.Positions.Add (new Position (element.Latitude, element.Longitude));
				}

				if (polyline.Positions.Count > 1) {
					_Map.Polylines.Clear ();
					_Map.Polylines.Add (polyline);

					Position PositionStart = new Position (pointsToSearch [0].Latitude, pointsToSearch [0].Longitude);
					Position PositionStop = new Position (pointsToSearch [pointsToSearch.Count-1].Latitude, pointsToSearch [pointsToSearch.Count-1].Longitude);
					List<Position> lst = new List<Position>();
					lst.Add (PositionStart);
					lst.Add (PositionStop);
					// The region fits every point on the drawn route, not just the two end points.
					_Map.MoveToRegion (MapSpan.FromPositions (polyline.Positions), false);
				}
			}

			_PhotoMapGrid = new Grid ();
			_PhotoMapGrid.Children.Add (_Map);

			BoxView boxBefore = LayoutHelper.GetBox (1, 1, Color.Black);
			boxBefore.HorizontalOptions = LayoutOptions.FillAndExpand;
			boxBefore.VerticalOptions = LayoutOptions.FillAndExpand;

			// Both buttons start disabled; countdown enables them once it reaches zero.
			Button btnPhoto = LayoutHelper.GetStopButton();
			btnPhoto.Text = AppResources.TakePhoto;
			btnPhoto.IsEnabled = false;
			btnPhoto.Clicked += BtnPhoto_Clicked;

			Button btnNext = LayoutHelper.GetStopButton();
			btnNext.Text = AppResources.NextResult;
			btnNext.IsEnabled = false;
			btnNext.Clicked += BtnNext_Clicked;

			_BtnPhoto = btnPhoto;
			_BtnNext = btnNext;

			Grid grdButtons = new Grid ();
			grdButtons.Children.Add (btnPhoto, 0, 0);
			grdButtons.Children.Add (btnNext, 1, 0);

			_lblWait = LayoutHelper.CreateLabel (AppResources.WaitSnapshot, 0, Color.White, Color.Black, LayoutOptions.CenterAndExpand, LayoutOptions.End, 18);

			StackLayout slyTitle = new StackLayout ();
			slyTitle.Padding = 0;
			slyTitle.Spacing = 0;
			slyTitle.Children.Add (LayoutHelper.GetBox (500, LayoutHelper.GetHeaderHeight (), Color.White));
			slyTitle.Children.Add (LayoutHelper.GetHeaderGrid (LayoutHelper.GetIcon ("menuIcon.png"), 39));
			slyTitle.Children.Add (_PhotoMapGrid);
			slyTitle.Children.Add (_lblWait);
			slyTitle.Children.Add (_lblCounter);
			slyTitle.Children.Add (boxBefore);
			slyTitle.Children.Add (grdButtons);
			BackgroundColor = Color.Black;
			Content = slyTitle;

			// The timer fires once per second and keeps going while countdown returns true.
			Device.StartTimer (TimeSpan.FromSeconds (1), countdown);
		}

		void BtnNext_Clicked (object sender, EventArgs e)
		{
			// takeSnapshotAsync is not awaited, so the completion request starts right after the
			// snapshot begins.
			takeSnapshotAsync ();
			goToReport ();
		}

		void BtnPhoto_Clicked (object sender, EventArgs e)
		{
			try {
				// takePhotoAsync is async void and catches its own exceptions, so this try only
				// covers its synchronous start.
				takePhotoAsync ();
			} catch (Exception ex) {
				LogHelper.WriteLog (string.Format("Error in 'BtnPhoto_Clicked()':{0}", ex.Message)); 
			} 
		}

		async void takePhotoAsync ()
		{
			try {
				await	CrossMedia.Current.Initialize();

				// The image is picked from the gallery, so only picking has to be supported.
				if (!CrossMedia.Current.IsPickPhotoSupported)
				{
					return;
				}

				var pos = new PickMediaOptions();
				var file = await CrossMedia.Current.PickPhotoAsync(pos);

				if (file != null)
				{
					// The factory opens two streams: the one it returns is used for display, and
					// the other is kept in _PhotoStream for the snapshot.
					_Photo.Source = ImageSource.FromStream(() =>
					{
						var stream = file.GetStream();
						_PhotoStream?.Dispose ();
						_PhotoStream = file.GetStream ();
						
						return stream;
					});

					_PhotoMapGrid.Children.Clear ();
					_PhotoMapGrid.Children.Add (_Photo);
				} else {
					// When picking is cancelled, the map is put back, and the next snapshot
					// captures the map again.
					_PhotoMapGrid.Children.Clear ();
					_PhotoMapGrid.Children.Add (_Map);
				}
			} catch (Exception ex) {
				LogHelper.WriteLog(string.Format("Error in 'takePhotoAsync()':{0}", ex.Message)); 
			}

		}

		bool countdown() {
			_Counter--;
			_lblCounter.Text = _Counter.ToString();
			// Starting from 12, the twelfth tick brings the counter to 0. It then hides the
			// labels, enables both buttons and returns false, which stops the timer.
			if (_Counter == 0) {
				_lblWait.IsVisible = false;
				_lblCounter.IsVisible = false;
				_BtnNext.IsEnabled = true;
				_BtnPhoto.IsEnabled = true;
				return (false);
			}
			return (true);
		}

		async void takeSnapshotAsync() {
		
			// The grid holds either the map or the photo. If the map is shown, a fresh map image
			// is captured; otherwise the last picked photo stream is used.
			if (_PhotoMapGrid.Children.Count > 0 && _PhotoMapGrid.Children [0] is CustomMap) {
				System.IO.Stream Photo = await _Map.TakeSnapshot ();
				DependencyService.Get<IScreenshot> ().Snapshot (Photo);
			} else {
				Stream Photo = _PhotoStream;
				DependencyService.Get<IScreenshot> ().Snapshot (Photo);
			}
		}

		TrainingPoint getGhostPoint(List<TrainingPoint> pointsToSearch, double distanceToSearch) 
		{
			return (TrainingHelper.GetTrainingPointAtDistance (pointsToSearch, distanceToSearch));
		}

		void goToReport() {
			string _activityMsg = string.Empty;
			// The message is left empty and the flag is passed as false.
			DependencyService.Get<IBackground>().CompleteActivity(_TrainingID, _activityMsg, false);
		}

		void BackgroundHelper_ShowActivityReport (object sender, EventArgs e)
		{
			// The event's sender is the report page itself.
			var page = sender as ActivityReport;
			NavigationPage.SetHasNavigationBar (page, false);
			openReport (page);
			LayoutHelper.ShowLoading (false, false);
		}

		async void openReport(ActivityReport page) {
			// The page is pushed first and this page is removed afterwards, so going back from the
			// report skips the snapshot page.
			Device.BeginInvokeOnMainThread (async() => {
				await Navigation.PushAsync(page);
				Navigation.RemovePage(this);
			});
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			BackgroundHelper.ShowActivityReport -= BackgroundHelper_ShowActivityReport;
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();			
			// This pairs with the removal in OnDisappearing, so the handler is attached only while
			// the page is shown.
			BackgroundHelper.ShowActivityReport += BackgroundHelper_ShowActivityReport;
		}
	}
}
