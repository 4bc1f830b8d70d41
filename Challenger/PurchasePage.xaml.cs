/*
 * Shows the store's in-app products as a two-column table and lets the user buy the ones not yet
 * recorded as purchased. The constructor sets the description column width and starts
 * getItemsFromStore, which queries the store through InAppPurchase and, on success, passes the
 * items to drawUI to build the page. Each unbought row gets a button whose Name carries the
 * product id. Its click handler runs a separate purchase through doPurchaseAsync, records the
 * product in DatabaseHelper and closes the page. A failed query or an empty product list shows an
 * alert and pops the page instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Challenger.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InAppBilling.Abstractions; 

namespace Challenger
{
    public partial class PurchasePage : ContentPage
    {
        Label lblName;
        Label lblDescr;
        Label lblPrice;
        CustomButton btnPurchase;
        /// <summary>
        /// Products returned by the store; getItemsFromStore fills it before drawUI reads it.
        /// </summary>
        List<InAppBillingProduct> PurchaseItems;
        InAppPurchase IAP;
        /// <summary>
        /// Width in device units of the first column, shared by the header and body grids so their
        /// columns line up.
        /// </summary>
        int _DescrColumnWith;
        /// <summary>
        /// Product id of the button last tapped, read after the purchase completes to update the
        /// database.
        /// </summary>
        string _ProductIdPurchased;

        public PurchasePage()
        {
            try
            {
                InitializeComponent();
                _ProductIdPurchased = string.Empty;
                // Defaults to 245. On iOS a model string containing neither "SE" nor "5" widens it
                // to 300, so a model containing "SE" keeps 245.
                _DescrColumnWith = 245;
                if (Device.RuntimePlatform == Device.iOS && !DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("SE") && !DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("5"))
                {
                    _DescrColumnWith = 300;
                }

                BackgroundColor = Color.Black;
                // The loading indicator stays up until drawUI builds the content.
                LayoutHelper.ShowLoading(true);
                // Not awaited: the constructor returns at once, and the list is drawn only when
                // the store query finishes.
                getItemsFromStore();
            }
            catch (Exception exc)
            {
                LogHelper.WriteLog(string.Format("Error in 'PurchasePage()':{0}", exc.Message));
            }
        }

        async void getItemsFromStore()
        {
            var productIds = new string[] {
                "com.challenger.test5",
                "com.challenger.testacq3",
                "com.challenger.test4",
                "com.brilarex.maratonany"
            };
            // The store is queried for exactly these product ids.
            IAP = new InAppPurchase(productIds);
            await IAP.GetItems();
            // A failed query shows IAP.Message and leaves the page, so drawUI never runs after an
            // error.
            if (!IAP.Result)
            {
                await DisplayAlert(AppResources.ErrorTitle, IAP.Message, "OK");
                await Navigation.PopAsync();
                return;
            }
            // A successful query with no items is handled the same way, with a generic message.
            if (IAP.Items.Count == 0)
            {
                await DisplayAlert(AppResources.ErrorTitle, AppResources.NoItems, "OK");
                await Navigation.PopAsync();
                return;
            }
            PurchaseItems = IAP.Items;
            drawUI();
        }

        /// <summary>
        /// Builds the whole page: a header with the menu icon, a fixed column-heading row, and a
        /// scrollable body grid with one 30-unit row per product. Rows are filled in store order,
        /// so body row i holds PurchaseItems[i].
        /// </summary>
        void drawUI()
        {
            Image icon = LayoutHelper.GetIcon("menuIcon.png");
            TapGestureRecognizer TapSettings = new TapGestureRecognizer();
            TapSettings.Tapped += TapGesture_Tapped;
            icon.GestureRecognizers.Add(TapSettings);

            Grid grd = getBodyGrid();
            int row = 0;

            foreach (var item in PurchaseItems)
            {
                grd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) });

                // Purchase state comes from the local database rather than the store, so a product
                // recorded by UpdateUserPurchases shows as purchased here.
                var isPurchased = DatabaseHelper.ItemIsPurchased(item.ProductId);
                lblDescr = LayoutHelper.CreateLabel(item.Description, 0, Color.White);
                lblDescr.HorizontalOptions = LayoutOptions.FillAndExpand;
                lblDescr.VerticalTextAlignment = TextAlignment.Center;
                lblPrice = LayoutHelper.CreateLabel(item.LocalizedPrice, 0, Color.White);
                lblPrice.HorizontalOptions = LayoutOptions.FillAndExpand;

                grd.Children.Add(lblDescr, 0, row);

                // A bought product gets a plain label in the second column instead of a price
                // button, so it cannot be bought again from this page.
                if (isPurchased){
                    Label lblAlreadyPurchased = LayoutHelper.CreateLabel(AppResources.Purchased, 0, Color.White);
                    lblAlreadyPurchased.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lblAlreadyPurchased.VerticalTextAlignment = TextAlignment.Center;
                    grd.Children.Add(lblAlreadyPurchased, 1, row);
                }
                else
                {
                    btnPurchase = new CustomButton();
                    // Name carries the product id to the click handler, which reads it back from
                    // the sender.
                    btnPurchase.Name = item.ProductId;
                    btnPurchase.TextColor = Color.White;
                    btnPurchase.FontAttributes = FontAttributes.Bold;
                    btnPurchase.BackgroundColor = Color.Black; 
                    btnPurchase.Text = item.LocalizedPrice; 
                    btnPurchase.Clicked += BtnPurchase_ClickedAsync;
                    grd.Children.Add(btnPurchase, 1, row);
                }
                row += 1;
            }
            ScrollView scr = new ScrollView();
            scr.Content = grd;
            StackLayout mainlayout = new StackLayout();
            mainlayout.Padding = 0;
            mainlayout.Spacing = 0;

            Grid headerGrid = LayoutHelper.GetHeaderGrid2(icon);
            mainlayout.Children.Add(headerGrid);
            mainlayout.Children.Add(getHeaderGrid());
            mainlayout.Children.Add(scr);

            // Hides the indicator shown in the constructor just before the content is swapped in.
            LayoutHelper.ShowLoading(false);
            this.Content = mainlayout;
        }

        Grid getBodyGrid()
        {
            Grid grd = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                ColumnSpacing = 0,
                RowSpacing = 1,
                BackgroundColor = Color.White
            };
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_DescrColumnWith, GridUnitType.Absolute) });
            // As the only star column, it takes all the width left after the fixed first column.
            // The 200 weight would matter only beside other star columns.
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Star) });

            return grd;
        }

        /// <summary>
        /// Column-heading row with the same two column widths as the body grid. Its second column
        /// shows the AppResources.Purchase heading.
        /// </summary>
        View getHeaderGrid()
        {
            Grid grd = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 0,
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White
            };
            grd.RowDefinitions.Add(new RowDefinition { Height = 45 });

            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_DescrColumnWith, GridUnitType.Absolute) });
            grd.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(200, GridUnitType.Star) });

            Label lblColumName1 = LayoutHelper.CreateLabel(AppResources.Description, 0, Color.White);
            lblColumName1.FontAttributes = FontAttributes.Bold;
            lblColumName1.HorizontalTextAlignment = TextAlignment.Center;
            lblColumName1.VerticalTextAlignment = TextAlignment.Center;
            lblColumName1.HorizontalOptions = LayoutOptions.FillAndExpand;
            Label lblColumName2 = LayoutHelper.CreateLabel(AppResources.Price, 0, Color.White);
            lblColumName2.FontAttributes = FontAttributes.Bold;
            lblColumName2.HorizontalTextAlignment = TextAlignment.Center;
            lblColumName2.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblColumName2.VerticalTextAlignment = TextAlignment.Center;

            grd.Children.Add(lblColumName1, 0, 0);
            grd.HorizontalOptions = LayoutOptions.FillAndExpand;

            Label lblColumName3 = LayoutHelper.CreateLabel(AppResources.Purchase, 0, Color.White);
            lblColumName3.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblColumName3.VerticalTextAlignment = TextAlignment.Center;
            lblColumName3.HorizontalTextAlignment = TextAlignment.Center;
            lblColumName3.FontAttributes = FontAttributes.Bold;

            grd.Children.Add(lblColumName3, 1, 0);

            return grd;
        }

        async void BtnPurchase_ClickedAsync(object sender, EventArgs e)
        {
            var itemPressed = sender as CustomButton;
            // Ignores clicks from anything other than a CustomButton.
            if (itemPressed == null) return;
            // Checks connectivity before contacting the store. With no network, only an alert is
            // shown and nothing is recorded.
            if (!ConnectionHelper.NetworkIsAvailable()){
                await DisplayAlert(AppResources.NetworkNotAvailableTitle, AppResources.NetworkNotAvailable, "OK");
                return;
            }
            // Stored before the await so the id is still at hand when the purchase returns.
            _ProductIdPurchased = itemPressed.Name;
            var result = await doPurchaseAsync(itemPressed.Name);
            // Only a successful purchase is written to the database and closes the page. On
            // failure the user stays on the list.
            if (result)
            {
                DatabaseHelper.UpdateUserPurchases(_ProductIdPurchased);
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Runs one purchase through a new InAppPurchase for the single product and reports its
        /// Result flag once Purchase has finished.
        /// </summary>
        async Task<bool> doPurchaseAsync(string productID)
        {
            var iap = new InAppPurchase(productID);

            await iap.Purchase();

            return await Task.FromResult<bool>(iap.Result);
        }

        void TapGesture_Tapped(object sender, EventArgs e)
        {
            // Not awaited; the settings page is pushed onto this page's navigation stack.
            Navigation.PushAsync(new SettingsPage());
        }
    }
}
