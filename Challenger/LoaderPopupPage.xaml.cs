/*
 * Shows a modal progress popup that callers drive through its public members. UpdateProgress moves
 * the bar and the percentage label, SetInfo changes the status line, and PopMe closes the popup
 * after a one-second delay. The Skip button only sets the static SincroHelper.Skip flag and does
 * not close the popup. Background taps and the hardware back button are both blocked, so within
 * this class the popup closes only through PopMe.
 */
using Challenger.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoaderPopupPage : PopupPage
    {
        /// <summary>
        /// Public so callers can reach the controls directly. They stay null if the constructor's
        /// try block throws before assigning them.
        /// </summary>
        public ProgressBar PB;
        public Label lblInfo;
        public Label lblPercentage;

        public LoaderPopupPage()
        {
            try
            {
                var btnDone = new Button()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.Skip,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };
                btnDone.Clicked += BtnDone_Clicked;

                PB = new ProgressBar() { WidthRequest = 200 };

                lblInfo = LayoutHelper.CreateLabel(AppResources.Uploading, 0, Color.Black);
                lblPercentage = LayoutHelper.CreateLabel("0%", 0, Color.Black);

                var stack = new StackLayout()
                {
                    Padding = new Thickness(20),

                    Spacing = 15,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.White,
                    Children =
                {
                    LayoutHelper.CreateLabel(AppResources.DontClose,0 , Color.Black,14),
                    lblInfo,
                    PB,
                    lblPercentage,
                    btnDone
                }
                };

                Content = stack;
            }
            catch (Exception) { }

        }

        void BtnDone_Clicked(object sender, EventArgs e)
        {
            // The flag is set first. The button is then relabelled and disabled, so a second tap
            // cannot fire this handler again.
            SincroHelper.Skip = true;

            var btn = sender as Button;
            if(btn != null)
            {
                btn.Text = AppResources.Skipping;
                btn.IsEnabled = false;
            }
        }

        public void UpdateProgress(double value)
        {
            try
            {
                // The input is a percentage. For example, 42.7 becomes ProgressTo(0.427) over 1
                // ms, and the label shows "42%" because the int cast truncates.
                PB.ProgressTo(value / 100, 1, Easing.BounceIn);

                // Only the label update is marshalled to the main thread; the bar animation is
                // started on the caller's thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lblPercentage.Text = ((int)value).ToString() + "%";
                });
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
        }

        public void PopMe()
        {
            // The timer fires after one second. doPop returns false, so it runs only once.
            Device.StartTimer(new TimeSpan(0, 0, 1), doPop);
        }

        bool doPop()
        {
            try
            {
                // Pops whatever popup is topmost at that moment, with animation.
                PopupNavigation.PopAsync(true);
                return false;
            }
            catch (Exception) { return false; }
        }

        public void SetInfo(string text)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lblInfo.Text = text;
            });
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when its hardware back button is pressed
            return true;
        }
    }
}
