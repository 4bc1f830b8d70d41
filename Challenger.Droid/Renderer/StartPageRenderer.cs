/*
 * Replaces the start page's content on Android with a full-screen intro video and a bottom bar of
 * two buttons. Both buttons pause the video and call doSkip, which opens ActivitySelection when
 * the local database has a logged user id above zero, or LoginPage otherwise, and then removes the
 * start page from the navigation stack. The "don't show again" button first stores a
 * SkipIntroVideo setting. doSkip can also show a trial banner whose image depends on trial expiry
 * and UI language. The fields set during setup are shared by every handler.
 */
using System;
using Android.Widget;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System.Collections.Generic;
using Challenger.Model;
using Challenger;
using Challenger.Droid.Renderer;
using Android.App;
using Android.Content;
using Button = Xamarin.Forms.Button;

[assembly: ExportRenderer(typeof(Challenger.StartPage), typeof(StartPageRenderer))]
namespace Challenger.Droid.Renderer
{
    public class StartPageRenderer : PageRenderer
    {
        /// <summary>
        /// Set only by OnElementChanged; the click and tap handlers assume setup has already filled
        /// them.
        /// </summary>
        ContentPage _StartPage;
        VideoView _VV;
        Grid _Grid;
        public StartPageRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Setup runs only when the renderer attaches to its first element, not when an element
            // is replaced or detached.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            // A failure during setup is swallowed, so the page keeps its original content and some
            // fields may stay null.
            try
            {
                var xamarinPage = (ContentPage)e.NewElement;
                _StartPage = xamarinPage;
                VideoView me = new VideoView(Context);
                // Builds an android.resource URI from the package name and the raw resource id, so
                // the video plays from the app's own package.
                me.SetVideoPath("android.resource://" + Android.App.Application.Context.PackageName + "/" + Resource.Raw.IntroVideo);
                me.Start();
                _VV = me;

                Button btn = new Button();
                btn.HorizontalOptions = LayoutOptions.FillAndExpand;
                btn.VerticalOptions = LayoutOptions.End;
                btn.Text = LayoutHelper.GetSkipText();
                btn.TextColor = Color.White;
                btn.FontAttributes = FontAttributes.Bold;
                btn.BackgroundColor = Color.FromRgb(255, 0, 1);
                btn.Clicked += Btn_Clicked;


                Button btn2 = new Button();
                btn2.HorizontalOptions = LayoutOptions.FillAndExpand;
                btn2.VerticalOptions = LayoutOptions.End;
                btn2.Text = LayoutHelper.GetDontShowAgainText();
                btn2.TextColor = Color.White;
                btn2.FontAttributes = FontAttributes.Bold;
                btn2.BackgroundColor = Color.FromRgb(255, 0, 1);
                btn2.Clicked += Btn2_Clicked;


                // The two buttons sit in columns 0 and 1 with no spacing, forming one continuous
                // bar.
                Grid gridBtn = new Grid();
                gridBtn.RowSpacing = 0;
                gridBtn.ColumnSpacing = 0;
                gridBtn.Children.Add(btn, 0, 0);
                gridBtn.Children.Add(btn2, 1, 0);

                // Both children share the grid's single cell, so the button bar overlays the video
                // and sits at the bottom through VerticalOptions.End.
                Grid newg = new Grid();
                newg.Children.Add(me);
                newg.Children.Add(gridBtn);

                // Kept so cpClicked and img_tapped can put the video layout back after the banner
                // replaces it.
                _Grid = newg;
                xamarinPage.Content = newg;
            }
            catch (Exception)
            {
            }
        }

        private void Btn_Clicked(object sender, EventArgs e)
        {
            _VV.Pause();
            doSkip(false);
        }

        private void Btn2_Clicked(object sender, EventArgs e)
        {
            // A failed settings save is ignored, so navigation still happens even if the choice is
            // not stored.
            try
            {
                Dictionary<string, string> mydict = new Dictionary<string, string>();
                mydict.Add("SkipIntroVideo", "1");
                DatabaseHelper.SaveSettings(mydict);
            }
            catch (Exception) { }
            _VV.Pause();
            doSkip(false);
        }

