// Stand-in for the Xamarin.Essentials package on the phone (its Android build; the package's own netstandard
// build throws for every device call): DeviceDisplay.KeepScreenOn holds whether the screen is kept on and prints
// "[screen] kept on" or "[screen] may turn off" when that changes.
using System;

namespace Xamarin.Essentials
{
    public static class DeviceDisplay
    {
        static bool _KeepScreenOn;

        public static bool KeepScreenOn
        {
            get { return _KeepScreenOn; }
            set
            {
                if (value != _KeepScreenOn)
                {
                    _KeepScreenOn = value;
                    Console.WriteLine(value ? "[screen] kept on" : "[screen] may turn off");
                }
            }
        }
    }
}
