/*
 * Shows a picker of the logged-in user's trainings and, for the chosen one, summary figures plus a
 * paged table with one row per distance mark. The constructor reads the settings and the unit,
 * shows the first training and only then subscribes to picker changes. updateTrainingInfo fills
 * the summary labels and then calls updateTrainingStepsInfo, which builds trainingStepsPages and
 * _TablePagesCount. It then calls updateTrainingStepsTable, which draws the page at
 * _TablePageIndex into TrainingStepGrid. The Previous and Next handlers only move that index and
 * redraw. When the unit is "Mi", kilometre values are multiplied by 0.621371 and pace is divided
 * by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Challenger.UserTrainings
{
	public partial class UserPreviousTrainings : ContentPage
	{
        /// <summary>
        /// One table row. Every value is already formatted as text, so updateTrainingStepsTable
        /// only places the strings into labels.
        /// </summary>
        private class TrainingStep
        {
            public string Distance;
            public string AvgSpeed;
            public string AvgPower;
            public string Altitude;
            public string DiffInAltitude;
        }

        List<Training> _Trainings;
        /// <summary>
        /// Step between distance marks in the displayed unit. The constructor forces it to at least
        /// 1, so the row loop always advances.
        /// </summary>
        int _ReportDistanceFreq;

        /// <summary>
        /// Number of pages in trainingStepsPages. It is at least 1, including for a training that
        /// has no points.
        /// </summary>
        int _TablePagesCount;
        /// <summary>
        /// One-based page currently drawn. It is used as a key into trainingStepsPages.
        /// </summary>
        int _TablePageIndex = 1;
        const int _NumberOfTableRowsForPage = 10;

        /// <summary>
        /// Unit text from DatabaseHelper.GetUm(). Only the value "Mi" changes any calculation. Any
        /// other value leaves figures in their stored units.
        /// </summary>
        string _Um;

        /// <summary>
        /// Page number (from 1) mapped to that page's rows. Each page holds at most
        /// _NumberOfTableRowsForPage rows.
        /// </summary>
        Dictionary<int, List<TrainingStep>> trainingStepsPages;

        public UserPreviousTrainings()
		{
            try
            {
                this.InitializeComponent();

                _ReportDistanceFreq = 1;
                // On a failed parse, int.TryParse sets the out value to 0 and overwrites the 1
                // assigned above. The check below then restores 1. It also replaces negative
                // settings.
                int.TryParse(DatabaseHelper.GetSetting("ReportDistanceFrequency"),out _ReportDistanceFreq);

                if (_ReportDistanceFreq <= 0)
                    _ReportDistanceFreq = 1;

                _Um = DatabaseHelper.GetUm();

                
                _Trainings = DatabaseHelper.GetTrainingByUser(SettingsHelper.LoggedUserId, 15);
                trainingStepsPages = new Dictionary<int, List<TrainingStep>>();

                if (_Trainings != null && _Trainings.Count > 0)
                {
                    SelectTrainingPicker.ItemsSource = _Trainings.Select(x => x.StartOn.ToString()).ToList();
                    // SelectedIndex is set before the handler is attached, so this assignment does
                    // not fire it. updateTrainingInfo is called directly for the first training
                    // instead.
                    SelectTrainingPicker.SelectedIndex = 0;
                    updateTrainingInfo(_Trainings[0]);
                    SelectTrainingPicker.SelectedIndexChanged += Handle_SelectTrainingPickerSelectedIndexChanged;
                }
                
                // These lines append the unit to the text already in each label. They must run
                // once only, or the suffix would be repeated.
                DistanceLabel.Text = String.Format("{0} ({1})", DistanceLabel.Text, _Um);
                AvgPaceLabel.Text = String.Format("{0} (min/{1})", AvgPaceLabel.Text, _Um);
                AvgSpeedLabel.Text = String.Format("{0} ({1}h)", AvgSpeedLabel.Text, _Um);
                TimeLabel.Text = String.Format("{0} (hh:mm:ss)", TimeLabel.Text);
                AvgPowerLabel.Text = String.Format("{0} (Watt)", AvgPowerLabel.Text);

                DistanceHeaderLabel.Text = String.Format("{0} ({1})", DistanceHeaderLabel.Text, _Um);
                AvgSpeedHeaderLabel.Text = String.Format("{0} ({1}h)", AvgSpeedHeaderLabel.Text, _Um);
                AvgPowerHeaderLabel.Text = String.Format("{0} (Watt)", AvgPowerHeaderLabel.Text);
                AltitudeHeaderLabel.Text = String.Format("{0} (m)", AltitudeHeaderLabel.Text);
                DiffInAltHeaderLabel.Text =String.Format("{0} (m)", DiffInAltHeaderLabel.Text);

                PreviousButton.Text = "<";
                NextButton.Text = ">";
            }
            catch (Exception e)
            {
                // The error is logged and not rethrown. A failure partway leaves the later labels
                // and buttons as they were.
                LogHelper.WriteLog(String.Format("Error in 'UserPreviousTrainings()':{0}", e.Message));
            }
		}

#region Event Handlers
        void Handle_SelectTrainingPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (SelectTrainingPicker.SelectedIndex >= 0
                    && _Trainings != null && _Trainings.Count > SelectTrainingPicker.SelectedIndex)
                {
                    // The table goes back to page 1 before the new training is loaded. Keeping the
                    // old page number could point past the new training's page count.
                    _TablePageIndex = 1;
                    _TablePagesCount = 1;
                    updateTrainingInfo(_Trainings[SelectTrainingPicker.SelectedIndex]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in Handle_SelectTrainingPickerSelectedIndexChanged => {0}", ex.Message));
            }
        }

        void ButtonPrevious_Clicked(object sender, EventArgs e)
        {
            try
            {
                // On page 1, updateTrainingStepsTable disables this button, and it hides it when
                // there is only one page.
                if (_TablePageIndex > 0)
                {
                    _TablePageIndex--;
                    updateTrainingStepsTable();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in ButtonPrevious_Clicked => {0}", ex.Message));
            }
        }
        void ButtonNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Moves forward only while pages remain, then redraws the grid from
                // trainingStepsPages.
                if (_TablePageIndex < _TablePagesCount)
                {
                    _TablePageIndex++;
                    updateTrainingStepsTable();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in ButtonNext_Clicked => {0}", ex.Message));
            }
        }
#endregion
        


        void updateTrainingInfo(Training tr)
        {
            try
            {
                // Clearing first means that a training without a stat record or points shows empty
                // fields, not the previous training's values.
                inizializeValuesOfLabels();

                if (tr != null)
                {
                    TrainingStat st = DatabaseHelper.GetTrainingStatByLocalId(tr.Id);
                    
                    if(st!=null)
                    {
                        ActivityTypeValueLabel.Text = tr.TrainingType;

                        double dist = tr.MyDistance;
                        // Example: a MyDistance of 10 becomes 6.21371, shown as 6.21.
                        if (_Um == "Mi") { dist = (dist * 0.621371); }
                        DistanceValueLabel.Text = Math.Round(dist, 2).ToString();
                        TimeValueLabel.Text = DatabaseHelper.ConvertSecondsToDate(tr.Duration.ToString());
                        // Speed is rounded to 2 decimals, converted, then rounded to 1. For
                        // example, 20.004 becomes 20, then 12.42742, shown as 12.4. Pace per mile
                        // divides by the factor, so 5 becomes 8.0.
                        double sp = Math.Round(st.AvSpeed, 2);
                        double pa = Math.Round(st.AvPace, 2);
                        if (_Um == "Mi")
                        {
                            sp = Math.Round(sp * 0.621371, 1);
                            pa = Math.Round(pa / 0.621371, 1);
                        }
                        AvgPaceValueLabel.Text = LayoutHelper.GetFormattedMinute(pa.ToString());
                        AvgSpeedValueLabel.Text = sp.ToString();
                        AvgPowerValueLabel.Text = Math.Round(st.AvgPower, 1).ToString();
                    }

                    // The order matters. updateTrainingStepsInfo fills the pages and the page
                    // count that updateTrainingStepsTable reads.
                    updateTrainingStepsInfo(tr);
                    updateTrainingStepsTable();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in updateTrainingInfo => {0}", ex.Message));
            }
        }


        void updateTrainingStepsInfo(Training tr)
        {
            try
            {
                // The pages are rebuilt from scratch with _TablePagesCount reset to 1. With no
                // points, the dictionary stays empty, so the table draws no rows.
                trainingStepsPages.Clear();
                _TablePagesCount = 1;

                if (tr != null)
                {
                    List<TrainingPoint> points = DatabaseHelper.GetPointsForTraining(tr.Id);

                    if(points != null && points.Count > 0)
                    {
                        // The first and last points give the start and end altitudes. The
                        // remaining hill figures come from TrainingHelper over all points.
                        TrainingPoint startP = points[0];
                        TrainingPoint endP = points[points.Count-1];

                        StartAltitudeValueLabel.Text = Math.Round(startP.Altitude,1).ToString();
                        EndingAltitudeValueLabel.Text = Math.Round(endP.Altitude, 1).ToString();
                        TotDiffAltitudeValueLabel.Text = Math.Round(TrainingHelper.GetAltitudeDiff(endP.Altitude, points, true),1).ToString();
                        MaxDiffAltitudeValueLabel.Text = Math.Round(TrainingHelper.GetMaxDiffAltitude(points), 1).ToString();
                        MaxSlopeValueLabel.Text = Math.Round(TrainingHelper.GetMaxSlope(points), 1).ToString();

                        double previousAltitude = double.NaN;
                        int rowCounter = 0;
                        // Page 1 exists as soon as there are points, even when the distance is
                        // below one unit and the loop adds no rows.
                        trainingStepsPages.Add(_TablePagesCount, new List<TrainingStep>());
                        
                        // The counter i steps through distance marks 1, 1+f, 1+2f and so on while
                        // i is at most the distance in the displayed unit. For example, with f = 2
                        // and a distance of 7 the marks are 1, 3, 5 and 7.
                        for (int i = 1; i <= (_Um == "Mi" ? tr.MyDistance * 0.621371 : tr.MyDistance); i += _ReportDistanceFreq)
                        {
                            int distInKm = i;
                            if (_Um == "Mi")
                            {
                                // When miles are shown, the mark is turned into whole kilometres
                                // by rounding to the nearest integer. For example, 5 / 0.621371 ≈
                                // 8.05, which gives 8. Each row's Distance column shows the mark
                                // itself.
                                distInKm = Convert.ToInt32(distInKm / 0.621371);
                            }
                            // This is the previous mark, so the first row gets 1 - f. For example,
                            // with f = 1 it is 0, and with f = 2 it is -1. In miles,
                            // Convert.ToInt32 rounds half to even. For example, i = 3 with f = 1
                            // gives 2 / 0.621371 ≈ 3.22, which becomes 3.
                            int prevDistInKm = i - _ReportDistanceFreq;
                            if (_Um == "Mi")
                            {
                                prevDistInKm = Convert.ToInt32(prevDistInKm / 0.621371);
                            }

                            // The speed lookup takes the training id and the kilometre mark. Power
                            // and altitude are read from the points already loaded, between the
                            // previous and current kilometre marks.
                            double avgSpeed = Math.Round(TrainingHelper.GetAvgSpeed(tr.Id, distInKm), 2);
                            if (_Um == "Mi") { avgSpeed = Math.Round(avgSpeed * 0.621371, 2); }
                            double avgPower = Math.Round(TrainingHelper.GetAvgPowerPerStep(points, prevDistInKm, distInKm), 2);
                            string umSpeed = avgSpeed.ToString();
                            // Altitude is rounded to whole metres, so the differences below are
                            // whole numbers too, despite rounding to 2 decimals.
                            double alt = Math.Round(TrainingHelper.GetAltitudeAtDistance(points, distInKm), 0);
                            double diffInAlt = 0;
                            // The altitude difference stays 0 on the first row, where there is no
                            // previous altitude yet (NaN).
                            if (!double.IsNaN(previousAltitude))
                            {
                                diffInAlt = Math.Round(alt - previousAltitude, 2);
                            }
                            previousAltitude = alt;

                            // A new page is opened before adding the 11th, 21st and later rows.
                            // For example, 25 rows give pages of 10, 10 and 5, and
                            // _TablePagesCount ends at 3.
                            if (rowCounter == _NumberOfTableRowsForPage)
                            {
                                _TablePagesCount++;
                                trainingStepsPages.Add(_TablePagesCount, new List<TrainingStep>());
                                rowCounter = 0;
                            }

                            trainingStepsPages[_TablePagesCount].Add(new TrainingStep()
                            {
                                Distance = i.ToString(),
                                AvgSpeed = umSpeed,
                                AvgPower = avgPower.ToString(),
                                Altitude = alt.ToString(),
                                DiffInAltitude = diffInAlt.ToString()
                            });
                            rowCounter++;
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in updateTrainingStepsInfo => {0}", ex.Message));
            }
        }
        

        void updateTrainingStepsTable()
        {
            try
            {
                // ToList takes a copy, so removing children does not change the collection being
                // enumerated.
                foreach (View v in TrainingStepGrid.Children.ToList())
                {
                    TrainingStepGrid.Children.Remove(v);
                }
                // Rows are defined again for each page, so a short last page leaves no empty rows
                // from a longer page.
                TrainingStepGrid.RowDefinitions.Clear();

                // An index with no page, as after an empty training, leaves the grid empty. The
                // page label and buttons below are still updated.
                if (trainingStepsPages.ContainsKey(_TablePageIndex)
                    && trainingStepsPages[_TablePageIndex] != null)
                {
                    int rowCounter = 0;
                    foreach (TrainingStep t in trainingStepsPages[_TablePageIndex])
                    {
                        // Each row has a fixed height of 18. Its five labels go into columns 0 to
                        // 4 in this order: distance, speed, power, altitude and altitude
                        // difference.
                        TrainingStepGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(18) });

                        int columnCounter = 0;
                        Label l = LayoutHelper.CreateLabel(t.Distance, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        l.FontSize = 12;
                        l.HorizontalTextAlignment = TextAlignment.Center;
                        TrainingStepGrid.Children.Add(l, columnCounter++, rowCounter);

                        l = LayoutHelper.CreateLabel(t.AvgSpeed, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        l.FontSize = 12;
                        l.HorizontalTextAlignment = TextAlignment.Center;
                        TrainingStepGrid.Children.Add(l, columnCounter++, rowCounter);

                        l = LayoutHelper.CreateLabel(t.AvgPower, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        l.FontSize = 12;
                        l.HorizontalTextAlignment = TextAlignment.Center;
                        TrainingStepGrid.Children.Add(l, columnCounter++, rowCounter);

                        l = LayoutHelper.CreateLabel(t.Altitude, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        l.FontSize = 12;
                        l.HorizontalTextAlignment = TextAlignment.Center;
                        TrainingStepGrid.Children.Add(l, columnCounter++, rowCounter);

                        l = LayoutHelper.CreateLabel(t.DiffInAltitude, 100, Color.White, Color.Black, LayoutOptions.FillAndExpand, LayoutOptions.FillAndExpand);
                        l.FontSize = 12;
                        l.HorizontalTextAlignment = TextAlignment.Center;
                        TrainingStepGrid.Children.Add(l, columnCounter++, rowCounter);

                        rowCounter++;
                    }
                }

                PageTableNumberLabel.Text = String.Format("{0}/{1}", _TablePageIndex.ToString(), _TablePagesCount.ToString());

                // Navigation appears only for more than one page. On page 1 only Next is enabled,
                // on the last page only Previous, and in between both.
                if (_TablePagesCount >1)
                {
                    PreviousButton.IsVisible = true;
                    PageTableNumberLabel.IsVisible = true;
                    NextButton.IsVisible = true;

                    if (_TablePageIndex == 1)
                    {
                        PreviousButton.IsEnabled = false;
                        NextButton.IsEnabled = true;
                    }
                    else if(_TablePageIndex == _TablePagesCount)
                    {
                        PreviousButton.IsEnabled = true;
                        NextButton.IsEnabled = false;
                    }
                    else
                    {
                        PreviousButton.IsEnabled = true;
                        NextButton.IsEnabled = true;
                    }
                }
                else
                {
                    PreviousButton.IsVisible = false;
                    PageTableNumberLabel.IsVisible = false;
                    NextButton.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in updateTrainingStepsTable => {0}", ex.Message));
            }
        }


        /// <summary>
        /// Empties the eleven summary value labels. The steps grid is cleared separately by
        /// updateTrainingStepsTable.
        /// </summary>
        void inizializeValuesOfLabels()
        {
            try
            {
                ActivityTypeValueLabel.Text = "";
                DistanceValueLabel.Text = "";
                TimeValueLabel.Text = "";
                AvgPaceValueLabel.Text = "";
                AvgSpeedValueLabel.Text = "";
                StartAltitudeValueLabel.Text = "";
                EndingAltitudeValueLabel.Text = "";
                TotDiffAltitudeValueLabel.Text = "";
                MaxDiffAltitudeValueLabel.Text = "";
                MaxSlopeValueLabel.Text = "";
                AvgPowerValueLabel.Text = "";
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Error in inizializeValuesOfLabels => {0}", ex.Message));
            }
        }
	}
}
