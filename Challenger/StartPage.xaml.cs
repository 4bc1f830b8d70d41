/*
 * Plays the intro video full screen with two buttons over it, then sends the user on. When the
 * video view reports VideoState Finished, doSkip(false) pushes ActivitySelection if a logged-in
 * user id is stored, or LoginPage otherwise. Both buttons only stop the video and rely on that
 * state change; the second one first saves a SkipIntroVideo setting. showBannerFreeExpiration
 * replaces Content with a trial banner, and its handlers put the shared grid field back before
 * moving on. Appearing replays the video, disappearing pauses it, and landscape sizes hide the
 * skip button and header.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.TextToSpeech;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using Challenger.Resources;
using Plugin.Settings;
using Plugin.Connectivity;
using Acr.UserDialogs;

namespace Challenger
{
    public partial class StartPage : ContentPage
    {
        Rox.VideoView _VV;
        Button _NextButton;
        Grid _Header;
        /// <summary>
        /// Root layout holding the video and buttons. It is kept as a field so the banner handlers
        /// can restore it as Content.
        /// </summary>
        Grid grid;

        public StartPage()
        {
            SettingsHelper.CurrentWindowName = "StartPage";

            DeviceHelper.ManageOrientationForCurrentPage();

            InitializeComponent();

            // LoopPlay is off so playback can reach the Finished state, which is what triggers
            // navigation.
            _VV = new Rox.VideoView
            {
                AutoPlay = true,
                LoopPlay = false,
                Source = ImageSource.FromFile("intro.m4v")
            };
            _VV.PropertyChanged += Vv_PropertyChanged;

            _NextButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.SkipVideo,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromRgb(255, 0, 1),
            };
            _NextButton.Clicked += Btn_Clicked;

            Button nextButton2 = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.DontShowAgain,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromRgb(255, 0, 1),
            };
            nextButton2.Clicked += Btn2_Clicked;

            var menuIcon = LayoutHelper.GetIcon("menuIcon.png", 0);
            var gestureIcon = new TapGestureRecognizer();
            gestureIcon.Tapped += TapGesture_Tapped;
            menuIcon.GestureRecognizers.Add(gestureIcon);
            // OnSizeAllocated toggles this header's visibility, so it must be assigned before the
            // first size allocation.
            _Header = LayoutHelper.GetHeaderGrid2(menuIcon);

            Grid bottom = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            bottom.Children.Add(_NextButton, 0, 0);
            bottom.Children.Add(nextButton2, 1, 0);

            grid = new Grid();
            // Both children go in cell 0,0, so the button row is drawn over the video and sits at
            // the bottom because the buttons use LayoutOptions.End.
            grid.Children.Add(_VV);
            grid.Children.Add(bottom);
            BackgroundColor = Color.White;
            Content = grid;
        }

        private void showBannerFreeExpiration()
        {
            // A user id of 0 means nobody is logged in, so the banner is skipped and doSkip(false)
            // goes straight to LoginPage.
            if (DatabaseHelper.GetLoggedUserId() == 0)
            {
                doSkip(false);
                return;
            }

            CultureInfo ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            string img = "";
            // The image depends on whether the trial has expired and on the culture. A name
            // starting with "it", such as "it-IT", gets the Italian image.
            if (!DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId))
            {
                if (ci.Name.StartsWith("it", StringComparison.CurrentCultureIgnoreCase))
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
                if (ci.Name.StartsWith("it", StringComparison.CurrentCultureIgnoreCase))
                {
                    img = "FreeScaduta.png";
                }
                else
                {
                    img = "FreeExpired.png";
                }
            }

            Image _image = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromFile(img) };
            var tapGestureReco = new TapGestureRecognizer();
            tapGestureReco.Tapped += img_tapped;
            _image.GestureRecognizers.Add(tapGestureReco);
            _image.VerticalOptions = LayoutOptions.End;
            Button cpB = new Button { Text = "[X] " + AppResources.ClosePopup };
            cpB.Clicked += cpClicked;
            cpB.VerticalOptions = LayoutOptions.Start;
            // This local grid shadows the field, so the field still holds the video layout that
            // cpClicked and img_tapped restore.
            StackLayout grid = new StackLayout { VerticalOptions = LayoutOptions.Center };

            grid.Children.Add(_image);
            grid.Children.Add(cpB);

            BackgroundColor = Color.Black;
            Content = grid;
        }

        /// <summary>
        /// Restores the video layout before navigating, so coming back to this page shows the video
        /// rather than the banner.
        /// </summary>
        void cpClicked(object sender, EventArgs e)
        {
            BackgroundColor = Color.White;
            Content = grid;
            doSkip(false);
        }

        /// <summary>
        /// Does the same as closing the banner, then also opens the store page for the pro version.
        /// </summary>
        void img_tapped(object sender, EventArgs e)
        {
            BackgroundColor = Color.White;
            Content = grid;
            doSkip(false);
            DeviceHelper.OpenProVersionInStore();
        }

        void Vv_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of VideoState to Finished navigates; all other property changes are
            // ignored.
            if (e.PropertyName == "VideoState" && _VV.VideoState == Rox.VideoStateType.Finished)
            {
                doSkip(false);
            }
        }

        void restartVideo()
        {
            if (_VV != null)
            {
                // Reassigns the intro file before Start, so each OnAppearing plays the video
                // again.
                _VV.Source = ImageSource.FromFile("intro.m4v");
                _VV.Start();
            }
        }

        void TapGesture_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage());
        }

        void Btn_Clicked(object sender, EventArgs e)
        {
            // Only stops playback; moving on depends on Vv_PropertyChanged then seeing VideoState
            // Finished.
            _VV.Stop();
        }



        void Btn2_Clicked(object sender, EventArgs e)
        {
            // Any failure while saving the flag is swallowed, so the video is still stopped.
            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("SkipIntroVideo", "1");
                DatabaseHelper.SaveSettings(dic);
            }
            catch (Exception)
            {

            }
            _VV.Stop();
        }

        /// <summary>
        /// With showBanner true, the banner is shown and navigation happens later through its
        /// handlers. With false, it navigates at once.
        /// </summary>
        void doSkip(bool showBanner = true)
        {
            if (showBanner)
            {
                showBannerFreeExpiration();
                return;
            }

            long uid = DatabaseHelper.GetLoggedUserId();

            // A positive stored id counts as a session: the settings are filled in,
            // ActivitySelection is pushed without a navigation bar, and the login is recorded.
            if (uid > 0)
            {
                SettingsHelper.IsLogged = true;
                SettingsHelper.LoggedUserId = uid;
                var page = new ActivitySelection(true, null, null, null, true);
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);

                DatabaseHelper.AddLoginLog(uid);
            }
            else
            {
                var page = new LoginPage();
                NavigationPage.SetHasNavigationBar(page, false);
                Navigation.PushAsync(page);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_VV != null)
            {
                // Pausing when the page is hidden stops playback behind pushed pages.
                _VV.Pause();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_VV != null)
            {
                restartVideo();
            }
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Wider than tall counts as landscape. For example, 800 by 400 hides the skip button
            // and header and clears the padding, leaving only the DontShowAgain button. Portrait
            // shows them again but leaves Padding unchanged.
            if (width > height)
            {
                _NextButton.IsVisible = false;
                _Header.IsVisible = false;
                grid.Padding = 0;
            }
            else
            {
                _NextButton.IsVisible = true;
                _Header.IsVisible = true;
            }
        }
    }
}
