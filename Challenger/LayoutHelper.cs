/*
 * Builds the Xamarin.Forms views of the training, report and list screens, and formats times,
 * paces and distances for them. Small factory methods make images, labels, maps, boxes and grids.
 * Platform and device-model checks choose fonts, widths and insets. The report and training-list
 * builders get data from DatabaseHelper and TrainingHelper, format it with the methods here, and
 * put one label in each grid cell. List rows share a tap recognizer whose handler recolours the
 * tapped row and stores its server id in SettingsHelper.SelectedTrainingId; checkbox buttons keep
 * their state only in their image file name.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace Challenger
{
    public class LayoutHelper
    {
        /// <summary>
        /// Divisor for the tick step in GetKmLabel. The rounded total distance is divided by 10 and
        /// rounded again, so 42.2 gives a step of 4 and ticks at 4, 8 and so on up to 40. A smaller
        /// divisor gives fewer, wider-spaced ticks.
        /// </summary>
        private const int _DividendForKmLabel = 10;

        /// <summary>
        /// Android loads the font by "file#family"; other platforms use the family name only.
        /// </summary>
        public static string GetSegmentFontName()
        {
            string fontname = "7 Segment";
            if (Device.RuntimePlatform == "Android")
            {
                fontname = "7Segment.ttf#7 Segment";
            }
            return fontname;
        }

        /// <summary>
        /// Text is not updated while the app is minimized, so on return the label shows the last
        /// text set before that.
        /// </summary>
        public static void UpdateLabel(ref Label label, string text) //#InfoPage
        {
            if (SettingsHelper.IsMinimized == true)
            {
                return;
            }
            label.Text = text;
        }

        /// <summary>
        /// Item order matters to whatever reads the selected index. The store entry depends on
        /// platform, and other platforms get none.
        /// </summary>
        internal static void SetInfoPickerItems(ref CustomPicker control)
        {
            // Entries are appended and never cleared, so calling this twice on the same picker
            // lists each entry twice. On iOS and Android there are six entries, with the store
            // entry at index 4 and Others at index 5. On any other platform there are five, and
            // Others is at index 4.
            control.Items.Add(Resources.AppResources.OnFacebook);
            control.Items.Add(Resources.AppResources.OnInstagram);
            control.Items.Add(Resources.AppResources.AFriend);
            control.Items.Add(Resources.AppResources.InfoPopupMarathon);
            if (Device.RuntimePlatform == "iOS")
            {
                control.Items.Add("Apple Store Search");
            }
            else if (Device.RuntimePlatform == "Android")
            {
                control.Items.Add("Google Play");
            }
            control.Items.Add(Resources.AppResources.Others);
        }

        /// <summary>
        /// Gets logo image
        /// </summary>
        /// <returns>Logo</returns>
        public static Image GetLogo()
        {
            try
            {
                // A centered image of logo.png that takes the spare vertical space; GetHeaderGrid
                // places it in its wide middle column.
                Image logo = new Image();
                logo.HorizontalOptions = LayoutOptions.Center;
                logo.VerticalOptions = LayoutOptions.CenterAndExpand;
                logo.Source = ImageSource.FromFile("logo.png");
                return logo;
            }
            catch (Exception ex)
            {
                // Most factories in this class handle errors this way: the failure is thrown again
                // as a plain Exception whose message names a method and repeats the original
                // message. The original exception is not attached as the inner exception.
                throw new Exception(string.Format("Error in 'LayoutHelper.GetLogo()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The image keeps its aspect ratio inside whatever space the parent gives it. No size or
        /// alignment is set here, so the layout decides both.
        /// </summary>
        public static Image GetPallinoImage(string filename) //#PAGE
        {
            try
            {
                return new Image
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile(filename)
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetPallinoImage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the localized resource text. GetClosePopupText and GetSkipText work the same way
        /// for their own resource keys.
        /// </summary>
        public static string GetDontShowAgainText()
        {
            return Resources.AppResources.DontShowAgain;
        }

        /// <summary>
        /// Gets cached image for a pallino
        /// </summary>
        /// <param name="filename">Image filename</param>
        /// <returns>Cached image</returns>
        public static CachedImage GetPallinoCachedImage(string filename)  //#PAGE
        {
            try
            {
                // Same as GetPallinoImage, but builds an FFImageLoading CachedImage, which loads
                // its file through that library's image cache.
                return new CachedImage
                {
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile(filename)
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetPallinoCachedImage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets image for a pallino label
        /// </summary>
        /// <param name="filename">Image filename</param>
        /// <returns>Image</returns>
        public static Image GetLabelImage(string filename)
        {
            // The shorter overloads only fill in defaults: Center for both alignments and a width
            // of 30, or the caller's vertical option with horizontal Center. All of them end in
            // the four-argument version.
            return LayoutHelper.GetLabelImage(filename, LayoutOptions.Center, LayoutOptions.Center, 30);
        }

        public static Image GetLabelImage(string filename, LayoutOptions vOptions)
        {
            return LayoutHelper.GetLabelImage(filename, vOptions, LayoutOptions.Center, 30);
        }

        public static Image GetLabelImage(string filename, LayoutOptions vOptions, int width)
        {
            return LayoutHelper.GetLabelImage(filename, vOptions, LayoutOptions.Center, width);
        }

        /// <summary>
        /// WidthRequest is taken from width without a check, so 0 or a negative value is passed to
        /// the layout unchanged.
        /// </summary>
        public static Image GetLabelImage(string filename, LayoutOptions vOptions, LayoutOptions hOptions, int width = 30) //#PAGE
        {
            try
            {
                Image img = new Image() { WidthRequest = width };
                img.HorizontalOptions = hOptions;
                img.VerticalOptions = vOptions;
                img.Source = ImageSource.FromFile(filename);
                return img;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetImage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets cached image for a pallino label
        /// </summary>
        /// <param name="filename">Image filename</param>
        /// <returns>Cached image</returns>
        public static CachedImage GetLabelCachedImage(string filename)
        {
            // Mirrors the GetLabelImage overload chain but builds CachedImage views.
            // UpdateNumberImageForBikePage uses the four-argument form for each digit image.
            return LayoutHelper.GetLabelCachedImage(filename, LayoutOptions.Center, LayoutOptions.Center, 30);
        }

        public static CachedImage GetLabelCachedImage(string filename, LayoutOptions vOptions)
        {
            return LayoutHelper.GetLabelCachedImage(filename, vOptions, LayoutOptions.Center, 30);
        }

        public static CachedImage GetLabelCachedImage(string filename, LayoutOptions vOptions, int width)
        {
            return LayoutHelper.GetLabelCachedImage(filename, vOptions, LayoutOptions.Center, width);
        }

        public static CachedImage GetLabelCachedImage(string filename, LayoutOptions vOptions, LayoutOptions hOptions, int width = 30) //#PAGE
        {
            try
            {
                CachedImage img = new CachedImage() { WidthRequest = width };
                img.HorizontalOptions = hOptions;
                img.VerticalOptions = vOptions;
                img.Source = ImageSource.FromFile(filename);
                return img;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetImage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets a 7 segmented label with a specific size
        /// </summary>
        /// <param name="text">Text for the label</param>
        /// <param name="width">Width</param>
        private static Label Create7SegmentLabel(string text, int width, Color textColor)
        {
            // Uses the platform-specific font name from GetSegmentFontName at a fixed size of 24,
            // with the caller's text and colour.
            return new Label() { FontFamily = GetSegmentFontName(), FontSize = 24, Text = text, TextColor = textColor };
        }

        /// <summary>
        /// A white label of width 72.
        /// </summary>
        internal static Label CreateLabel(string text)
        {
            return CreateLabel(text, 72, Color.White);
        }

        /// <summary>
        /// Width in points of each report value column. It is 72 except on iOS devices whose model
        /// name contains "SE" or "5", which get 55, or 75 (60 + 15) on a solo run. The "5" test
        /// matches any model string that has that digit anywhere.
        /// </summary>
        internal static int GetReportGridColWidth(bool alone)
        {
            int reportGridColWidth = 72;
            if (Device.RuntimePlatform == "iOS")
            {
                {
                    if (DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("SE") || DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("5"))
                    {
                        reportGridColWidth = 55;
                        if (alone == true)
                        {
                            reportGridColWidth = 60 + 15;
                        }
                    }
                }
            }

            return reportGridColWidth;
        }

        /// <summary>
        /// 100 by default. Android and solo runs use 70.
        /// </summary>
        internal static int GetReportGridDistanceColWidth(bool alone) // for Main report
        {
            int reportGridColWidth = 50 + 50; // 100;
            if (Device.RuntimePlatform == "Android")
            {
                reportGridColWidth = 50 + 20; // 70;
            }
            if (alone == true)
            {
                reportGridColWidth = 50 + 20; // 70;
            }
            return reportGridColWidth;
        }

        /// <summary>
        /// 60 on iOS, narrower on "SE"/"5" (57, or 69 alone), 65 on "X". Non-iOS gets 45.
        /// </summary>
        internal static int GetReportGridColWidthL(bool alone) // for social
        {
            // Starts at 45 + 15 = 60, the iOS default. The non-iOS branch below sets it back to
            // 45.
            int reportGridColWidth = 45;

            reportGridColWidth += 15;
            if (Device.RuntimePlatform == "iOS")
            {
                {
                    // Model names with "SE" or "5" are tested before "X", so a name that contains
                    // both gets the narrow width.
                    if (DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("SE") || DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("5"))
                    {
                        reportGridColWidth = 42;
                        reportGridColWidth += 15;
                        if (alone == true)
                        {
                            // 55 + 7 + 7 = 69 on a solo run, wider than the 57 used with an
                            // opponent. The solo header built by GetReportDistanceHeaderGridAB has
                            // six columns, not twelve.
                            reportGridColWidth = 55 + 7;
                            reportGridColWidth += 7;
                        }
                    }
                    else if (DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("X"))
                    {
                        reportGridColWidth = 50;
                        reportGridColWidth += 15;
                    }
                }
            }
            else
            {
                // Non-iOS platforms get 45 whatever alone is, and the model is not queried.
                reportGridColWidth = 45;
            }
            return reportGridColWidth;
        }

        //Calc kcal
        internal static double GetKcalFromDuration(float duration, string trainingType)
        {
            // Rate of 600 kcal per hour of activity, or 650 for Biking, scaled by the duration in
            // seconds. For example 1800 s of running gives 600 * 1800 / 3600 = 300, and 1800 s of
            // biking gives 325. The result is rounded to one decimal.
            double kcal = 0;
            try
            {
                int costanteKcal = 600;
                // Only the exact string "Biking" changes the rate. Any other training type,
                // including a differently cased one, uses the running rate.
                if (trainingType == "Biking")
                    costanteKcal = 650;
                // The product is worked out in float, then widened to double when assigned, so
                // very large durations lose precision before the division by 3600.
                kcal = costanteKcal * duration / 3600;
                kcal = System.Math.Round(kcal, 1);
                return kcal;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and the method returns whatever kcal holds, which
                // is the initial 0 unless the division already ran.
                LogHelper.WriteLog(string.Format("Error in 'LayoutHelper.GetKcalFromDuration()':{0}", ex.Message));
                return kcal;
            }

        }

        /// <summary>
        /// Gets an image for an icon
        /// </summary>
        /// <param name="filename">Filename of the icon</param>
        /// <returns>Image</returns>
        public static Image GetIcon(string filename, int w = 0)
        {
            try
            {
                Image img = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Source = ImageSource.FromFile(filename) };
                // Width is applied only when w is above 0, so the default of 0 leaves the image at
                // its natural size. The image is centered both ways.
                if (w > 0)
                    img.WidthRequest = w;
                return img;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetIcon()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets cached image for an icon
        /// </summary>
        /// <param name="filename">Icon filename</param>
        /// <returns>Cached image</returns>
        public static CachedImage GetCachedIcon(string filename, int w = 0)
        {
            try
            {
                CachedImage img = new CachedImage { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Source = ImageSource.FromFile(filename) };
                // Same rule as GetIcon: a w of 0 or less keeps the natural size of the cached
                // image.
                if (w > 0)
                    img.WidthRequest = w;
                return img;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetCachedIcon()':{0}", ex.Message));
            }
        }

        public static string GetClosePopupText()
        {
            return Resources.AppResources.ClosePopup;
        }

        /// <summary>
        /// Player images are aligned to the top of their cell and get no width. AddPlayersToGrid
        /// places them in columns 0 and 2.
        /// </summary>
        public static Image GetPlayerIcon(string filename)
        {
            try
            {
                Image img = new Image { VerticalOptions = LayoutOptions.Start, Source = ImageSource.FromFile(filename) };
                return img;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetIcon()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets list of toolbar icons name
        /// </summary>
        /// <param name="pageType">Current page type. E.g. "map", "bar"</param>
        /// <returns>List of icons</returns>
        internal static List<string> GetToolbarIconsName(string pageType, string trainingType = "Running")
        {
            try
            {
                // The list begins with a separator and alternates icons with "iconSeparator.png"
                // entries. For example page "bar" gives separator, icon3, separator, iconMute,
                // separator, iconMusic. GetToolbarGrid relies on the separator file name to give
                // those columns a narrow width.
                List<string> icons = new List<string>();
                icons.Add("iconSeparator.png");
                if (pageType == "bar")
                {
                    icons.Add("icon3.png"); //Map
                    icons.Add("iconSeparator.png");
                }
                else if (trainingType == "Running")
                {
                    // Running on any page other than "bar" gets the graphics icon. A training type
                    // other than Running on such a page gets nothing from this chain.
                    icons.Add("icon4.png"); //Graphics
                    icons.Add("iconSeparator.png");
                }
                // Checked on its own after the chain, so a Biking map page gets the bike icon in
                // the slot where Running would have the graphics icon. Any other page type with a
                // type other than Running ends up with only the mute and music icons.
                if (pageType == "map" && trainingType == "Biking")
                {
                    icons.Add("iconBikePage.png");
                    icons.Add("iconSeparator.png");
                }
                // The mute and music icons close the list in that order whatever the page, so
                // their positions counted from the end do not change.
                icons.Add("iconMute.png");
                icons.Add("iconSeparator.png");
                icons.Add("iconMusic.png");
                return icons;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetToolbarIconsName()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets map
        /// </summary>
        /// <returns>Map</returns>
        public static CustomMap GetMap()
        {
            try
            {
                // A 300 by 200 street map that fills the width and sits at the top of its area.
                // The built-in my-location button is hidden, and pinch zoom stays enabled.
                return new CustomMap
                {
                    HeightRequest = 200,
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    MapType = MapType.Street,
                    UiSettings =
                {
                    MyLocationButtonEnabled = false,
                    ZoomGesturesEnabled = true
                },
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetMap()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets map for social
        /// </summary>
        /// <returns>Map</returns>
        public static CustomMap GetMapForSocial()
        {
            try
            {
                // The social variant is smaller, 240 by 190, and centered rather than filling the
                // width. The map type and UI settings match GetMap.
                return new CustomMap
                {
                    HeightRequest = 190,
                    WidthRequest = 240,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    MapType = MapType.Street,
                    UiSettings =
                {
                    MyLocationButtonEnabled = false,
                    ZoomGesturesEnabled = true
                },
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetMap()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Unlike UpdateLabel, this checks for a null label and does not look at the minimized
        /// flag, so colours still change while the app is minimized.
        /// </summary>
        internal static void UpdateLabelColor(ref Label lblGPS, Color color) //#InfoPage
        {
            if (lblGPS == null)
            {
                return;
            }
            lblGPS.TextColor = color;
        }

        /// <summary>
        /// Top offset: 20 on iOS, 30 when the model name contains "X", 0 on other platforms.
        /// </summary>
        internal static int GetHeaderHeight()
        {
            int height = 20;
            if (Device.RuntimePlatform != "iOS")
            {
                height = 0;
            }
            else if (DependencyService.Get<IDeviceInfo>().DeviceModel().Contains("X") == true)
            {
                height = 30;
            }
            return height;
        }

        /// <summary>
        /// Top row of "A"/"B" letters above the report columns. On a solo run the "B" labels are
        /// made but not added, and colIndex moves only for added labels, so "A" labels sit in
        /// consecutive columns.
        /// </summary>
        internal static Grid GetReportDistanceHeaderGridAB(int colWidth, int colWidthL, bool alone, int colDistanceWidth = 100)
        {
            // The collection created here is replaced in both branches below; only the collection
            // from the chosen branch reaches the grid.
            ColumnDefinitionCollection coldef = new ColumnDefinitionCollection();
            if (alone == true)
            {
                // A solo run sets the distance column to 70 whatever the caller passed, the same
                // value GetReportGridDistanceColWidth returns for alone. The six columns are
                // distance, two of colWidth and three of colWidthL.
                colDistanceWidth = 70;
                coldef = new ColumnDefinitionCollection{
                            new ColumnDefinition { Width = new GridLength(colDistanceWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        };
            }
            else
            {
                // With an opponent there are twelve columns: distance, five of colWidth and six of
                // colWidthL.
                coldef = new ColumnDefinitionCollection{
                        new ColumnDefinition { Width = new GridLength(colDistanceWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                    };
            }

            // One 20-high row holds the letters, and a thin second row is added at the end. The
            // labels have black backgrounds, so the grid's white shows only where no label covers
            // it.
            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions = coldef,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                }
            };


            // blks is the letter over the user's columns, blkSb the letter over the opponent's. On
            // a solo run blkSb is emptied, and those labels are not placed either.
            string blks = "A";
            string blkSb = "B";
            if (alone == true)
            {
                blkSb = "";
            }
            // colIndex moves only when a label is added, so each added label takes the next free
            // column.
            int colIndex = 0;
            // COL 1
            Label lbl = CreateLabel("", 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            // The first cell is blank and sits over the distance column.
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 2
            lbl = CreateLabel(blks, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            // From here the header alternates "A" and "B", one pair for each value, which gives
            // five pairs with an opponent and five "A" labels alone.
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 3
            lbl = CreateLabel(blkSb, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            if (alone == false)
                grid.Children.Add(lbl, colIndex++, 0);

            // COL 4
            lbl = CreateLabel(blks, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 5
            lbl = CreateLabel(blkSb, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            if (alone == false)
                grid.Children.Add(lbl, colIndex++, 0);

            // COL 6
            lbl = CreateLabel(blks, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 7
            lbl = CreateLabel(blkSb, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            if (alone == false)
                grid.Children.Add(lbl, colIndex++, 0);

            // COL 8
            lbl = CreateLabel(blks, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 9
            lbl = CreateLabel(blkSb, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            if (alone == false)
                grid.Children.Add(lbl, colIndex++, 0);

            // COL 10
            lbl = CreateLabel(blks, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(lbl, colIndex++, 0);

            // COL 11
            lbl = CreateLabel(blkSb, 175, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
            lbl.FontSize = 12;
            lbl.FontAttributes = FontAttributes.Bold;
            lbl.HorizontalTextAlignment = TextAlignment.Center;
            if (alone == false)
                grid.Children.Add(lbl, colIndex++, 0);

            // Thin 0.5 row under the letters, used as a divider.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Absolute) });
            return grid;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its errors. Any exception from
        /// pushing the popup is caught and logged here instead, and the popup is pushed with
        /// animation.
        /// </summary>
        internal static async void ShowAdsPopupAsync(bool _ShowNYCMarathonBanner, User _CUser, string _NYCMarathonPurchaseID, bool showChampionsTourPopup) //#InfoPage
        {
            try
            {
                await PopupNavigation.PushAsync(new AdsPopupPage(_ShowNYCMarathonBanner, _CUser, _NYCMarathonPurchaseID, showChampionsTourPopup), true);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'ShowAdsPopupAsync()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// A black 300 by 200 box, the same request size as GetMap, that fills the width and is
        /// centered vertically.
        /// </summary>
        public static View GetBlackBox()
        {
            try
            {
                return new BoxView
                {
                    WidthRequest = 300,
                    HeightRequest = 200,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetBlackBox()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// A small 30 by 20 black box that expands in both directions to fill its cell. The error
        /// text names GetBlackBox.
        /// </summary>
        public static View GetFilledBlackBox()
        {
            try
            {
                return new BoxView
                {
                    WidthRequest = 30,
                    HeightRequest = 20,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetBlackBox()':{0}", ex.Message));
            }
        }

        #region Methods for DetailReport

        /// <summary>
        /// Creates a label with a specific text, width and text color
        /// </summary>
        /// <param name="text">Text for the label</param>
        /// <param name="width">Label's width</param>
        /// <param name="textColor">Label's text color</param>
        /// <returns>Label</returns>
        internal static Label CreateLabel(string text, int width, Color textColor)
        {
            // Defaults: transparent background, centered horizontally, filling vertically. The
            // six-argument overload then adds font size 12.
            return CreateLabel(text, width, textColor, Color.Transparent, LayoutOptions.Center, LayoutOptions.FillAndExpand);
        }

        /// <summary>
        /// Creates a label with a specific text, width and text color
        /// </summary>
        /// <param name="text">Text for the label</param>
        /// <param name="width">Label's width</param>
        /// <param name="textColor">Label's text color</param>
        /// <returns>Label</returns>
        internal static Label CreateLabel(string text, int width, Color textColor, int fontSize)
        {
            // Same defaults as the three-argument overload but with the caller's font size in
            // place of 12.
            return CreateLabel(text, width, textColor, Color.Transparent, LayoutOptions.Center, LayoutOptions.FillAndExpand, fontSize);
        }

        internal static Label CreateLabel(string text, int width, Color textColor, Color bgColor)
        {
            // Keeps the centered and filling layout but uses the caller's background; the font
            // size becomes 12.
            return CreateLabel(text, width, textColor, bgColor, LayoutOptions.Center, LayoutOptions.FillAndExpand);
        }

        internal static Label CreateLabel(string text, int width, Color textColor, Color bgColor, LayoutOptions hOption, LayoutOptions vOption)
        {
            // Each shorter overload ends here, and this one adds the default font size of 12.
            return CreateLabel(text, width, textColor, bgColor, hOption, vOption, 12);
        }

        /// <summary>
        /// A width of 0 or less leaves WidthRequest unset, so the label sizes itself.
        /// </summary>
        internal static Label CreateLabel(string text, int width, Color textColor, Color bgColor, LayoutOptions hOption, LayoutOptions vOption, int fontSize)
        {
            try
            {
                Label label = new Label
                {
                    HorizontalOptions = hOption,
                    VerticalOptions = vOption,
                };
                if (width > 0)
                    label.WidthRequest = width;
                label.TextColor = textColor;
                label.Text = text;
                label.BackgroundColor = bgColor;
                label.FontSize = fontSize;
                return label;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.CreateLabel()':{0}", ex.Message));
            }
        }
        #endregion

        #region Methods for Training

        /// <summary>
        /// Gets grid for the header of the pages
        /// </summary>
        /// <param name="menuIcon">Menu icon</param>
        /// <returns>Grid</returns>
        public static Grid GetHeaderGrid(Image menuIcon, int rowHeight = 39) //#PAGE
        {
            try
            {
                // One row of rowHeight with star columns 10, 80 and 10, so the side cells get 10%
                // of the width each and the middle one 80%. A left padding of 5 moves the row's
                // content in from the edge.
                Grid headerGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(5,0,0,0),
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.FromRgb(255, 0, 1),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(rowHeight, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Star)},
                        new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star)},
                    }
                };

                // The small left logo is pinned to the start of its cell and the caller's menu
                // icon to the end, while GetLogo's image centers itself in the middle column.
                Image img = LayoutHelper.GetIcon("logoLeft.png", 30);
                img.HorizontalOptions = LayoutOptions.Start;
                // This changes the caller's image in place, so its HorizontalOptions stays End
                // after the call.
                menuIcon.HorizontalOptions = LayoutOptions.End;
                headerGrid.Children.Add(img, 0, 0);
                headerGrid.Children.Add(LayoutHelper.GetLogo(), 1, 0);
                headerGrid.Children.Add(menuIcon, 2, 0);

                return headerGrid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetHeaderGrid()':{0}", ex.Message));
            }
        }

        public static Grid GetHeaderGrid2(Image menuIcon) //#PAGE
        {
            try
            {
                // Same as GetHeaderGrid with its default row height of 39.
                return GetHeaderGrid(menuIcon, 39);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetHeaderGrid2()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets grid for toolbar
        /// </summary>
        /// <param name="toolbarIcons">List of toolbar icon</param>
        /// <returns>Grid</returns>
        internal static Grid GetToolbarGrid(List<Image> toolbarIcons, ref TapGestureRecognizer iconTapGesture) //#PAGE
        {
            try
            {
                // A single 46-high row; columns are added below, one for each icon.
                Grid toolbarGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.FromRgb(255, 0, 1),
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(46, GridUnitType.Absolute) },
                    }
                };

                // Icons that are not separators share 100 stars minus one star for each separator.
                // For example 6 icons with 3 separators give (100 - 3) / (6 - 3) = 32.33 stars
                // each, and the separators 1 star each, 100 in total.
                int numSeparator = getHowManySeparatorIcon(toolbarIcons);
                // This counts on at least one icon that is not a separator. If every entry is a
                // separator, the divisor is zero.
                double colSize = (double)(100 - numSeparator) / (toolbarIcons.Count - numSeparator);
                foreach (Image anIcon in toolbarIcons)
                {
                    // Column definitions are only added here and never cleared. The grid is
                    // freshly built above, so there is one column per icon.
                    if (toolbarGrid.ColumnDefinitions == null)
                    {
                        toolbarGrid.ColumnDefinitions = new ColumnDefinitionCollection();
                    }
                    double myColSize = colSize;
                    FileImageSource src = anIcon.Source as FileImageSource;
                    if (src != null)
                    {
                        if (src.File != null)
                        {
                            // An icon is treated as a separator by its file name, the same test
                            // getHowManySeparatorIcon uses. The two must stay in step.
                            if (src.File.Contains("iconSeparator"))
                            {
                                myColSize = 1;
                            }
                        }
                    }
                    toolbarGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(myColSize, GridUnitType.Star) });
                }

                // Icon order decides column order. Every icon is wrapped in its own tap grid that
                // shares one gesture recognizer.
                int ix = 0;
                foreach (Image anIcon in toolbarIcons)
                {
                    // Copied to a local because a foreach variable cannot be passed by ref;
                    // CreateIconGrid still receives the same Image object.
                    Image img = anIcon;
                    toolbarGrid.Children.Add(CreateIconGrid(ref img, ref iconTapGesture), ix++, 0);
                }
                return toolbarGrid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetToolbarGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Counts icons whose file source name contains "iconSeparator". Icons whose source is not
        /// a file are not counted.
        /// </summary>
        private static int getHowManySeparatorIcon(List<Image> toolbarIcons)
        {
            int counter = 0;
            foreach (Image anIcon in toolbarIcons)
            {
                FileImageSource src = anIcon.Source as FileImageSource;
                if (src != null)
                {
                    if (src.File != null)
                    {
                        if (src.File.Contains("iconSeparator"))
                        {
                            counter++;
                        }
                    }
                }
            }
            return counter;
        }

        /// <summary>
        /// Gets padding for a specific platform
        /// </summary>
        /// <returns>Padding</returns>
        internal static Thickness GetPaddingForPlatform() //#PAGE
        {
            try
            {
                double left = 0;
                double right = 0;
                double top = 0;
                double bottom = 0;
                // Only the top inset changes: 20 on iOS, 0 elsewhere. Unlike GetHeaderHeight,
                // there is no extra height for "X" models.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        top = 20;
                        break;

                    default:
                        top = 0;
                        break;
                }
                Thickness thickness = new Thickness(left, top, right, bottom);

                return thickness;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetPaddingForPlatform()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets a box view
        /// </summary>
        /// <param name="width">Width</param>
        /// <param name="height">Height</param>
        /// <param name="bgColor">Background color</param>
        /// <returns>Box view</returns>
        internal static BoxView GetBox(int width, int height, Color bgColor)
        {
            try
            {
                // The sizes are requests, so the parent layout can still stretch or shrink the
                // box.
                return new BoxView { BackgroundColor = bgColor, WidthRequest = width, HeightRequest = height };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetBox()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets grid for the pages' body
        /// </summary>
        /// <returns>Grid</returns>
        public static Grid GetBodyGrid() //#PAGE
        {
            try
            {
                // One column that takes the full width and a first row 46 high. Padding and row
                // spacing are both 5.
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 5,
                    ColumnSpacing = 0,
                    RowSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(46, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };
                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetBodyGrid()':{0}", ex.Message));
            }
        }

        public static Grid GetBodyGrid2() //#PAGE
        {
            try
            {
                // Like GetBodyGrid, with an extra fixed 32-wide column on the left before the star
                // column.
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 5,
                    ColumnSpacing = 0,
                    RowSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(46, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(32, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    }
                };
                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetBodyGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Adds the currently active players to the specified grid
        /// </summary>
        /// <param name="grid">Grid where the players will be added</param>
        /// <param name="row">Row index of the grid</param>
        /// <param name="runAlone">True if the user trains alone</param>
        /// <param name="playerA">User's image</param>
        /// <param name="playerB">Opponent's image</param>
        public static void AddPlayersToGrid(ref Grid grid, int row, bool runAlone, ref Image playerA, ref Image playerB) //#InfoPage/PAGE/
        {
            try
            {
                // Column 0 holds the user's image, column 1 the players caption and column 2 the
                // opponent's image. AddChildrenToGrid uses the same three columns, so value rows
                // line up under the players.
                grid.Children.Add(playerA, 0, row);
                grid.Children.Add(new Label
                {
                    Text = Resources.AppResources.PlayersLabel,
                    TextColor = Color.White,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                }, 1, row);
                // On a solo run, column 2 of this row stays empty and playerB is not placed
                // anywhere.
                if (runAlone != true)
                {
                    grid.Children.Add(playerB, 2, row);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.AddPlayersToGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Add the specific children to a grid at the specified row
        /// </summary>
        /// <param name="grid">Grid where the children will be added</param>
        /// <param name="row">Row index of the grid</param>
        /// <param name="v1">1st children</param>
        /// <param name="v2">2nd children</param>
        /// <param name="v3">3rd children</param>
        public static void AddChildrenToGrid(ref Grid grid, int row, ref Label v1, string v2, ref Label v3) //#InfoPage/PAGE
        {
            // The opponent's value stays white with this overload.
            AddChildrenToGrid(ref grid, row, ref v1, v2, ref v3, Color.White);
        }
        /// <summary>
        /// Value font is 28, or 20 on devices with a navigation bar, to save height. The opponent's
        /// value uses oppoColor.
        /// </summary>
        public static void AddChildrenToGrid(ref Grid grid, int row, ref Label v1, string v2, ref Label v3, Color oppoColor) //#InfoPage/PAGE
        {
            try
            {
                bool hasNavBar = DependencyService.Get<IDeviceInfo>().HasNavBar();
                int labelFontSize = 28;
                if (hasNavBar)
                {
                    labelFontSize = 20;
                }
                v1.TextColor = Color.White;
                v1.FontSize = labelFontSize;
                v1.HorizontalTextAlignment = TextAlignment.Center;
                v1.VerticalTextAlignment = TextAlignment.Center;
                v3.TextColor = oppoColor;
                v3.FontSize = labelFontSize;
                v3.HorizontalTextAlignment = TextAlignment.Center;
                v3.VerticalTextAlignment = TextAlignment.Center;

                // The middle caption gets width 0, so CreateLabel leaves WidthRequest unset and
                // the label sizes itself, centered both ways.
                Label v2Label = LayoutHelper.CreateLabel(v2, 0, Color.White, Color.Transparent, LayoutOptions.Center, LayoutOptions.Center);

                grid.Children.Add(v1, 0, row);
                grid.Children.Add(v2Label, 1, row);
                grid.Children.Add(v3, 2, row);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.AddChildrenToGrid()':{0}", ex.Message));
            }
        }

        public static void AddChildrenToGridGPS(ref Grid grid, int row, ref Label v1, string v2, ref Label v3, Color oppoColor, ref Label lblGPS) //#InfoPage/PAGE
        {
            try
            {
                // Unlike AddChildrenToGrid, the value font here is 28 with no navigation-bar
                // check.
                v1.TextColor = Color.White;
                v1.FontSize = 28;
                v1.HorizontalTextAlignment = TextAlignment.Center;
                v1.VerticalTextAlignment = TextAlignment.Center;
                v3.TextColor = oppoColor;
                v3.FontSize = 28;
                v3.HorizontalTextAlignment = TextAlignment.Center;
                v3.VerticalTextAlignment = TextAlignment.Center;

                // The middle cell is a black inner grid so the caption sits on black. The caption
                // goes in row 1 of this inner grid, with row 0 left empty above it.
                Grid inner = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Black,
                };

                inner.Children.Add(new Label
                {
                    Text = v2,
                    TextColor = Color.White,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                }, 0, 1);

                grid.Children.Add(v1, 0, row);
                grid.Children.Add(inner, 1, row);
                grid.Children.Add(v3, 2, row);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.AddChildrenToGridGPS()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The label goes in row 1 of the inner grid, under an empty row 0.
        /// </summary>
        public static void AddPlayersToGridGPS(ref Grid grid, int row, bool runAlone, ref Image playerA, ref Image playerB, ref Label lblGPS) //#InfoPage/PAGE
        {
            try
            {
                Grid inner = new Grid
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Black
                };

                inner.Children.Add(new Label
                {
                    Text = Resources.AppResources.PlayersLabel,
                    TextColor = Color.White,
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                }, 0, 1);

                // Same column layout as AddPlayersToGrid: user image, caption grid, opponent
                // image.
                grid.Children.Add(playerA, 0, row);
                grid.Children.Add(inner, 1, row);

                if (runAlone != true)
                {
                    grid.Children.Add(playerB, 2, row);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.AddPlayersToGridGPS()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets grid for training choise popup
        /// </summary>
        /// <returns>Grid</returns>
        internal static Grid GetTrainingChoiseGridHeader(string opponentType, string trainingType) //#PAGE
        {
            try
            {
                // Any opponent type that contains "Virtual" gets the separate four-column header,
                // which matches GetTrainingChoiseGridForVirtual. This test is case-sensitive,
                // unlike the "myself" test below.
                if (opponentType.Contains("Virtual") == true)
                {
                    return GetTrainingChoiseGridHeaderForVirtual(trainingType);
                }
                // Eight fixed columns with the same widths as the row grid in
                // GetTrainingChoiseGrid (100, 70, 80, 60, 60, 80, 80, 60), so each header sits
                // over its values when both grids are stacked.
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 1.0,
                    BackgroundColor = Color.White,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    }
                };
                // The "myself" test lowercases first, so "Myself" and "MYSELF" match too. It adds
                // a 40-wide ninth column for the share flag.
                if (opponentType.ToLower().Contains("myself") == true)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                }

                int row = 0;
                int col = 0;
                int fontSize = 13;
                // um is the distance unit read from the database. It appears in the captions as
                // stored; elsewhere "Mi" is what switches values to miles.
                string um = DatabaseHelper.GetUm();
                string distanceLabel = $"{Resources.AppResources.DistanceLabel}\n({um})";
                string paceLabel = $"{Resources.AppResources.Pace}\n(min/{um})";
                string speedLabel = $"{Resources.AppResources.Speed}\n({um}/h)";
                string dateLabel = $"{Resources.AppResources.Date}\n{Resources.AppResources.DateFormat}";
                // For Biking the fourth header shows speed in place of pace, the same swap
                // GetTrainingChoiseGrid makes in its rows.
                if (trainingType == "Biking")
                {
                    paceLabel = speedLabel;
                }

                // NickName
                grid.Children.Add(new Label
                {
                    Text = "NickName",
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                },col++,row);

                // Date
                grid.Children.Add(new Label
                {
                    Text = dateLabel,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Distance
                grid.Children.Add(new Label
                {
                    Text = distanceLabel,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Avg Pace
                grid.Children.Add(new Label
                {
                    Text = paceLabel,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Duration h:mm
                grid.Children.Add(new Label
                {
                    Text = "Dur.\n(h:mm)",
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Max Altitude Diff
                grid.Children.Add(new Label
                {
                    Text = Resources.AppResources.MaxAltitudeDiff,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Total Altitude Diff
                grid.Children.Add(new Label
                {
                    Text = Resources.AppResources.TotalAltitudeDiff,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Max slope
                grid.Children.Add(new Label
                {
                    Text = Resources.AppResources.MaxSlope,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Uses the same condition as the ninth column definition above, so the share
                // header exists exactly when its column does.
                if (opponentType.ToLower().Contains("myself") == true)
                {
                    grid.Children.Add(new Label
                    {
                        Text = Resources.AppResources.ShareLabel,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    }, col++, row);
                }
                // A 0.5-high second row shows as a thin line under the header, since the white
                // background shows through.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Absolute) });
                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetTrainingChoiseGridHeader()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Assumes every child of the grid is an icon grid made by CreateIconGrid, with the image
        /// at index 0. A child of any other kind gives a null iconGrid and throws. Matching needs
        /// the exact file name, and the method returns null when nothing matches.
        /// </summary>
        internal static Image GetIconFromGrid(Grid grid, string iconName) //#InfoPage/PAGE/
        {
            foreach (View view in grid.Children)
            {
                Grid iconGrid = view as Grid;
                Image icon = iconGrid.Children[0] as Image;
                // The null-conditional skips a child whose first element is not an Image.
                FileImageSource src = icon?.Source as FileImageSource;

                if (src != null)
                {
                    if (src.File == iconName)
                    {
                        return icon;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Creates Grid with a specific image
        /// </summary>
        /// <param name="icon">Icon for the Grid</param>
        /// <param name="iconTapGesture">Tap gesture for the image</param>
        internal static Grid CreateIconGrid(ref Image icon, ref TapGestureRecognizer iconTapGesture)
        {
            // A wrapper grid with no padding or spacing that fills its cell, so taps anywhere in
            // the cell, not only on the image, reach the recognizer.
            Grid grid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // A new grid has no recognizers, so Clear only ensures this one is the only
            // recognizer.
            grid.GestureRecognizers.Clear();
            // The same recognizer instance is added to every wrapper, so one Tapped handler serves
            // all icons and has to tell them apart by the sender.
            grid.GestureRecognizers.Add(iconTapGesture);
            grid.Children.Add(icon);
            return grid;
        }

        internal static Grid CreateIconGrid(ref CachedImage icon, ref TapGestureRecognizer iconTapGesture)
        {
            Grid grid = new Grid
            {
                Padding = 0,
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Identical to the Image overload, for CachedImage icons.
            grid.GestureRecognizers.Clear();
            grid.GestureRecognizers.Add(iconTapGesture);
            grid.Children.Add(icon);
            return grid;
        }

        /// <summary>
        /// Builds short text for sharing. For example 3725 s gives "1h 2min", 3600 gives "1h", and
        /// 45 gives "45sec". Seconds appear only when both hours and minutes are zero.
        /// </summary>
        internal static string GetFormattedDurationForShare(string duration)
        {
            duration = GetFormattedDuration(duration);
            // Relies on GetFormattedDuration always returning three ':'-separated parts, including
            // the "0:00:00" fallback. Because of that, arr[0..2] are always present.
            string[] arr = duration.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            int h = int.Parse(arr[0]);
            int m = int.Parse(arr[1]);
            duration = "";
            // Each part is added only when it is above zero, so 7200 s gives "2h", 120 s gives
            // "2min", and 0 s falls through to "0sec".
            if (h > 0)
            {
                duration = $"{h}h";
            }
            if (m > 0)
            {
                if (string.IsNullOrEmpty(duration))
                    duration = $"{m}min";
                else
                    duration = $"{duration} {m}min";
            }
            if (string.IsNullOrEmpty(duration))
            {
                int s = int.Parse(arr[2]);
                duration = $"{s}sec";
            }
            return duration;
        }

        /// <summary>
        /// Prepares the map for a snapshot: thick large circles, and padding on the right and
        /// bottom. If the opponent's start is more than 300 km away, the view centres between the
        /// two; otherwise it centres on the user.
        /// </summary>
        internal static void MapSnapshot(ref CustomMap map, Position myPos, List<TrainingPoint> chgPoints)
        {
            // Padding on the right and bottom shifts the area the map centers in toward the upper
            // left of the view.
            map.Padding = new Thickness(0, 0, 50, 200);

            // Every circle already on the map gets a stroke of 8 and a radius of 10 km, whatever
            // its size was before.
            for (int i = 0; i < map.Circles.Count; i++)
            {
                map.Circles[i].StrokeWidth = 8;
                map.Circles[i].Radius = Distance.FromKilometers(10);
            }

            if (chgPoints != null)
            {
                if (chgPoints.Count > 0)
                {
                    // The opponent's position is the start of the opponent's point list. The
                    // midpoint is computed even when the distance check then picks the
                    // user-centred view.
                    Position chgPos = TrainingHelper.GetStartPos(chgPoints);
                    Position mid = LocationHelper.MidPoint(myPos, chgPos);
                    if (LocationHelper.LatLonToKm(myPos.Latitude, myPos.Longitude, chgPos.Latitude, chgPos.Longitude) > 300)
                    {
                        // The false argument moves the camera without animation, and return skips
                        // the user-centred move below.
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(mid, Distance.FromKilometers(99999999999999d)), false);
                        return;
                    }
                }
            }
            map.MoveToRegion(MapSpan.FromCenterAndRadius(myPos, Distance.FromKilometers(1e17)), false);
        }

        /// <summary>
        /// Four columns (160, 70, 80, 60) matching the rows built by
        /// GetTrainingChoiseGridForVirtual.
        /// </summary>
        internal static Grid GetTrainingChoiseGridHeaderForVirtual(string trainingType) //#PAGE
        {
            try
            {
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 1.0,
                    BackgroundColor = Color.White,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(45, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(160, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    }
                };

                int row = 0;
                int col = 0;
                int fontSize = 13;
                // Same caption texts as the eight-column header; the unit is read from the
                // database in the same way.
                string um = DatabaseHelper.GetUm();
                string distanceLabel = $"{Resources.AppResources.DistanceLabel}\n({um})";
                string paceLabel = $"{Resources.AppResources.Pace}\n(min/{um})";
                string speedLabel = $"{Resources.AppResources.Speed}\n({um}/h)";
                string dateLabel = $"{Resources.AppResources.Date}\n{Resources.AppResources.DateFormat}";
                // The first caption joins the username and city resource texts with a comma.
                string nickname = $"{Resources.AppResources.Username}, {Resources.AppResources.City}";
                if (trainingType == "Biking")
                {
                    paceLabel = speedLabel;
                }

                // NickName
                grid.Children.Add(new Label
                {
                    Text = nickname,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Distance
                grid.Children.Add(new Label
                {
                    Text = distanceLabel,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Start,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Duration h:mm
                grid.Children.Add(new Label
                {
                    Text = "Dur.\n(h:mm)",
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                // Avg Pace
                grid.Children.Add(new Label
                {
                    Text = paceLabel,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    FontSize = fontSize,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.Black,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                }, col++, row);

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Absolute) });
                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetTrainingChoiseGridHeaderForVirtual()':{0}", ex.Message));
            }
        }

        // Used for MyTrainings and Waiting Challenges
        internal static void GetTrainingChoiseGrid(List<ITrainingChoise> res, string opponentType, int startIndex, int limit, ref ScrollView sv, string trainingType) //#PAGE
        {
            try
            {
                // Virtual opponents get the four-column list built in one pass from the whole
                // list; startIndex and limit are not passed on.
                if (opponentType.Contains("Virtual") == true)
                {
                    GetTrainingChoiseGridForVirtual(res, ref sv, trainingType);
                    return;
                }
                // The existing content is reused so later pages extend the same grid and do not
                // replace it.
                Grid _ActiveUsrGrid = sv.Content as Grid;
                // A new grid is built only on the first page. Its columns are fixed at that point,
                // including the ninth share column when the type contains "myself".
                if (_ActiveUsrGrid == null)
                {
                    _ActiveUsrGrid = new Grid
                    {
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Padding = 0,
                        ColumnSpacing = 0,
                        RowSpacing = 1.0,
                        BackgroundColor = Color.White,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                            new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                        }
                    };
                    if (opponentType.ToLower().Contains("myself") == true)
                    {
                        _ActiveUsrGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute) });
                    }
                }

                int row = 0;
                int col = 0;
                // Row values use font 15, larger than the 13 of the header captions.
                int fontSize = 15;
                string um = DatabaseHelper.GetUm();
                // One recognizer per call, shared by every tappable label added in this call. Its
                // handler finds the row through the tapped label's Name.
                TapGestureRecognizer runIdTapGesture = new TapGestureRecognizer();
                runIdTapGesture.Tapped += RunIdButton_Clicked;

                // Pages have to be requested in order from index 0 on the same ScrollView, because
                // rows are placed at absolute index i and one row definition is added for each
                // item.
                int max = res.Count;
                for (int i = startIndex; i < max; i++)
                {
                    ITrainingChoise tr = res[i];
                    // row holds the absolute index of the last row placed. For example startIndex
                    // 20 and limit 20 load items 20 to 39 and stop at 40.
                    if (row >= limit + startIndex)
                    {
                        break;
                    }
                    // Grid rows are placed at the item's absolute index, so a page lands below the
                    // rows added earlier.
                    row = i;
                    // One 40-high definition per item, so after two pages of 20 the grid has 40
                    // definitions, for rows 0 to 39.
                    _ActiveUsrGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                    col = 0;

                    // Distance and speed come in kilometres; only the displayed copies are
                    // converted.
                    double distance = tr.Distance;
                    double avSpeed = tr.AvSpeed;
                    if (um == "Mi")
                    {
                        // 0.621371 converts kilometres to miles. For example 10 km gives 6.21 mi.
                        // Speed is converted the same way.
                        distance *= 0.621371;
                        avSpeed *= 0.621371;
                    }
                    // Rounded to two decimals with no padding, so 6.2137 shows as "6.21".
                    string distanceStr = $"{System.Math.Round(distance, 2)}";
                    string pace = GetFormattedMinute(tr.AvPace.ToString());
                    // Rewrites "05:30" as "05'30\"". If there is no ':', the pace is left empty.
                    int index = pace.IndexOf(":", StringComparison.OrdinalIgnoreCase);
                    if (index >= 0)
                    {
                        pace = pace.Remove(index, 1).Insert(index, "'");
                        pace = pace.Insert(pace.Length, "\"");
                    }
                    else
                    {
                        pace = "";
                    }
                    string paceOrSpeed = pace;
                    if (trainingType == "Biking")
                    {
                        // For Biking the column shows speed rounded to a whole number in place of
                        // pace.
                        paceOrSpeed = $"{System.Math.Round(avSpeed, 0)}";
                    }
                    // GetFormattedHour gives "hh:mm", for example "01:02" for 3725 s.
                    string dur = GetFormattedHour(tr.TotalTime.ToString());
                    if (dur.Length > 0)
                    {
                        // Drops one leading zero of "hh:mm", so "01:02" becomes "1:02".
                        if (dur[0] == '0')
                        {
                            dur = dur.Substring(1);
                        }
                    }

                    string strDateLabel = string.Empty;
                    // ToLocalTime leaves a value of Kind Local unchanged and treats one of Kind
                    // Unspecified as UTC before converting.
                    DateTime dt = tr.TrainingDate;
                    dt = dt.ToLocalTime();
                    // A date whose text contains "0001" is treated as unset (DateTime.MinValue),
                    // and the date cell is left empty.
                    if (dt.ToString().Contains("0001") == false)
                    {
                        // Two lines: day.month.two-digit year, then 24-hour hours:minutes.
                        strDateLabel = string.Format("{0}\n{1}", dt.ToString("dd.MM.yy"), dt.ToString("HH:mm"));
                    }

                    // trColor is used for the nickname and date, fontColor for the value cells. So
                    // a row not on the server keeps a white or grey nickname and date while its
                    // numbers turn black.
                    Color trColor = Color.White;
                    Color fontColor = Color.White;
                    // Own trainings that are not shared are greyed.
                    if (opponentType.ToLower().Contains("myself") && tr.Shared == false)
                    {
                        trColor = Color.DarkGray;
                        fontColor = Color.DarkGray;
                    }
                    bool isLoadedFromServer = true;
                    // An OidFromServer of 0 means the training is not on the server. Its values
                    // turn black and it gets no tap handler, so it cannot be selected.
                    if (tr.OidFromServer.ToString() == "0")
                    {
                        fontColor = Color.Black;
                        isLoadedFromServer = false;
                    }

                    //Nickname
                    CustomLabel nicknameLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = tr.Nickname,
                        TextColor = trColor,
                        OriginalColor = trColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Name holds the server id on every label of the row. RunIdButton_Clicked
                    // parses it, and highlightGrid matches on it to recolour the whole row.
                    if (isLoadedFromServer == true)
                    {
                        nicknameLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    //Date
                    var dateLabelWithTime = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = strDateLabel,
                        TextColor = trColor,
                        OriginalColor = trColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        dateLabelWithTime.GestureRecognizers.Add(runIdTapGesture);
                    }

                    //Distance
                    CustomLabel distLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = distanceStr,
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        distLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    //Pace
                    CustomLabel avPaceLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = paceOrSpeed,
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        avPaceLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    //Duration
                    CustomLabel durLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = dur,
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        durLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    CustomLabel altMaxLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = System.Math.Round(tr.MaxDiffAltitude, 0).ToString(),
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        altMaxLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    CustomLabel altTotalLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = System.Math.Round(tr.TotalDiffAltitude, 0).ToString(),
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        altTotalLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    CustomLabel slopeLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = System.Math.Round(tr.MaxSlope, 1).ToString(),
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    if (isLoadedFromServer == true)
                    {
                        slopeLabel.GestureRecognizers.Add(runIdTapGesture);
                    }

                    Label endLabel = new Label
                    {
                        Text = string.Empty,
                        BackgroundColor = Color.Black,
                    };

                    // The share cell gets no tap recognizer, so tapping it does not select the
                    // row. The text is "No" or the localized yes.
                    string shareChecked = "No";
                    if (tr.Shared == true)
                    {
                        shareChecked = Resources.AppResources.Yes;
                    }
                    //Share
                    CustomLabel shareLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = shareChecked,
                        TextColor = fontColor,
                        OriginalColor = fontColor,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    Image shareImage = new Image();
                    shareImage.BackgroundColor = Color.Black;
                    shareImage.Source = ImageSource.FromFile("trainingShared.png");


                    // Cells go left to right in the same order as the header captions: nickname,
                    // date, distance, pace or speed, duration, max altitude difference, total
                    // altitude difference, max slope.
                    _ActiveUsrGrid.Children.Add(nicknameLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(dateLabelWithTime, col++, row);
                    _ActiveUsrGrid.Children.Add(distLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(avPaceLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(durLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(altMaxLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(altTotalLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(slopeLabel, col++, row);

                    // The share cell is added only in the "myself" layout, which is the only one
                    // with a 9th column.
                    if (opponentType.ToLower().Contains("myself") == true)
                    {
                        _ActiveUsrGrid.Children.Add(shareLabel, col++, row);
                    }
                    // The next iteration overwrites row with i before placing anything, but the
                    // break test at its start sees this value, which equals the next item's index.
                    row += 1;
                }
                // On later pages this assigns the same grid again, which keeps the content; on the
                // first page it installs the new grid.
                sv.Content = _ActiveUsrGrid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetTrainingChoiseGrid()':{0}", ex.Message));
            }
        }

        // Used for MyTrainings and Waiting Challenges
        internal static void GetTrainingChoiseGridForVirtual(List<ITrainingChoise> res, ref ScrollView sv, string trainingType) //#PAGE
        {
            try
            {
                // A new grid on every call, so this list is rebuilt in full and replaces any
                // earlier content of the ScrollView.
                Grid _ActiveUsrGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 1.0,
                    BackgroundColor = Color.White,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(160, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(70, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(80, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) },
                    }
                };

                int row = 0;
                int col = 0;
                int fontSize = 15;
                string um = DatabaseHelper.GetUm();
                TapGestureRecognizer runIdTapGesture = new TapGestureRecognizer();
                runIdTapGesture.Tapped += RunIdButton_Clicked;

                // Rows are numbered from 0 within this call, one 40-high row per item, with no
                // limit on the count.
                foreach (ITrainingChoise tr in res)
                {
                    _ActiveUsrGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                    col = 0;

                    double distance = tr.Distance;
                    double avSpeed = tr.AvSpeed;
                    if (um == "Mi")
                    {
                        distance *= 0.621371;
                        avSpeed *= 0.621371;
                    }
                    string distanceStr = $"{System.Math.Round(distance, 2)}";
                    string pace = GetFormattedMinute(tr.AvPace.ToString());
                    int index = pace.IndexOf(":", StringComparison.OrdinalIgnoreCase);
                    if (index >= 0)
                    {
                        pace = pace.Remove(index, 1).Insert(index, "'");
                        pace = pace.Insert(pace.Length, "\"");
                    }
                    else
                    {
                        pace = "";
                    }
                    string paceOrSpeed = pace;
                    if (trainingType == "Biking")
                    {
                        paceOrSpeed = $"{System.Math.Round(avSpeed, 0)}";
                    }
                    string dur = GetFormattedHour(tr.TotalTime.ToString());
                    if (dur.Length > 0)
                    {
                        if (dur[0] == '0')
                        {
                            dur = dur.Substring(1);
                        }
                    }

                    // Nickname
                    CustomLabel nicknameLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = tr.Nickname,
                        TextColor = Color.White,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                    };
                    // Every cell of a virtual row gets the tap recognizer. There is no server-id
                    // check and no greying by shared state here.
                    nicknameLabel.GestureRecognizers.Add(runIdTapGesture);

                    CustomLabel distanceLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = distanceStr,
                        TextColor = Color.White,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    distanceLabel.GestureRecognizers.Add(runIdTapGesture);

                    CustomLabel avPaceLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = paceOrSpeed,
                        TextColor = Color.White,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    avPaceLabel.GestureRecognizers.Add(runIdTapGesture);

                    CustomLabel durLabel = new CustomLabel
                    {
                        Name = tr.OidFromServer.ToString(),
                        Text = dur,
                        TextColor = Color.White,
                        FontSize = fontSize,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        BackgroundColor = Color.Black,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    durLabel.GestureRecognizers.Add(runIdTapGesture);

                    Label endLabel = new Label
                    {
                        Text = string.Empty,
                        BackgroundColor = Color.Black,
                    };

                    // Column order is nickname, distance, duration, then pace or speed, the same
                    // order as the virtual header.
                    _ActiveUsrGrid.Children.Add(nicknameLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(distanceLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(durLabel, col++, row);
                    _ActiveUsrGrid.Children.Add(avPaceLabel, col++, row);
                    row += 1;
                }
                sv.Content = _ActiveUsrGrid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetTrainingChoiseGridForVirtual()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Removes only space characters: "a b  c" becomes "abc". Tabs and newlines stay. null or
        /// empty input gives "".
        /// </summary>
        internal static string RemoveWhiteSpaces(string text)
        {
            try
            {
                string strWorking = string.Empty;
                if (string.IsNullOrEmpty(text))
                {
                    return strWorking;
                }
                // Splitting on single spaces with RemoveEmptyEntries drops runs of spaces, so "a b
                // c" gives "a", "b" and "c".
                string[] arr = text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (arr.Length == 0)
                {
                    // Reached only when the text is made up of spaces alone; Trim then gives "".
                    return text.Trim();
                }

                foreach (string arrVal in arr)
                {
                    // Trim also removes tabs and line breaks at the ends of each piece, so "a \tb"
                    // becomes "ab". Whitespace inside a piece stays.
                    strWorking = $"{strWorking}{arrVal.Trim()}";
                }
                return strWorking;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.RemoveWhiteSpaces()':{0}", ex.Message));
            }
        }

        internal static Button GetStopButton() //#PAGE
        {
            try
            {
                // A full-width, 50-high button at the bottom. Its text starts empty; UpdateButtons
                // in this class writes the pause or stop label.
                Button stopButton = new Button
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 50,
                    Text = string.Empty,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold,
                    BackgroundColor = Color.FromRgb(255, 0, 1)
                };
                return stopButton;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetStopButton()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the current selected training ID when the user clicks on it the training choise popup
        /// </summary>
        /// <param name="sender">Consumer </param>
        /// <param name="e">Unused</param>
        private static void RunIdButton_Clicked(object sender, EventArgs e) //#PAGE
        {
            try
            {
                // The handler is attached only to CustomLabel cells; any other sender is ignored.
                CustomLabel b = sender as CustomLabel;
                if (b == null)
                {
                    return;
                }
                // Name has to hold a number that parses to long. Only server-loaded rows get this
                // handler, and their Name is the server id.
                long _SelectedIdRun = long.Parse(b.Name);
                //Update label colors
                Grid myGrid = b.Parent as Grid;
                // The parent is the whole list grid, so both scans below walk every label of every
                // row loaded so far.
                if (myGrid != null)
                {
                    // The old highlight is cleared first, so only one row stays red.
                    DehighlightGrid(ref myGrid);
                    highlightGrid(ref myGrid, b.Name);
                }
                // The id is stored only after the recolouring. If the recolouring throws, the
                // previous id stays selected.
                SettingsHelper.SelectedTrainingId = _SelectedIdRun;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.RunIdButton_Clicked()':{0}", ex.Message));
            }
        }

        private static void DehighlightGrid(ref Grid grid) //#PAGE
        {
            try
            {
                // Restores OriginalColor on every label in the grid, not only on the row that was
                // highlighted.
                foreach (View txt in grid.Children)
                {
                    if (txt is CustomLabel)
                    {
                        CustomLabel customTxt = (CustomLabel)txt;
                        // Labels with black text are rows not loaded from the server. They are
                        // left black and never reset to OriginalColor.
                        if (customTxt.TextColor != Color.Black)
                        {
                            customTxt.TextColor = customTxt.OriginalColor;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'DehighlightGrid()':{0}", ex.Message));
            }
        }

        private static void highlightGrid(ref Grid grid, string name)
        {
            try
            {
                foreach (View txt in grid.Children)
                {
                    if (txt is CustomLabel)
                    {
                        CustomLabel customTxt = (CustomLabel)txt;
                        // Comparing by Name means rows that share an id are highlighted together.
                        if (customTxt.Name == name)
                        {
                            // Only the text turns red; backgrounds stay black.
                            customTxt.TextColor = Color.Red;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'highlightGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Converts a normalized distance from float to km format
        /// </summary>
        /// <param name="input">Input distance</param>
        /// <param name="decimals">The quantity of decimal wanted</param>
        /// <returns>km format as string E.g. ('4.50', '14.4', '123.4', '321.4')</returns>
        public static string GetFormattedKm(string input, string decimals = "N2", bool bikePage = false) //#PAGE
        {
            try
            {
                // Text that does not parse returns "" without throwing.
                string str = string.Empty;
                decimal dec;
                if (decimal.TryParse(input, out dec))
                {
                    if (bikePage == false)
                    {
                        if (dec < 100)
                        {
                            // decimals is a .NET numeric format string, N2 by default. N formats
                            // round, and add group separators in cultures that use them. For
                            // example 4.5 gives "4.50", which the padding below turns into
                            // "04.50".
                            str = dec.ToString(decimals);
                        }
                        else
                        {
                            // From 100 up, one decimal keeps the text at 5 characters, so "123.4"
                            // fits where "123.45" would not.
                            str = dec.ToString("N1"); //force to do not show third decimal
                        }
                        // Pads with zeros to at least five characters; longer strings are left
                        // whole.
                        str = str.PadLeft(5, '0');
                    }
                    else
                    {
                        // On the bike page there is no switch at 100. The value is padded with
                        // spaces to two characters, so a result of "7" from "N0" becomes " 7".
                        str = dec.ToString(decimals);
                        str = str.PadLeft(2, ' ');
                    }
                }
                return str;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedKm()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Keeps only the first decimal digit without rounding. For example 12.37 gives "12.3",
        /// padded to "012.3". A whole number such as 7 gets "0" as its decimal, so "007.0". On the
        /// bike page only the integer part is shown, space-padded to 3, so 12.37 gives " 12".
        /// </summary>
        public static string GetFormattedKmTeltalioManner(string input, bool bikePage = false) //#PAGE
        {
            try
            {
                string str = string.Empty;
                decimal dec;
                if (decimal.TryParse(input, out dec))
                {
                    // decimal.ToString() follows the current culture. The '.' split finds a
                    // fraction only when that culture uses '.'; otherwise dec2 stays "0".
                    string[] arr = dec.ToString().Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    string dec2 = "0";
                    if (arr.Length > 1)
                        dec2 = arr[1].Substring(0, 1);
                    if (bikePage == false)
                    {
                        // Values of 100 or more already have more than five characters and are not
                        // cut, so 123.45 gives "123.4".
                        str = string.Format("{0}.{1}", arr[0], dec2);
                        str = str.PadLeft(5, '0');
                    }
                    else
                    {
                        str = string.Format("{0}", arr[0]);
                        str = str.PadLeft(3, ' ');
                    }
                }
                return str;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedKmTeltalioManner()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Turns a pace in decimal minutes into "mm:ss". For example 5.5 gives "5.50", then
        /// 60*50/100 = 30, so the result is "05:30". The input has to be a string that
        /// decimal.TryParse accepts. If it does not parse, the input comes back unchanged, only
        /// left-padded with '0' to 5 characters.
        /// </summary>
        public static string GetFormattedMinute(string input) //#PAGE
        {
            try
            {
                decimal dec;
                // Marks values under one minute, whose digits after the point are already seconds
                // once scaled below.
                bool inf1 = false;
                if (decimal.TryParse(input, out dec))
                {
                    // Values under one minute take their own path. For example 0.5 becomes
                    // 0.5*60/100 = 0.30, so "0.30". Later the digits after the point are kept as
                    // they are, which gives "00:30" (30 seconds) and not 60*30/100.
                    if (dec < 1)
                    {
                        // Negative values also take this path: -2 becomes -1.2 and ends as
                        // "-1:20".
                        inf1 = true;
                        dec *= 60;
                        dec /= 100;
                    }
                    // N2 rounds to two decimals before the seconds conversion, so 5.555 becomes
                    // "5.56", and 60 * 56 / 100 = 33 gives "05:33".
                    input = dec.ToString("N2");
                    // The split looks for '.', so the seconds conversion only runs when the
                    // current culture writes '.' as the decimal separator in N2 output.
                    if (input.IndexOf(".", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string[] arr = input.Split('.');
                        if (arr.Length > 1)
                        {
                            // Converts hundredths of a minute into seconds with integer division.
                            // For example ".75" gives 60*75/100 = 45, and ".05" gives 3, padded to
                            // "03".
                            string ot = (60 * int.Parse(arr[1]) / 100).ToString().PadLeft(2, '0');
                            if (inf1 == true)
                            {
                                ot = arr[1].PadLeft(2, '0');
                            }
                            input = string.Format("{0}.{1}", arr[0], ot);
                        }
                    }
                    // Whole numbers also end up here: 5 gives "5.00", the seconds step yields
                    // "00", and the result is "5:00", padded below to "05:00".
                    input = input.Replace('.', ':');
                }
                // Pads to at least 5 characters so single-digit minutes line up, for example
                // "5:30" becomes "05:30". Longer values are not cut.
                return input.PadLeft(5, '0');
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedMinute()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Formats seconds as "h:mm:ss", with hours not padded. For example 3725 gives hour 1,
        /// minute 62-60 = 2, seconds 5, so "1:02:05". Text that does not parse gives "0:00:00".
        /// </summary>
        public static string GetFormattedDuration(string duration) //#PAGE
        {
            try
            {
                float dur = 0;
                string res = string.Empty;
                if (!float.TryParse(duration, out dur))
                {
                    res = "0:00:00";
                }
                else
                {
                    // The cast truncates, so 3599.9 seconds is still hour 0.
                    int hour = (int)(dur / 3600);
                    int minute = 0;
                    if (hour < 1)
                    {
                        // Under one hour the whole minutes are the minutes, so 125 s gives 2.
                        minute = (int)(dur / 60);
                    }
                    else
                    {
                        // Total whole minutes. The next step takes out the minutes already counted
                        // as hours. For example 7322 s gives 122 minutes, and 122 - 120 = 2.
                        minute = ((int)dur) / 60;
                        // Once hour is at least 1 the total is at least 60 minutes, so this
                        // subtraction always runs in this branch.
                        if (minute > 59)
                            minute -= (60 * hour);
                    }
                    // The float modulo keeps the seconds within the current minute. For example
                    // 125 gives 5.
                    int seconds = (int)(dur % 60);
                    // PadLeft(1) on the hour never changes it, so the hour has as many digits as
                    // it needs.
                    res = string.Format("{0}:{1}:{2}", hour.ToString().PadLeft(1, '0'), minute.ToString().PadLeft(2, '0'), seconds.ToString().PadLeft(2, '0'));
                }
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedDuration()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Same split as GetFormattedDuration, but it shows only "hh:mm" and drops the seconds. For
        /// example 3725 gives "01:02" and 125 gives "00:02". Text that does not parse gives
        /// "00:00".
        /// </summary>
        public static string GetFormattedHour(string seconds) //#PAGE
        {
            try
            {
                float dur = 0;
                string res = string.Empty;
                if (!float.TryParse(seconds, out dur))
                {
                    res = "00:00";
                }
                else
                {
                    // The split is the same as in GetFormattedDuration, but hours are padded to
                    // two digits here.
                    int hour = (int)(dur / 3600);
                    int minute = 0;
                    if (hour < 1)
                    {
                        minute = (int)(dur / 60);
                    }
                    else
                    {
                        minute = ((int)dur) / 60;
                        if (minute > 59)
                            minute -= (60 * hour);
                    }
                    // Seconds are dropped, not rounded, so 3719 s still shows "01:01".
                    res = string.Format("{0}:{1}", hour.ToString().PadLeft(2, '0'), minute.ToString().PadLeft(2, '0'));
                }
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedHour()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Decimal hours with one decimal for the bike display. For example 5400 s gives 1.5, so
        /// "1.5". Anything under one minute returns "0.0" without dividing.
        /// </summary>
        public static string GetFormattedHourForBikePage(double seconds) //#PAGE
        {
            try
            {
                string res = "0.0";
                if (seconds < 60)
                {
                    return res;
                }
                double hour = seconds / 60.0 / 60.0;
                // F1 rounds to one decimal, so 4000 s, about 1.11 h, shows as "1.1".
                res = hour.ToString("F1");
                return res;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetFormattedHourForBikePage()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Refreshs the current map
        /// </summary>
        /// <param name="map">Map</param>
        /// <param name="currentPosition">Current position for the user</param>
        /// <param name="_CircleA">Circle marker A</param>
        /// <param name="_CircleB">Circle marker B</param>
        /// <param name="_ZoomMyPosition">Zoom on map</param>
        public static void RefreshMap(Map map, Position currentPosition, Position circleBPosition, Circle _CircleA, Circle _CircleB = null, bool _ZoomMyPosition = true, int _ZoomRadius = 1, bool switchCircle = false, bool showingGhost = false) //#PAGE
        {
            try
            {
                // Returns before touching the circles or the camera while minimized, the same rule
                // UpdateLabel follows.
                if (SettingsHelper.IsMinimized == true)
                {
                    return;
                }
                // Both strokes are reset to 2 on each call; the ghost branch may thicken them
                // again.
                if (_CircleA != null)
                {
                    _CircleA.StrokeWidth = 2;
                }
                if (_CircleB != null)
                {
                    _CircleB.StrokeWidth = 2;
                }

                // This overrides the argument, so only showingGhost selects the fit-both-positions
                // branch.
                _ZoomMyPosition = true;
                if (_ZoomMyPosition == false || showingGhost == true)
                {
                    if (_CircleA != null)
                    {
                        _CircleA.StrokeColor = Color.Red;
                    }
                    if (_CircleB != null)
                    {
                        _CircleB.StrokeColor = Color.Black;
                    }
                    {
                        // Fits both positions in view. If the camera ends up below zoom 19, the
                        // circles are thickened to 8 so they stay visible.
                        map.MoveToRegion(MapSpan.FromPositions(new List<Position> { currentPosition, circleBPosition }), true);
                        if (map.CameraPosition.Zoom < 19)
                        {
                            if (_CircleA != null)
                            {
                                _CircleA.StrokeWidth = 8;
                                _CircleA.StrokeColor = Color.Red;
                            }
                            if (_CircleB != null)
                            {
                                _CircleB.StrokeWidth = 8;
                                _CircleB.StrokeColor = Color.Black;
                            }
                        }
                    }
                }
                else
                {
                    if (_CircleA != null)
                    {
                        _CircleA.StrokeColor = Color.Red;
                    }
                    if (_CircleB != null)
                    {
                        _CircleB.StrokeColor = Color.Black;
                    }
                    // Above a radius of 22 m only the colours are set again. Otherwise the strokes
                    // stay at 2.
                    if (_ZoomRadius > 22)
                    {
                        if (_CircleA != null)
                        {
                            _CircleA.StrokeColor = Color.Red;
                        }
                        if (_CircleB != null)
                        {
                            _CircleB.StrokeColor = Color.Black;
                        }
                    }
                    else
                    {
                        if (_CircleA != null)
                        {
                            _CircleA.StrokeWidth = 2;
                        }
                        if (_CircleB != null)
                        {
                            _CircleB.StrokeWidth = 2;
                        }
                    }

                    Position posToCenter = currentPosition;
                    // switchCircle centres on circle B and not on the user.
                    if (switchCircle == true)
                    {
                        posToCenter = circleBPosition;
                    }
                    // Centres a region with a radius of _ZoomRadius metres, 1 by default, on the
                    // chosen point, with animation.
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(posToCenter, Distance.FromMeters(_ZoomRadius)), true);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.RefreshMap()':{0}", ex.Message));
            }
        }

        //	Formattare 	kcal info pace page e info pace popup
        //Decimali 0
        //L’arrotondamento non è necessario
        internal static string GetFormattedKcal(double kcal)//#PAGE
        {
            // F0 rounds to a whole number, so 325.6 gives "326". On failure the error is logged
            // and "0" is returned.
            string myKcal = "0";
            try
            {
                myKcal = kcal.ToString("F0");
                return myKcal;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(string.Format("Error in 'LayoutHelper.GetFormattedKcal()':{0}", ex.Message));
                return myKcal;
            }
        }

        /// <summary>
        /// Gets a label with the distance
        /// </summary>
        /// <param name="distance">Distance</param>
        /// <returns>Label</returns>
        public static Label GetKmLabel(string distance) //#PAGE
        {
            try
            {
                // Each visible tick is followed by um, so lines read like "40 km". double.Parse
                // below uses the current culture.
                string um = DatabaseHelper.GetUm();
                Label lbl = new Label();
                lbl.TextColor = Color.White;
                lbl.VerticalTextAlignment = TextAlignment.Center;
                lbl.FontSize = 16;

                // double.Parse uses the current culture and throws on text it cannot parse. That
                // exception is wrapped below.
                double totalDistance = double.Parse(distance);
                totalDistance = System.Math.Round(totalDistance, 2);
                // When the total is under 5, the step rounds to 0. The loop would then never
                // advance, so the else branch shows just the total. For example 4 gives a single
                // "4 km" line.
                double div = System.Math.Round(totalDistance / _DividendForKmLabel, 0);
                List<string> text = new List<string>();
                // A total of exactly 5 also gives 0 here, because Math.Round sends 0.5 to the even
                // value 0. A total of 15 gives a step of 2.
                if (div > 0)
                {
                    // Stops before the total, so the total itself never appears as a tick when the
                    // step is positive.
                    for (double i = div; i < totalDistance; i += div)
                    {
                        text.Add(i.ToString());
                    }
                }
                else
                {
                    text.Add(totalDistance.ToString());
                }
                StringBuilder sb = new StringBuilder();
                // Walks the ticks from highest to lowest, so the largest distance is at the top.
                // For 42.2 the ticks are 4 to 40. Indices 9, 8, 6, 4, 2 and 0 are shown (40, 36,
                // 28, 20, 12, 4), and the odd indices between them become empty lines.
                for (int i = text.Count - 1; i >= 0; i--)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\n");
                    }
                    // Rows that are skipped still add a line break, so the ticks keep their
                    // vertical spacing.
                    if (i == 0 || i == text.Count - 1 || i % 2 == 0)
                    {
                        sb.Append(text[i] + " " + um);
                    }
                    else
                    {
                        sb.Append("");
                    }
                }
                lbl.Text = sb.ToString();

                return lbl;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetKmLabel()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Calculates average training pace optimized for fastest speed training list.
        /// To keep a distance as previous way.
        /// </summary>
        /// <param name="_MyTrainingId">Training id</param>
        /// <param name="distance">Training distance</param>
        /// <param name="duration">Training duration</param>
        /// <returns>Average of pace</returns>
        internal static string GetAvgPaceA(long _MyTrainingId, double distance, int duration, ref double currentAvgPace)
        {
            try
            {
                if (distance <= 0)
                {
                    return string.Empty;
                }
                //let's estimate 2 decimals
                double dPace = System.Math.Round(Convert.ToDouble(duration) / 60 / (distance), 2);
                // The rounded pace goes back through the ref parameter before formatting, so the
                // caller gets both the number and the text.
                currentAvgPace = dPace;
                return LayoutHelper.GetFormattedMinute(dPace.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetAvgPaceA()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Calculates average training pace
        /// </summary>
        /// <param name="myTraining">Current training</param>
        /// <param name="challangerTR">Challenger training</param>
        /// <param name="duration">Training duration</param>
        /// <returns>Average of pace</returns>
        internal static string GetAvgPaceB(Training myTraining, Training challangerTR, double challengerDistance, int duration)
        {
            try
            {
                if (challengerDistance <= 0)
                {
                    return string.Empty;
                }
                if (myTraining == null)
                {
                    return string.Empty;
                }
                // Durations are turned into minutes, and the pace is the user's minutes over the
                // opponent's distance. For example 1800 s over 6 gives 30 / 6 = 5, shown as
                // "05:00". challangerTR must not be null, because its Duration is read directly.
                double myDuration = Convert.ToDouble(duration) / 60;
                string myDurationStr = myDuration.ToString();
                // Gives a pace only when the opponent's recorded duration is at least the user's.
                // Otherwise it returns empty.
                if ((Convert.ToDouble(challangerTR.Duration) / 60) >= myDuration)
                {
                    return LayoutHelper.GetFormattedMinute(System.Math.Round(double.Parse(myDurationStr) / challengerDistance, 2).ToString());
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetAvgPaceA()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Calculates average training pace
        /// </summary>
        /// <param name="duration">Training duration</param>
        /// <param name="distance">Traning distance</param>
        internal static string GetReportAvgPace(long _MyTrainingId, double distance, double duration) //#PAGE
        {
            try
            {
                if (distance <= 0)
                {
                    return string.Empty;
                }
                // The training is loaded only to confirm that it exists locally; none of its
                // fields are read.
                Training myTr = DatabaseHelper.GetTrainingByLocalId(_MyTrainingId);
                if (myTr == null)
                {
                    return string.Empty;
                }
                // Same formula as GetAvgPaceA. Negative results are clamped to 0. Empty when
                // distance <= 0 or the local training is missing.
                double myDuration = duration / 60;
                string myDurationStr = myDuration.ToString();
                // For example 3000 s over a distance of 10 gives 50 / 10 = 5, shown as "05:00".
                double myPaceAsDouble = System.Math.Round(double.Parse(myDurationStr) / distance, 2);
                if (myPaceAsDouble < 0)
                {
                    myPaceAsDouble = 0;
                }
                return LayoutHelper.GetFormattedMinute(myPaceAsDouble.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetAvgPaceA()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets a checkbox
        /// </summary>
        /// <param name="label">Label for the checkbox</param>
        /// <param name="stateIsChecked">True for a checked checkbox, false for an unchecked one</param>
        /// <param name="width">Checkbox's width</param>
        /// <returns>Checkbox</returns>
        public static Button GetCheckBox(string label, bool stateIsChecked, int width)  //#PAGE
        {
            try
            {
                string checkedPath = "checkbox_Checked.png";
                if (stateIsChecked == false)
                {
                    checkedPath = "checkbox_Unchecked.png";
                }
                Button checkbox = new Button { BackgroundColor = Color.White, Image = checkedPath };
                checkbox.HorizontalOptions = LayoutOptions.Center;
                checkbox.VerticalOptions = LayoutOptions.Center;
                checkbox.WidthRequest = width;
                checkbox.Text = label;
                // This second BackgroundColor assignment replaces the white set in the
                // initializer.
                checkbox.BackgroundColor = Color.FromRgb(33, 32, 32);
                checkbox.TextColor = Color.FromRgb(161, 161, 161);
                // The toggle handler is subscribed first, so handlers that the caller adds later
                // see the state after the toggle.
                checkbox.Clicked += CheckBox_Clicked;
                return checkbox;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetCheckBox()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Update the checkbox image to be checked or unchecked
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Unused</param>
        private static void CheckBox_Clicked(object sender, EventArgs e) //#PAGE
        {
            try
            {
                Button checkbox = sender as Button;
                if (checkbox == null)
                {
                    return;
                }
                // Checked state is stored only in the image file name. "Unchecked" in the name
                // means false, and any other name means true. GetCheckboxState and
                // SetCheckboxState must use the same file names.
                if (checkbox.Image.File.Contains("Unchecked") == true)
                {
                    checkbox.Image = "checkbox_Checked.png";
                }
                else
                {
                    checkbox.Image = "checkbox_Unchecked.png";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.CheckBox_Clicked()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Return a checkbox state
        /// </summary>
        /// <param name="checkbox">Checkbox</param>
        /// <returns>True for a checked checkbox, false for an unchecked one</returns>
        internal static bool GetCheckboxState(Button checkbox) //#PAGE
        {
            try
            {

                bool isChecked = true;
                // The state comes from the file name only, so the button must have a file image,
                // as GetCheckBox and SetCheckboxState set.
                if (checkbox.Image.File.Contains("Unchecked") == true)
                {
                    isChecked = false;
                }

                return isChecked;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetCheckboxState()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Sets the specific checkbox's state
        /// </summary>
        /// <param name="checkbox">Checkbox</param>
        /// <param name="state">True for a checked checkbox, false for an unchecked one</param>
        internal static void SetCheckboxState(ref Button checkbox, bool state) //#PAGE
        {
            try
            {
                if (state == true)
                {
                    checkbox.Image = "checkbox_Checked.png";
                }
                else
                {
                    checkbox.Image = "checkbox_Unchecked.png";
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.SetCheckboxState()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Gets grid for training report
        /// </summary>
        /// <param name="trainingId">Current training Id</param>
        /// <returns>Grid with all training informations</returns>
        internal static View GetReportResumeGrid(long trainingId, List<TrainingPoint> myPoints, List<TrainingPoint> chgPoints) //#PAGE
        {
            try
            {
                // Returns null when the local training is missing, so callers have to handle a
                // null view.
                Training myTr = DatabaseHelper.GetTrainingByLocalId(trainingId);
                if (myTr == null)
                {
                    return null;
                }
                string um = DatabaseHelper.GetUm();
                Training chgTr = null;
                // The opponent training is looked up by server id, and only when ChallengerWith is
                // positive.
                if (myTr.ChallengerWith > 0)
                {
                    chgTr = DatabaseHelper.GetTrainingByServerId(myTr.ChallengerWith);
                }
                // Distances are converted for display. Pace is worked out from the converted
                // values, while speed is fetched using the km distance and converted afterwards.
                double myDist = myTr.MyDistance;
                double oppoDist = myTr.OppoDistance;
                if (um == "Mi")
                {
                    myDist *= 0.621371;
                    oppoDist *= 0.621371;
                }
                string myPace = GetReportAvgPace(trainingId, myDist, myTr.Duration);

                string mySpeed = TrainingHelper.GetAvgSpeed(trainingId, myTr.MyDistance);
                if (um == "Mi" && !string.IsNullOrEmpty(mySpeed))
                {
                    // The speed is converted and rounded to one decimal, so 12 km/h gives 7.5 mi/h
                    // (12 * 0.621371 = 7.46).
                    mySpeed = System.Math.Round((double.Parse(mySpeed) * 0.621371), 1).ToString();
                }
                string chgPace = string.Empty;
                string chgSpeed = string.Empty;
                if (chgTr != null)
                {
                    // The opponent's pace and speed use the distance the opponent reached during
                    // this same session (OppoDistance) over the user's duration.
                    chgPace = GetReportAvgPace(chgTr.Id, oppoDist, myTr.Duration);
                    chgSpeed = TrainingHelper.GetAvgSpeed(chgTr.Id, myTr.OppoDistance);
                    if (um == "Mi" && !string.IsNullOrEmpty(chgSpeed))
                    {
                        chgSpeed = System.Math.Round((double.Parse(chgSpeed) * 0.621371), 1).ToString();
                    }
                }
                // Every label in the grid asks for width 150, the same as the fixed first column.
                int width = 150;

                // Column 0 (150 wide) holds the captions, column 1 the user's values and column 2
                // the opponent's. The two value columns share the rest of the width 60 to 100.
                // Only the first row has a declared height.
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = 5,
                    ColumnSpacing = 0,
                    RowSpacing = 2.0,
                    BackgroundColor = Color.Black,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(150, GridUnitType.Absolute) },
                        new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) },
                    }
                };
                Color col = Color.White;
                string headerNameA = $"{Resources.AppResources.DistanceLabel} ({um})";
                // Row 0 holds the headers, "A" over the user and "B" over the opponent. Rows 1 to
                // 10 hold the captions in column 0, and the value cells below are placed by these
                // same row numbers.
                Label lblTitle = CreateLabel("A\n" + Resources.AppResources.ReportLabelYou, width, col);
                lblTitle.FontSize = 12;
                int row = 0;
                grid.Children.Add(lblTitle, 1, row++);
                lblTitle = CreateLabel(headerNameA, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel($"{Resources.AppResources.ReportLabelTime} (h:mm:ss)", width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel($"{Resources.AppResources.ReportLabelAvgPace}(min/{um})", width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel($"{Resources.AppResources.ReportLabelAvgSpeed}({um}h)", width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel(Resources.AppResources.AltitudeStart, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel(Resources.AppResources.AltitudeEnd, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel(Resources.AppResources.TotalAltitudeDiff, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel(Resources.AppResources.MaxAltitudeDiff, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel(Resources.AppResources.MaxSlope, width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);
                lblTitle = CreateLabel($"{Resources.AppResources.AvgPowerSocialShare} (W)", width, Color.White);
                lblTitle.FontSize = 12;
                grid.Children.Add(lblTitle, 0, row++);

                //Display chgTr values
                if (chgTr != null)
                {
                    // header2 keeps the generic opponent caption when neither the setting nor the
                    // stored user gives a name.
                    string header2 = Resources.AppResources.ReportLabelOppo;
                    // "---" counts as no nickname, and then the nickname is taken from the stored
                    // user.
                    if (!string.IsNullOrEmpty(SettingsHelper.OpponentNickname) && SettingsHelper.OpponentNickname != "---")
                    {
                        header2 = SettingsHelper.OpponentNickname.ToUpper();
                    }
                    else
                    {
                        User usr = DatabaseHelper.GetUserById(chgTr.UserId);
                        if (usr != null)
                        {
                            header2 = usr.Nickname.ToUpper();
                        }
                    }
                    // Adds the opponent training's start date in the current culture's short date
                    // format.
                    header2 = $"B\n{header2} ({chgTr.StartOn.ToString("d")})";
                    double chgAltB = System.Math.Round(TrainingHelper.GetFirstAltitude(chgPoints), 0);
                    // The end altitude, and from it the total difference, use OppoDistance as the
                    // cut-off.
                    double chgAltF = System.Math.Round(TrainingHelper.GetLastAltitude(chgPoints, myTr.OppoDistance), 0);
                    double chgAltTot = chgAltF - chgAltB;
                    grid.Children.Add(CreateLabel(header2, width, col), 2, 0);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(oppoDist, 2)}", width, Color.White), 2, 1);
                    // This cell shows myTr.Duration, the same value as the user's time cell.
                    grid.Children.Add(CreateLabel($"{GetFormattedDuration(myTr.Duration.ToString())}", width, Color.White), 2, 2);
                    grid.Children.Add(CreateLabel(chgPace, width, Color.White), 2, 3);
                    grid.Children.Add(CreateLabel(chgSpeed, width, Color.White), 2, 4);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(chgAltB, 0)}", width, Color.White), 2, 5);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(chgAltF, 0)}", width, Color.White), 2, 6);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(chgAltTot, 0)}", width, Color.White), 2, 7);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetMaxDiffAltitude(chgPoints, myTr.OppoDistance), 0)}", width, Color.White), 2, 8);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetMaxSlope(chgPoints, myTr.OppoDistance), 1)}", width, Color.White), 2, 9);
                    grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetAvgPower(chgPoints), 1)}", width, Color.White), 2, 10);
                }

                // The user's side uses MyDistance in km as the cut-off, also when the display is
                // in miles.
                double altB = System.Math.Round(TrainingHelper.GetFirstAltitude(myPoints), 0);
                double altF = System.Math.Round(TrainingHelper.GetLastAltitude(myPoints, myTr.MyDistance), 0);
                double altTot = altF - altB;

                grid.Children.Add(CreateLabel($"{System.Math.Round(myDist, 2)}", width, Color.White), 1, 1);
                grid.Children.Add(CreateLabel($"{GetFormattedDuration(myTr.Duration.ToString())}", width, Color.White), 1, 2);
                grid.Children.Add(CreateLabel(myPace, width, Color.White), 1, 3);
                grid.Children.Add(CreateLabel(mySpeed, width, Color.White), 1, 4);
                grid.Children.Add(CreateLabel($"{System.Math.Round(altB, 0)}", width, Color.White), 1, 5);
                grid.Children.Add(CreateLabel($"{System.Math.Round(altF, 0)}", width, Color.White), 1, 6);
                grid.Children.Add(CreateLabel($"{System.Math.Round(altTot, 0)}", width, Color.White), 1, 7);
                grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetMaxDiffAltitude(myPoints, myTr.MyDistance), 0)}", width, Color.White), 1, 8);
                grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetMaxSlope(myPoints, myTr.MyDistance), 1)}", width, Color.White), 1, 9);
                grid.Children.Add(CreateLabel($"{System.Math.Round(TrainingHelper.GetAvgPower(myPoints), 1)}", width, Color.White), 1, 10);

                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetReportResumeGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Text and icon change only when the text differs, so repeated calls leave the icon alone.
        /// </summary>
        internal static void UpdateButtons(ref Button _StopButton, ref Image _StartStopIcon, bool _TrainingIsStarted)  //#PAGE
        {
            if (SettingsHelper.IsMinimized == true)
            {
                return;
            }

            if (_TrainingIsStarted == true)
            {
                if (_StopButton.Text != Resources.AppResources.PauseActivityLabel)
                {
                    _StopButton.Text = Resources.AppResources.PauseActivityLabel;
                    _StartStopIcon.Source = "iconPause.png";
                }
            }
            else
            {
                if (_StopButton.Text != Resources.AppResources.StopButtonText)
                {
                    _StopButton.Text = Resources.AppResources.StopButtonText;
                    _StartStopIcon.Source = "icon1.png";
                }
            }
        }

        /// <summary>
        /// A tie counts as a win, because MyDistance &gt;= OppoDistance. chgTr is not read.
        /// </summary>
        internal static View GetWinnerBox(Training myTr, Training chgTr)  //#PAGE
        {
            try
            {
                // headerName is the winner or loser resource text, and the background stays
                // transparent.
                string headerName = string.Empty;
                Color bg = Color.Transparent;
                if (myTr.MyDistance >= myTr.OppoDistance)
                {
                    headerName = Resources.AppResources.LabelWinner;
                }
                else
                {
                    headerName = Resources.AppResources.LabelLoser;
                }
                return new Label
                {
                    WidthRequest = 300,
                    HeightRequest = 50,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Text = headerName,
                    BackgroundColor = bg,
                    TextColor = Color.White,
                    FontAttributes = FontAttributes.Bold
                };
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetWinnerBox()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Builds one row per distance step for the whole training. A step is 1 km, or 1 mile when
        /// the unit is "Mi". The step size comes from the "ReportDistanceFrequency" setting, and
        /// missing or non-positive values fall back to 1.
        /// </summary>
        internal static ScrollView GetReportDistanceGrid(Training myTr, Training chgTr) //#PAGE
        {
            try
            {
                // The winner flag is computed even for a solo run, but the colours use it only
                // when chgTr is set.
                bool amIWinner = TrainingHelper.AmIWinner(myTr, chgTr);
                Color leftLabelColor = Color.White;
                Color rightLabelColor = Color.White;
                // Colours are set only when there is an opponent: the winner's side is green and
                // the loser's side red. A solo run stays white.
                if (chgTr != null)
                {
                    if (amIWinner == true)
                    {
                        leftLabelColor = Color.Green;
                        rightLabelColor = Color.Red;
                    }
                    else
                    {
                        leftLabelColor = Color.Red;
                        rightLabelColor = Color.Green;
                    }
                }
                // 175 is the WidthRequest for the value cells; the km cell asks for 100.
                int width = 175;
                int VALUE_FILTER = 1;
                // If TryParse fails it sets VALUE_FILTER to 0, and the check below turns that into
                // 1.
                int.TryParse(DatabaseHelper.GetSetting("ReportDistanceFrequency"), out VALUE_FILTER);
                if (VALUE_FILTER <= 0)
                {
                    VALUE_FILTER = 1;
                }

                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 1.0,
                    BackgroundColor = Color.White,
                };

                string um = DatabaseHelper.GetUm();
                double myDist = myTr.MyDistance;
                if (um == "Mi")
                {
                    myDist *= 0.621371;
                }
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even. For
                // example 5.5 gives 6 and 4.5 gives 4.
                int maxDist = System.Convert.ToInt32(myDist);

                int row = 0;
                for (int distIndex = 1; distIndex <= maxDist; distIndex++)
                {
                    int currDistIndex = distIndex;
                    if (um == "Mi")
                    {
                        // Lookups work in kilometres, so a mile mark is mapped to the nearest
                        // whole km. For example 3 mi gives round(4.83) = 5.
                        currDistIndex = System.Convert.ToInt32(currDistIndex / 0.621371);
                    }
                    string kmStr = $"{um} {distIndex.ToString()}";
                    // Speed for the km mark comes from TrainingHelper and is converted for
                    // display, rounded to two decimals.
                    double myAvgSpeed = System.Math.Round(TrainingHelper.GetAvgSpeed(myTr.Id, currDistIndex), 2);
                    if (um == "Mi")
                    {
                        myAvgSpeed = System.Math.Round(myAvgSpeed * 0.621371, 2);
                    }
                    // The speed, converted or not, is passed to GetAvgPace together with the km
                    // mark.
                    double myAvgPace = System.Math.Round(TrainingHelper.GetAvgPace(myTr.Id, currDistIndex, myAvgSpeed), 2);
                    double chgAvgSpeed = 0;
                    double chgAvgPace = 0;
                    if (chgTr != null)
                    {
                        chgAvgSpeed = System.Math.Round(TrainingHelper.GetAvgSpeed(chgTr.Id, currDistIndex), 2);
                        if (um == "Mi")
                        {
                            chgAvgSpeed = System.Math.Round(chgAvgSpeed * 0.621371, 2);
                        }
                        chgAvgPace = System.Math.Round(TrainingHelper.GetAvgPace(chgTr.Id, currDistIndex, chgAvgSpeed), 2);
                    }
                    string avSpeedStr = myAvgSpeed.ToString();
                    string avPaceStr = GetFormattedMinute(myAvgPace.ToString());
                    int col = 0;
                    {
                        // Each row is 18 high and has five cells: the km label, user speed,
                        // opponent speed or a blank, user pace, then opponent pace or a blank.
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18, GridUnitType.Absolute) });
                        // Riga

                        //Km
                        Label label = CreateLabel(kmStr, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        grid.Children.Add(label, col++, row);
                        //speed
                        label = CreateLabel(avSpeedStr, width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        grid.Children.Add(label, col++, row);
                        if (chgTr != null)
                        {
                            label = CreateLabel(chgAvgSpeed.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            grid.Children.Add(label, col++, row);
                        }
                        else
                        {
                            // The blank cell keeps the cell count the same when there is no
                            // opponent.
                            Label lbl = CreateLabel("", width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            lbl.FontSize = 12;
                            grid.Children.Add(lbl, col++, row);
                        }

                        //pace min/km
                        label = CreateLabel(avPaceStr, width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        grid.Children.Add(label, col++, row);
                        if (chgTr != null)
                        {
                            label = CreateLabel(GetFormattedMinute(chgAvgPace.ToString()), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            grid.Children.Add(label, col++, row);
                        }
                        else
                        {
                            Label lbl = CreateLabel("", width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            lbl.FontSize = 12;
                            grid.Children.Add(lbl, col++, row);
                        }
                    }
                    row++;
                    // Together with distIndex++ this advances by VALUE_FILTER. For example with 5
                    // the marks are 1, 6, 11, and so on.
                    distIndex += (VALUE_FILTER - 1);
                }

                ScrollView sView = new ScrollView();
                sView.Content = grid;
                return sView;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetReportDistanceGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Paged version. It returns cells for report rows rowStartIndex to max and does not add
        /// them to a grid. Per-row values are computed for every earlier row as well, so the
        /// running totals hold the right value by the time the first shown row is reached.
        /// </summary>
        internal static List<ReportGridRow> GetReportDistanceGrid(Training myTr, Training chgTr, int rowStartIndex, int rowsToLoad, string um, Color leftLabelColor, Color rightLabelColor, int totalDistance, int ReportDistanceFreq, List<TrainingPoint> points, List<TrainingPoint> chgPoints, bool alone) //#PAGE
        {
            try
            {
                List<ReportGridRow> list = new List<ReportGridRow>();
                int width = 175;

                int row = 0;
                // Rows from rowStartIndex through max are returned, max included. For example a
                // start of 0 with 20 rows to load gives rows 0 to 20 when the training is long
                // enough.
                int max = rowStartIndex + rowsToLoad;

                // NaN means no row has been shown yet, so the first shown row reports an altitude
                // change of 0.
                double oldAltMy = double.NaN;
                double oldAltChg = double.NaN;
                double kmTimeTotMy = 0, kmTimeTotChg = 0;
                double myAvgPace = 0;
                double chgsAvgPace = 0;

                // Steps by ReportDistanceFreq, which must be positive; otherwise the loop never
                // moves forward.
                for (int distIndex = 1; distIndex <= totalDistance; distIndex += ReportDistanceFreq)
                {
                    int currDistIndex = distIndex;
                    if (um == "Mi")
                    {
                        currDistIndex = System.Convert.ToInt32(currDistIndex / 0.621371);
                    }
                    string kmStr = $"{um} {distIndex.ToString()}";
                    // This overload takes the point list and returns text, which double.Parse
                    // reads with the current culture; one decimal is kept.
                    double myAvgSpeed = System.Math.Round(double.Parse(TrainingHelper.GetAvgSpeed(points, currDistIndex)), 1);
                    if (um == "Mi")
                    {
                        myAvgSpeed = System.Math.Round(myAvgSpeed * 0.621371, 1);
                    }
                    // The pace from here goes to both the pace cell and the running time total
                    // below.
                    myAvgPace = System.Math.Round(TrainingHelper.GetAvgPace(myTr.Id, currDistIndex, myAvgSpeed), 2);
                    // Running time estimate: pace (min per unit) times step length. For example
                    // pace 5.0 with step 2 adds 10.0.
                    kmTimeTotMy += System.Math.Round(myAvgPace * ReportDistanceFreq, 1);

                    double chgAvgSpeed = 0;
                    chgsAvgPace = 0;
                    if (chgTr != null)
                    {
                        chgAvgSpeed = System.Math.Round(double.Parse(TrainingHelper.GetAvgSpeed(chgPoints, currDistIndex)), 1);
                        if (um == "Mi")
                        {
                            chgAvgSpeed = System.Math.Round(chgAvgSpeed * 0.621371, 1);
                        }
                        chgsAvgPace = System.Math.Round(TrainingHelper.GetAvgPace(chgTr.Id, currDistIndex, chgAvgSpeed), 2);
                        kmTimeTotChg += System.Math.Round((chgsAvgPace * ReportDistanceFreq), 1);
                    }

                    // Skipped rows still count up, so row stays the absolute report row index.
                    if (row < rowStartIndex)
                    {
                        row++;
                        continue;
                    }
                    if (row > max)
                    {
                        break;
                    }

                    // Altitude, slope and power are computed only for shown rows, while speed and
                    // pace above are computed for skipped rows as well.
                    double myAlt = System.Math.Round(TrainingHelper.GetAltitudeAtDistance(points, currDistIndex), 0);
                    double myEleDiffSlot = 0;
                    // Altitude change is counted from the previous shown row. The first shown row
                    // shows 0.
                    if (!double.IsNaN(oldAltMy))
                    {
                        myEleDiffSlot = System.Math.Round(myAlt - oldAltMy, 2);
                    }
                    oldAltMy = myAlt;

                    // The segment runs from the previous mark to this one and uses unit indices as
                    // given, not converted to km.
                    double myMaxSlopeSegment = TrainingHelper.GetMaxSlopeSegment(points, distIndex, distIndex - ReportDistanceFreq);

                    double chgAlt = 0;
                    double chgEleDiffSlot = 0;
                    double chgMaxSlopeSegment = 0;
                    if (chgTr != null)
                    {
                        chgAlt = System.Math.Round(TrainingHelper.GetAltitudeAtDistance(chgPoints, currDistIndex), 0);
                        if (!double.IsNaN(oldAltChg))
                        {
                            chgEleDiffSlot = System.Math.Round(chgAlt - oldAltChg, 2);
                        }
                        oldAltChg = chgAlt;
                        chgMaxSlopeSegment = TrainingHelper.GetMaxSlopeSegment(chgPoints, distIndex, distIndex - ReportDistanceFreq);
                    }

                    string avSpeedStr = myAvgSpeed.ToString();
                    string avPaceStr = GetFormattedMinute(myAvgPace.ToString());

                    {
                        // Riga
                        //Km
                        int colToIns = 0;
                        // Cells are returned with their column and absolute row, and the caller
                        // places them. With an opponent each value has an A cell followed by a B
                        // cell, 13 cells per row; alone there are 7.
                        Label label = CreateLabel(kmStr, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        //speed
                        label = CreateLabel(avSpeedStr, width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });

                        //AvgSpeedB
                        if (chgTr != null)
                        {
                            label = CreateLabel(chgAvgSpeed.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }
                        //Avg pace A
                        label = CreateLabel(avPaceStr, width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        if (chgTr != null)
                        {
                            //Avg pace B
                            label = CreateLabel(GetFormattedMinute(chgsAvgPace.ToString()), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }

                        //Altitudine
                        label = CreateLabel(myAlt.ToString(), width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        if (chgTr != null)
                        {
                            label = CreateLabel(chgAlt.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }
                        //Alt D+ D-
                        label = CreateLabel(myEleDiffSlot.ToString(), width, leftLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        if (chgTr != null)
                        {
                            label = CreateLabel(chgEleDiffSlot.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }
                        //Pendenza
                        label = CreateLabel(myMaxSlopeSegment.ToString(), width, leftLabelColor, Color.Black);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        if (chgTr != null)
                        {
                            label = CreateLabel(chgMaxSlopeSegment.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }
                        //Avg Power
                        int distForPower = distIndex - ReportDistanceFreq;
                        // distForPower is the previous mark, so power covers the segment up to
                        // this mark. For example with miles and a step of 1, mark 3 gives 2 mi,
                        // converted to round(3.22) = 3 km, up to round(4.83) = 5 km.
                        if (um == "Mi")
                        {
                            distForPower = System.Convert.ToInt32(distForPower / 0.621371);
                        }
                        double avgPowerPerStepMy = System.Math.Round(TrainingHelper.GetAvgPowerPerStep(points, distForPower, currDistIndex), 2);
                        // Opponent power is computed even without an opponent, but it is only
                        // shown when chgTr is not null.
                        double avgPowerPerStepChg = System.Math.Round(TrainingHelper.GetAvgPowerPerStep(chgPoints, distForPower, currDistIndex), 2);
                        label = CreateLabel(avgPowerPerStepMy.ToString(), width, leftLabelColor, Color.Black);
                        label.FontSize = 12;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        if (chgTr != null)
                        {
                            label = CreateLabel(avgPowerPerStepChg.ToString(), width, rightLabelColor, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                            label.FontSize = 12;
                            label.HorizontalTextAlignment = TextAlignment.Center;
                            list.Add(new ReportGridRow { View = label, Col = colToIns++, Row = row });
                        }
                    }

                    row += 1;
                }
                return list;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetReportDistanceGrid()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// Header for the paged distance report: 7 columns. With an opponent, the speed and later
        /// widths are doubled so each header spans the A and B pair of value cells.
        /// </summary>
        internal static Grid GetReportDistanceHeaderGrid(Training chgTr, int colWidth, int colWidthL, bool alone, int colDistanceWidth = 100)  //#PAGE 
        {
            try
            {
                int width = 175;
                ColumnDefinitionCollection coldef = new ColumnDefinitionCollection();
                // With an opponent each header spans an A and B pair of value cells, so the widths
                // are doubled, for example 72 becomes 144.
                if (alone == false)
                {
                    colWidth *= 2;
                    colWidthL *= 2;
                    coldef = new ColumnDefinitionCollection{
                            new ColumnDefinition { Width = new GridLength(colDistanceWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                            new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                        };
                }
                else
                {
                    // On a solo run the distance column is fixed at 70, and two columns get extra
                    // width: +10 and +60.
                    colDistanceWidth = 70;
                    coldef = new ColumnDefinitionCollection{
                        new ColumnDefinition { Width = new GridLength(colDistanceWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidth, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL + 10, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL + 60, GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL , GridUnitType.Absolute)},
                        new ColumnDefinition { Width = new GridLength(colWidthL, GridUnitType.Absolute)},
                    };
                }
                Grid grid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.White,
                    ColumnDefinitions = coldef,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) },
                    }
                };
                // um is read from the database here, not passed in, and appears only in the speed
                // and pace captions.
                string um = DatabaseHelper.GetUm();

                int col = 0;
                // Seven headers: distance, speed, pace, altitude, altitude difference, max slope
                // in percent and power, the same order as the cells from the paged
                // GetReportDistanceGrid.
                Label lbl = CreateLabel(Resources.AppResources.DistanceLabel, 100, Color.White, Color.Black);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.ReportLabelAvgSpeed}\n({um}h)", width, Color.White, Color.Black);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.ReportLabelAvgPace}\n(min/{um})", width, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.Altitude}\n(m)", width, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.TotalAltitudeDiffDetailReport}\n(m)", width, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.MaxAltitudePerc}\n(%)", width, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                lbl = CreateLabel($"{Resources.AppResources.AvgPowerSocialShare}\n(W)", width, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                lbl.FontSize = 12;
                lbl.FontAttributes = FontAttributes.Bold;
                lbl.HorizontalTextAlignment = TextAlignment.Center;
                grid.Children.Add(lbl, col++, 0);

                return grid;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.GetReportDistanceHeaderGrid()':{0}", ex.Message));
            }
        }

        internal static CustomEntry CreateCustomEntry(string name, int width, Keyboard keyboardType, Color bgColor, Color textColor) //#SearchPage
        {
            try
            {
                // Name is the caller's identifier for this entry; the other properties come
                // straight from the arguments.
                CustomEntry entry = new CustomEntry
                {
                    Name = name,
                    WidthRequest = width,
                    Keyboard = keyboardType,
                    BackgroundColor = bgColor,
                    TextColor = textColor
                };
                return entry;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.CreateCustomEntry()':{0}", ex.Message));
            }
        }

        internal static Switch CreateSwitch() //#SearchPage
        {
            try
            {
                return new Switch();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.CreateSwitch()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// The first item is selected when there is one, so the picker never opens empty.
        /// </summary>
        internal static CustomPicker CreateCustomPicker(string pickerName, List<string> items)  //#SearchPage
        {
            try
            {
                CustomPicker cPicker = new CustomPicker();
                cPicker.Name = pickerName;
                // Items are added in list order, so a selected index refers to the same position
                // in the caller's list.
                foreach (string item in items)
                {
                    cPicker.Items.Add(item);
                }
                if (cPicker.Items.Count > 0)
                {
                    cPicker.SelectedIndex = 0;
                }
                cPicker.HorizontalOptions = LayoutOptions.FillAndExpand;
                cPicker.BackgroundColor = Color.FromRgb(33, 32, 32);
                cPicker.TextColor = Color.FromRgb(161, 161, 161);
                return cPicker;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Error in 'LayoutHelper.CreateCustomPicker()':{0}", ex.Message));
            }
        }

        /// <summary>
        /// With isCancel, the dialog's cancel action pops a modal page, but only when more than one
        /// is on the stack, and then hides the dialog.
        /// </summary>
        public static void ShowLoading(bool isRunning = false, bool isCancel = false)
        {
            // isCancel matters only when isRunning is true; its callback runs when the dialog's
            // cancel action is used.
            if (isRunning)
            {
                if (isCancel == true)
                {
                    UserDialogs.Instance.Loading(Resources.AppResources.Loading, async () =>
                    {
                        if (Application.Current.MainPage.Navigation.ModalStack.Count > 1)
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        UserDialogs.Instance.Loading(Resources.AppResources.Loading).Hide();
                    });
                }
                else
                {
                    UserDialogs.Instance.Loading(Resources.AppResources.Loading);
                }
            }
            else
            {
                // Hiding calls Loading again and hides the dialog that call returns.
                UserDialogs.Instance.Loading(Resources.AppResources.Loading).Hide();
            }
        }

        /// <summary>
        /// Shows or hides loader
        /// </summary>
        /// <param name="loader">Custom loader</param>
        /// <param name="isRunning">Flag for displaying loader or not</param>
        public static void ShowProgress(ref LoaderPopupPage loader, bool isRunning) //#PAGE
        {
            // PushAsync is not awaited, so this returns before the popup is on screen. Hiding is
            // left to the loader's PopMe.
            if (isRunning)
            {
                PopupNavigation.PushAsync(loader, true);
            }
            else
            {
                loader.PopMe();
            }
        }

        public static string GetSkipText()
        {
            return Resources.AppResources.SkipVideo;
        }

        /// <summary>
        /// Draws a number as digit images across grid columns. It pads on the left with "ZeroOFF"
        /// images up to len characters, and len counts '.' and '-' too. For example "5.2" with len
        /// 4 gives ZeroOFF, 5, separator, 2.
        /// </summary>
        public static void UpdateNumberImageForBikePage(string number, int len, ref Grid grid, int width = 30)
        {
            // Trimming first keeps spaces at the ends out of the length count.
            number = number.Trim();
            List<CachedImage> list = new List<CachedImage>();
            // Padding images come before the digits, so the number ends up right-aligned in len
            // columns. Characters other than digits, '.' and '-' still count toward the length but
            // get no image, so "12,5" with len 5 gives one pad image and three digit images.
            if (number.Length < len)
            {
                int sum = len - number.Length;
                for (int i = 0; i < sum; i++)
                {
                    CachedImage img1 = LayoutHelper.GetLabelCachedImage("ZeroOFF.png", LayoutOptions.End, LayoutOptions.Start, width);
                    list.Add(img1);
                }
            }
            for (int i = 0; i < number.Length; i++)
            {
                // char.IsNumber also accepts non-ASCII numeric characters. int.Parse then throws
                // on those, which is why the 0–9 range is checked.
                if (char.IsNumber(number[i]))
                {
                    int n = int.Parse(number[i].ToString());
                    if (n >= 0 && n < 10)
                    {
                        string imageName = getStringNumber(n);
                        CachedImage img = LayoutHelper.GetLabelCachedImage(string.Format("{0}.png", imageName), LayoutOptions.End, LayoutOptions.Start, width);
                        list.Add(img);
                    }
                }
                else if (number[i] == '.')
                {
                    // The separator is 5 wide and centered horizontally, the minus sign is
                    // centered both ways, and digits sit at the bottom left of their cells.
                    CachedImage img = LayoutHelper.GetLabelCachedImage("DecimalSeparator.png", LayoutOptions.End, LayoutOptions.Center, 5);
                    list.Add(img);
                }
                else if (number[i] == '-')
                {
                    CachedImage img = LayoutHelper.GetLabelCachedImage("meno.png", LayoutOptions.Center, LayoutOptions.Center, width);
                    list.Add(img);
                }
            }

            // The grid is cleared first, so each update replaces the earlier digits. Columns are
            // added automatically as children are placed.
            grid.Children.Clear();
            int col = 0;
            foreach (CachedImage img in list)
            {
                grid.Children.Add(img, col++, 0);
            }
        }

        /// <summary>
        /// Maps a digit to its image file base name. Values with no case give "ZeroOFF".
        /// </summary>
        private static string getStringNumber(int number)
        {
            // Returns the base file name for a digit; UpdateNumberImageForBikePage adds ".png".
            string s = "ZeroOFF";
            switch (number)
            {
                case 0: s = "Zero"; break;
                case 1: s = "Uno"; break;
                case 2: s = "Due"; break;
                case 3: s = "Tre"; break;
                case 4: s = "Quattro"; break;
                case 5: s = "Cinque"; break;
                case 6: s = "Sei"; break;
                case 7: s = "Sette"; break;
                case 8: s = "Otto"; break;
                case 9: s = "Nove"; break;
                case 10: s = "Dieci"; break;
            }
            return s;
        }

        public static Grid GetNumberGrid()
        {
            // One 30-high row and no column definitions. Columns appear as
            // UpdateNumberImageForBikePage places images, with no spacing between the digits.
            Grid grid = new Grid();
            grid.Padding = 0;
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;
            grid.RowDefinitions = new RowDefinitionCollection{
                new RowDefinition{ Height=new GridLength(30, GridUnitType.Absolute)},
            };
            return grid;
        }
        #endregion
    }
}
