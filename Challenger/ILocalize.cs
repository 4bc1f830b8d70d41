/*
 * Contract for reading and setting culture, and checking whether location services are on and
 * permitted.
 */
namespace Challenger
{
    public interface ILocalize
    {
		System.Globalization.CultureInfo GetCurrentCultureInfo();

		void SetLocale(System.Globalization.CultureInfo ci);

        bool LocationServicesEnabled();

        bool CheckLocalizationPermission();
    }
}
