/*
 * Reads the current UI culture and applies a chosen culture to the calling thread.
 */
using System.Globalization;
using System.Threading;

namespace Challenger.Droid.BridgeClass
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            // Both cultures are set so that number and date formatting and resource lookup agree.
            // Other threads keep their own culture.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public bool LocationServicesEnabled()
        {
            return true;
        }

        public bool CheckLocalizationPermission()
        {
            return true;
        }
    }
}
