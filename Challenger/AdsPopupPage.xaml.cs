/*
 * A code-built popup page that either walks the user through a multi-step tour subscription or
 * closes itself, after which the page's static Finished event has been raised. The constructor
 * fills the body texts with the user's server id and builds the white root layout _SL. Because the
 * tour flag is forced to false, it queues showNYCMarathonBanner, which raises Finished and pops
 * the popup. In the step flow, each showStepN method appends views to the shared _SL, and
 * BtnDone_Clicked clears _SL and routes by the clicked button's Name. A separate purchase path
 * runs an in-app purchase, records it on success and then closes the popup the same way.
 */
using Challenger.Resources;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger
{
    public partial class AdsPopupPage : PopupPage
    {
        #region Private Fields
        /// <summary>
        /// Read only by closeMarathonBtnClicked, which saves the setting when this switch is
        /// non-null and toggled.
        /// </summary>
        Switch _FlagDontDisturb;
        StackLayout _SL;
        /// <summary>
        /// Created by showStep2 with range 0 to 10; its value is read when the "STEP2" button is
        /// clicked.
        /// </summary>
        Stepper _NumberOfPeopleStepper;
        Switch _NYCMarathonBannerFlag;
        /// <summary>
        /// Created at field initialisation, so it already exists when showStep2 places it in the
        /// grid and when the stepper handler writes to it.
        /// </summary>
        Label _NumberOfPeopleInputLabel = LayoutHelper.CreateLabel("0", 250, Color.Black, 22);
        bool _ShowNYCMarathonBanner;
        User _CUser;
        string _NYCMarathonPurchaseID;
        bool _ShowChampionsTourPopup;
        /// <summary>
        /// This and the special-discount text stay null when the constructor gets a null user.
        /// </summary>
        string _ChampionsPopupBodyText;
        string _ChampionsPopupBodyTextSpecialDiscount;
        #endregion Private Fields

        #region Constructor
        public AdsPopupPage(bool showNYCMarathonPopup, User cUser, string nycMarathonPurchaseID, bool showChampionsTourPopup)
        {
            InitializeComponent();
            _NumberOfPeopleInputLabel.HorizontalTextAlignment = TextAlignment.Center;

            // Popup texts
            if (cUser != null)
            {
                // Replaces the [IDFROMSERVER] token with the user's server id, so an id of 42 puts
                // "42" where the token stood.
                _ChampionsPopupBodyTextSpecialDiscount = AppResources.GDCEventPopupBodySpecialDiscount.Replace("[IDFROMSERVER]", cUser.IdFromServer.ToString());
                _ChampionsPopupBodyText = AppResources.GDCEventPopupBody.Replace("[IDFROMSERVER]", cUser.IdFromServer.ToString());
            }

            // Root layout shared by every step; steps append children to it, and img_tapped and
            // BtnDone_Clicked clear it before the next step.
            _SL = new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 15,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White
            };

            _ShowNYCMarathonBanner = showNYCMarathonPopup;
            _CUser = cUser;
            _NYCMarathonPurchaseID = nycMarathonPurchaseID;

            // Set to false whatever showChampionsTourPopup holds, so the constructor always takes
            // the else branch below.
            _ShowChampionsTourPopup = false;

            if (_ShowChampionsTourPopup)
            {
                showStep0();
            }
            else
            {
                // This call raises Finished and pops the popup, so with the flag above the page
                // closes as soon as it is shown; it runs once the caller has pushed the popup.
                Device.BeginInvokeOnMainThread(showNYCMarathonBanner);

            }

            // Content is assigned once; later steps swap the children of _SL instead of replacing
            // Content.
            Content = _SL;
        }

        /// <summary>
        /// Shows a language-specific tappable image that leads to step 1 and a close button that
        /// closes the popup; any exception is logged and not rethrown.
        /// </summary>
        void showStep0()
        {
            try
            {
                // Choose image by the device language
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                string img = "";
                // Matches on the culture name prefix, so "it-IT" selects the IT image while
                // "fr-FR" falls through to the English default.
                if (ci.Name.StartsWith("it", StringComparison.CurrentCultureIgnoreCase))
                {
                    img = "BuyGiroDeiCampioni2019IT.png";
                }
                else if (ci.Name.StartsWith("en", StringComparison.CurrentCultureIgnoreCase))
                {
                    img = "BuyGiroDeiCampioni2019EN.png";
                }
                else if (ci.Name.StartsWith("es", StringComparison.CurrentCultureIgnoreCase))
                {
                    img = "BuyGiroDeiCampioni2019ES.png";
                }
                else // default is english
                {
                    img = "BuyGiroDeiCampioni2019EN.png";
                }

                var imgView = new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile(img)
                };

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // Tapping the image clears the layout and moves to step 1 through img_tapped.
                tapGestureRecognizer.Tapped += img_tapped;
                imgView.GestureRecognizers.Add(tapGestureRecognizer);

                // Close
                imgView.VerticalOptions = LayoutOptions.End;
                Button cpButton = new Button();
                cpButton.Text = "[X] " + AppResources.ClosePopup;
                // The close button goes through showNYCMarathonBanner, which raises Finished and
                // pops the popup.
                cpButton.Clicked += cpClicked;
                cpButton.VerticalOptions = LayoutOptions.Start;

                // Stacklayout
                StackLayout s = new StackLayout();
                s.VerticalOptions = LayoutOptions.Center;
                s.Children.Add(imgView);
                s.Children.Add(cpButton);

                // Apply background
                _SL.BackgroundColor = Color.FromRgb(0, 0, 0);
                s.BackgroundColor = Color.FromRgb(0, 0, 0);

                _SL.Children.Add(s);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'showStep0()':{0}", ex.Message));
            }
        }

        private void cpClicked(object sender, EventArgs e)
        {
            showNYCMarathonBanner();
        }

        /// <summary>
        /// Saves "DontShowNYCMarathonBanner" = "1" when the switch is toggled, then raises Finished
        /// and pops the popup; the purchase path calls it with null sender and args.
        /// </summary>
        void closeMarathonBtnClicked(Object sender, EventArgs e)
        {
            // Save the flag "dont show banner"? 
            if (_NYCMarathonBannerFlag != null && _NYCMarathonBannerFlag.IsToggled)
            {
                // Save
                Dictionary<string, string> d = new Dictionary<string, string>();
                d.Add("DontShowNYCMarathonBanner", "1");
                DatabaseHelper.SaveSettings(d);
            }

            FinishedMethod();
            // PopAsync is not awaited, so this handler returns before the popup has finished
            // closing.
            Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        void img_tapped(object sender, EventArgs e)
        {
            // Removes the image and close button and undoes the black background set by showStep0
            // before step 1 builds its views.
            _SL.Children.Clear();
            _SL.HorizontalOptions = LayoutOptions.Center;
            _SL.VerticalOptions = LayoutOptions.Center;
            _SL.BackgroundColor = Color.White;

            this.showStep1();
        }

        /// <summary>
        /// Both buttons share BtnDone_Clicked and are told apart only by Name: "STEP1" opens
        /// registration and "KO" closes the popup.
        /// </summary>
        void showStep1()
        {
            try
            {
                Label subscribeName = LayoutHelper.CreateLabel(AppResources.GDCEventNEWDescription, 250, Color.Black, 14);

                // buttons
                CustomButton buttonDone = new CustomButton
                {
                    Name = "STEP1",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.Subscribe,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };

                buttonDone.Clicked += BtnDone_Clicked;

                CustomButton buttonOK = new CustomButton
                {
                    Name = "KO",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.NoThanks,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };

                buttonOK.Clicked += BtnDone_Clicked;

                // newStackLayout
                _SL.Children.Add(subscribeName);
                _SL.Children.Add(buttonDone);
                _SL.Children.Add(buttonOK);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'showStep1()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds a 200-high scrolling header and body, a 0 to 10 stepper for other people, and
        /// buttons named "STEP2" (subscribe) and "KO" (cancel).
        /// </summary>
        void showStep2()
        {
            try
            {

                // buttons
                CustomButton buttonDone = new CustomButton
                {
                    Name = "STEP2",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.Subscribe,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };

                buttonDone.Clicked += BtnDone_Clicked;

                CustomButton buttonOK = new CustomButton
                {
                    Name = "KO",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = AppResources.Cancel,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };

                buttonOK.Clicked += BtnDone_Clicked;

                Label titleLabel = LayoutHelper.CreateLabel(AppResources.GDCEventPopupHeader, 250, Color.Black, 14);
                Label bodyLabel = LayoutHelper.CreateLabel(_ChampionsPopupBodyTextSpecialDiscount, 250, Color.Black, 14);

                // The special-discount body is the default and the regular body replaces it only
                // above 1000 registered users: a count of 1000 keeps the discount text, 1001
                // switches.
                if(DependencyService.Get<IService>().CountAllChampionsTourRegisteredUsers() > 1000)
                {
                    bodyLabel = LayoutHelper.CreateLabel(_ChampionsPopupBodyText, 250, Color.Black, 14);
                }

                ScrollView sv = new ScrollView();
                sv.HeightRequest = 200;

                StackLayout sl = new StackLayout();
                Frame svFrame = new Frame();
                svFrame.Content = sv;
                svFrame.OutlineColor = Color.Black;
                sv.Content = sl;
                sl.Children.Add(titleLabel);
                sl.Children.Add(bodyLabel);

                Label otherPeopleLabel = LayoutHelper.CreateLabel(AppResources.GDCOtherPeople, 250, Color.Black, 14);
                // Arguments are minimum 0, maximum 10, initial value 0 and increment 1.
                _NumberOfPeopleStepper = new Stepper(0, 10, 0, 1);
                _NumberOfPeopleStepper.ValueChanged += _NumberOfPeopleStepper_ValueChanged;

                Grid _otherPeopleLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    Margin = new Thickness(0, 25, 0, 25),
                    WidthRequest = 250,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    },
                };
                // The two star columns split the 250 width evenly, with the count label in column
                // 0 and the stepper in column 1.
                _otherPeopleLayout.Children.Add(_NumberOfPeopleInputLabel, 0, 0);
                _otherPeopleLayout.Children.Add(_NumberOfPeopleStepper, 1, 0);


                _SL.Children.Add(sv);
                _SL.Children.Add(otherPeopleLabel);
                _SL.Children.Add(_otherPeopleLayout);
                _SL.Children.Add(buttonDone);
                _SL.Children.Add(buttonOK);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'showStep2()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The "STEP3" OK button matches neither named branch in BtnDone_Clicked, so clicking it
        /// closes the popup.
        /// </summary>
        void showStep3()
        {
            try
            {
                Label subscribeFinalText = LayoutHelper.CreateLabel(AppResources.GDCEventPopupFinalMessage, 200, Color.Black, 14);                

                CustomButton buttonOK = new CustomButton
                {
                    Name = "STEP3",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Text = "OK",
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };

                buttonOK.Clicked += BtnDone_Clicked;


                _SL.Children.Add(subscribeFinalText);
                _SL.Children.Add(buttonOK);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'showStep3()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Senders that are not a CustomButton are ignored before anything is cleared, so the
        /// current step stays visible for them.
        /// </summary>
        void BtnDone_Clicked(object sender, EventArgs e)
        {
            CustomButton btnClicked = sender as CustomButton;

            if (btnClicked == null)
            {
                return;
            }

            // Clears the current step for every named button so the next step or final state
            // starts from an empty layout.
            _SL.Children.Clear();

            if (btnClicked.Name == "STEP1")
            {
                var registrationWelcome = new TourRegistration.RegistrationWelcome(_CUser);
                NavigationPage.SetHasNavigationBar(registrationWelcome, false);
                // PushAsync is not awaited; the popup raises Finished and closes right after the
                // registration page is pushed.
                Navigation.PushAsync(registrationWelcome);

                FinishedMethod();
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            }
            else if (btnClicked.Name == "STEP2")
            {
                // store subscription
                DatabaseHelper.UpdateUserChampions19Flag(true);
                // The stepper's double value is cast to int; its 0 to 10 range with step 1 keeps
                // it whole, e.g. 3.0 becomes 3.
                DatabaseHelper.SetNumberOfPeopleChampions19((int)_NumberOfPeopleStepper.Value);

                showStep3();
            }
            else  // ko
            {
                // Handles "KO", "STEP3" and any other name by raising Finished and closing the
                // popup.
                showNYCMarathonBanner();
            }
        }

        /// <summary>
        /// Static, so subscribers are shared by every instance and stay attached after any one page
        /// closes.
        /// </summary>
        public static event EventHandler Finished;

        /// <summary>
        /// Raises Finished with null sender and null args; with no subscribers it does nothing.
        /// </summary>
        public static void FinishedMethod()
        {
            if (Finished != null)
            {
                Finished(null, null);
            }
        }
        #endregion Constructor
        /// <summary>
        /// Builds no view: it raises Finished first and then pops the top popup without awaiting.
        /// </summary>
        void showNYCMarathonBanner()
        {
            FinishedMethod();

            Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
        }

        void marathonImg_tapped(object sender, EventArgs e)
        {
            doNYCMarathonPurchaseAsync();
        }

        /// <summary>
        /// An async void method, so exceptions are caught here. With no network it shows an alert;
        /// otherwise it purchases and records the id only on success. Each path that does not throw
        /// then closes through closeMarathonBtnClicked, while a thrown exception is only logged and
        /// leaves the popup open.
        /// </summary>
        async void doNYCMarathonPurchaseAsync()
        {
            try
            {
                // Check connection
                if (ConnectionHelper.NetworkIsAvailable() == false)
                {
                    await DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
                }
                else
                {
                    // Make purchase
                    var res = await doPurchaseAsync(_NYCMarathonPurchaseID);

                    // Purchase succeded? Enable the feature
                    if (res)
                    {
                        DatabaseHelper.UpdateUserPurchases(_NYCMarathonPurchaseID);
                    }
                }
                closeMarathonBtnClicked(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in 'doNYCMarathonPurchaseAsync()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Mirrors the stepper into the count label, so moving it to 3 shows "3".
        /// </summary>
        void _NumberOfPeopleStepper_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                if (e != null && _NumberOfPeopleInputLabel != null)
                {
                    _NumberOfPeopleInputLabel.Text = e.NewValue.ToString();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(String.Format("Error in '_NumberOfPeopleStepper_ValueChanged()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Awaits the purchase and returns the InAppPurchase's Result flag; awaiting
        /// Task.FromResult yields that same value.
        /// </summary>
        async Task<bool> doPurchaseAsync(string productID)
        {
            var iap = new InAppPurchase(productID);
            await iap.Purchase();

            return await Task.FromResult(iap.Result);
        }

        /// <summary>
        /// Returning false tells the popup library not to close the page when the user taps outside
        /// its content.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