        private void showBannerFreeExpiration()
        {
            long id_logged_user = DatabaseHelper.GetLoggedUserId();
            // A zero id means no stored user, so the banner is skipped and doSkip(false) leads to
            // the login page.
            if (id_logged_user == 0)
            {
                doSkip(false);
                return;
            }
            var s = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            string imageName = "";
            bool is_expired = DatabaseHelper.IsTrialExpired(SettingsHelper.LoggedUserId);
            if (!is_expired)
            {
                // Culture names such as "it" or "it-IT" choose the Italian image. For example,
                // "it-IT" with an unexpired trial gives FreeScadra.png.
                if (s.Name.StartsWith("it", StringComparison.CurrentCultureIgnoreCase))
                {
                    imageName = "FreeScadra.png";
                }
                else
                {
                    imageName = "FreeExpire.png";
                }
            }
            else
            {
                if (s.Name.StartsWith("it", StringComparison.CurrentCultureIgnoreCase))
                {
                    imageName = "FreeScaduta.png";
                }
                else
                {
                    imageName = "FreeExpired.png";
                }
            }
            Image img = new Image { Aspect = Aspect.AspectFit, Source = ImageSource.FromFile(imageName) };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += img_tapped;
            img.GestureRecognizers.Add(tapGestureRecognizer);
            img.VerticalOptions = LayoutOptions.End;

            Button btn = new Button();
            btn.Text = "[X] " + LayoutHelper.GetClosePopupText();
            btn.Clicked += cpClicked;
            btn.VerticalOptions = LayoutOptions.Start;

            StackLayout sl = new StackLayout();
            sl.Padding = 0;
            sl.Spacing = 0;
            sl.BackgroundColor = Color.Black;
            sl.VerticalOptions = LayoutOptions.FillAndExpand;
            sl.Children.Add(img);
            sl.Children.Add(btn);

            // The black background is applied to the old content before the banner layout takes
            // its place.
            _StartPage.Content.BackgroundColor = Color.Black;
            _StartPage.Content = sl;

        }

        private void cpClicked(object sender, EventArgs e)
        {
            _StartPage.Content.BackgroundColor = Color.White;
            _StartPage.Content = _Grid;
            doSkip(false);
        }

        private void img_tapped(object sender, EventArgs e)
        {
            // Restores the video grid before navigating, then opens the store page.
            _StartPage.Content.BackgroundColor = Color.White;
            _StartPage.Content = _Grid;
            doSkip(false);
            DeviceHelper.OpenProVersionInStore();
        }

        /// <summary>
        /// With the default true, only the banner is shown, and navigation waits for the banner's
        /// close button or image tap.
        /// </summary>
        private void doSkip(bool showBanner = true)
        {

            if (showBanner)
            {
                showBannerFreeExpiration();
            }
            else
            {
                // The id is read again from the database, and SettingsHelper is updated from it
                // before navigating.
                long id_logged_user = DatabaseHelper.GetLoggedUserId();

                if (id_logged_user > 0)
                {
                    SettingsHelper.IsLogged = true;
                    SettingsHelper.LoggedUserId = id_logged_user;
                    var activitySelection = new ActivitySelection(true);
                    NavigationPage.SetHasNavigationBar(activitySelection, false);
                    // PushAsync is not awaited, so RemovePage below runs while the push may still
                    // be in progress.
                    _StartPage.Navigation.PushAsync(activitySelection);
                    DatabaseHelper.AddLoginLog(id_logged_user);
                }
                else
                {
                    var loginPage = new LoginPage();
                    NavigationPage.SetHasNavigationBar(loginPage, false);
                    _StartPage.Navigation.PushAsync(loginPage);
                }
                // Taking the start page off the stack means back navigation cannot return to the
                // intro.
                _StartPage.Navigation.RemovePage(_StartPage);

            }

        }

    }
}
