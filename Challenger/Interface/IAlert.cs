namespace Challenger.Interface
{
	/// <summary>
	/// Contract to show a titled message and open the settings or location services page.
	/// </summary>
	public interface IAlert
    {
		void ShowAlert(string title, string message);

		void OpenSettingPage();

		void OpenLocationServicesPage();
	}
}
