/*
 * Shows a modal popup where the user picks an info value from a picker, or types free text when
 * the choice is "others" or "altro", and saves it for the logged-in user. The constructor builds
 * the whole layout in code. It attaches the picker's change handler before preselecting a default
 * item, so the hidden text entry starts in a matching state. The confirm handler validates the
 * input, resolves the final string, saves it through DatabaseHelper and closes the popup. A tap on
 * the background does not close it.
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
    public partial class InfoPopupPage : PopupPage
    {
        /// <summary>
        /// The picker whose selected item is both validated and saved. SetInfoPickerItems receives
        /// it by reference, so later code must read it through this field.
        /// </summary>
        private CustomPicker control;
        /// <summary>
        /// A free-text entry that is visible only while the picker holds the others/altro choice.
        /// When saving, its text replaces the picker value.
        /// </summary>
        private CustomEntry _OtherText;

        public InfoPopupPage()
        {
            InitializeComponent();

            var description = LayoutHelper.CreateLabel(AppResources.InfoDescr, 150 , Color.Black, 14);

            control = new CustomPicker()
            {
                Name = "Info",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150,
            };

            // Passed by ref so the helper can fill or replace the picker. The handler is attached
            // afterwards, so it lands on whichever instance the field holds at that point.
            LayoutHelper.SetInfoPickerItems(ref control);

            control.SelectedIndexChanged += InfoComboChanged;


            var btnDone = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Text = AppResources.Confirm,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.FromRgb(255, 0, 1)
            };

            btnDone.Clicked += BtnDone_Clicked;


            _OtherText = new CustomEntry()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150,
                IsVisible = false
            };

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
                    control,
                    _OtherText,
                    btnDone
                }
            };

            this.Content = stack;

            // Set after the handler is attached, so any index change this causes runs
            // InfoComboChanged and sets the entry's visibility.
            control.SelectedItem = AppResources.OnFacebook;
        }

        

        void BtnDone_Clicked(object sender, EventArgs e)
        {
            //errore
            if (control.SelectedItem == null || control.SelectedItem.ToString() == "")
            {
                control.BackgroundColor = Color.Red;
                return;
            }

            //altri: caso particolare con la seconda tbox
            if (control.SelectedItem.ToString().ToLower() == "others" || control.SelectedItem.ToString().ToLower() == "altro")
            {
                // Whitespace-only text counts as empty. The entry is painted red and nothing is
                // saved.
                if (string.IsNullOrWhiteSpace(_OtherText.Text ))
                {
                    _OtherText.BackgroundColor = Color.Red;
                    return;
                }
            }

            

            var user = DatabaseHelper.GetUserById(SettingsHelper.LoggedUserId);
            // If no user is found for the stored id, nothing is saved and the popup stays open.
            if (user != null)
            {
                var info = control.SelectedItem.ToString() ;
                if (info.ToLower() == "others" || info.ToLower() == "altro" )
                {
                    info = _OtherText.Text;
                }
                DatabaseHelper.UpdateUserInfo(info);
                PopupNavigation.PopAsync(true);
            }
        }

        private void InfoComboChanged(object sender, EventArgs e)
        {
            var item = sender as CustomPicker;

            if (item == null)
                return;

            // The comparison is lower-cased, so "Others" or "ALTRO" also show the entry.
            if (item.SelectedItem.ToString().ToLower() == "others" || item.SelectedItem.ToString().ToLower() == "altro")
                _OtherText.IsVisible = true;
            else
                _OtherText.IsVisible = false;
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return false;
        }
    }
}
