/*
 * Shows a generic message popup. The constructor displays the given text above an OK button, and
 * the button pops the topmost popup. Background taps are ignored, so the button is the way out
 * this page offers.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushPopupPage : PopupPage
    {
        public PushPopupPage(string text)
        {
            InitializeComponent();

            var description = LayoutHelper.CreateLabel(text, 150, Color.Black, 14);

            // The OK label is a literal string, unlike the localized button texts of the other
            // popups.
            var btnDone = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = "OK",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromRgb(255, 0, 1)
            };
            btnDone.Clicked += BtnDone_Clicked;


            var stack = new StackLayout()
            {
                Padding = new Thickness(20),

                Spacing = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                Children =
                {
                    description,
                    btnDone
                }
            };

            this.Content = stack;
        }

        void BtnDone_Clicked(object sender, System.EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns as soon as the pop starts.
            PopupNavigation.PopAsync(true);
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
