/*
 * Test screen that scans for a BLE device and, once a second, shows five values from its last
 * cadence reading plus an average cadence. _InitAsync finishes the scan before starting the timer,
 * so upd never runs without a device object.
 */
using System;
using Xamarin.Forms;

namespace Challenger
{
    public class TestPage : ContentPage
    {
        Label _Lbl1;
        Label _Lbl2;
        Label _Lbl3;
        Label _Lbl4;
        Label _Lbl5;
        Label _Lbl6;
        NonPersistent.BLEDevice _BLEDevice;
        int cranks;
        /// <summary>
        /// Counts only ticks that had a reading, so it is the divisor for the average rate.
        /// </summary>
        int seconds = 0;
        int checkStopCounter = 0;
        int lastTotalRotations;
        int lastTotalTime;

        public TestPage()
        {
            _Lbl1 = new Label();
            _Lbl2 = new Label();
            _Lbl3 = new Label();
            _Lbl4 = new Label();
            _Lbl5 = new Label();
            _Lbl6 = new Label();

            _Lbl1.Text = "0";
            _Lbl2.Text = "0";
            _Lbl3.Text = "0";
            _Lbl4.Text = "0";
            _Lbl5.Text = "0";
            _Lbl6.Text = "0";

            StackLayout stackLayout = new StackLayout
            {
                Children = { _Lbl1, _Lbl2, _Lbl3, _Lbl4, _Lbl5, _Lbl6 }
            };
            stackLayout.Padding = new Thickness(0, 20, 0, 0);
            Content = stackLayout;
            _InitAsync();
        }

        private async void _InitAsync()
        {
            _BLEDevice = new NonPersistent.BLEDevice();
            await _BLEDevice.ScanForDevicesAsync();
            Device.StartTimer(TimeSpan.FromSeconds(1), upd);
        }

        private bool upd()
        {
            // Ticks before the first reading arrives leave every label at "0" and do not advance
            // seconds.
            if (_BLEDevice.LastCadRate != null)
            {
                seconds += 1;
                _Lbl1.Text = _BLEDevice.LastCadRate[0].ToString();
                _Lbl2.Text = _BLEDevice.LastCadRate[1].ToString();
                _Lbl3.Text = _BLEDevice.LastCadRate[2].ToString();
                _Lbl4.Text = Convert.ToUInt16(_BLEDevice.LastCadRate[3]).ToString();
                _Lbl5.Text = Convert.ToUInt16(_BLEDevice.LastCadRate[4]).ToString();
                int rotations = _BLEDevice.TotalRotationCounter;
                lastTotalRotations = _BLEDevice.TotalRotationCounter;
                // Average rotations per minute since readings began: 30 rotations after 10 counted
                // seconds gives 30 * 60 / 10 = 180. Here seconds is at least 1, so there is no
                // division by zero.
                double rpm = rotations * 60d / seconds;
                // Values of 200 or more are not shown, and the label keeps its previous value.
                if (rpm < 200){
                    _Lbl6.Text = rpm.ToString();
                }
            }
            // Returning true makes Device.StartTimer schedule the next tick.
            return true;
        }

    }
}
