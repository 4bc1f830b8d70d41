/*
 * Keeps app-wide state in static properties shared by every page. All of them except
 * LoggedUserEmail are plain auto-properties, so they reset to their defaults (null, 0, false) on
 * each process start. LoggedUserEmail instead reads and writes the platform settings store through
 * CrossSettings. The two country arrays list the same 36 codes in the same order, English names
 * first, then Italian.
 */
using Plugin.Settings;

namespace Challenger
{
    /// <summary>
    /// Values the pages share while the app runs; the signed-in e-mail is kept between starts, as the
    /// automatic sign-in does not set it again.
    /// </summary>
    public static class SettingsHelper
    {
        public static string CurrentWindowName { get; set; }
        /// <summary>
        /// Held in memory only: it is 0 after a restart even though the e-mail is still stored.
        /// </summary>
        public static long LoggedUserId { get; set; }
        public static string LoggedUserEmail
        {
            // With nothing stored yet, the getter yields an empty string, not null.
            get { return CrossSettings.Current.GetValueOrDefault(nameof(LoggedUserEmail), string.Empty); }
            // Each set writes straight to the store. The key is the property name via nameof, so
            // renaming the property orphans the saved e-mail.
            set { CrossSettings.Current.AddOrUpdateValue(nameof(LoggedUserEmail), value); }
        }
        public static bool IsLogged { get; set; }
        public static bool IsMinimized { get; set; }
        public static bool IsSync { get; set; }
        public static bool IsBgSync { get; set; }
        public static bool OrientationIsLocked { get; set; }
        public static string OpponentNickname { get; set; }
        public static long SelectedTrainingId { get; set; }
        public static bool ChgIsPC { get; set; }
        /// <summary>
        /// Not persisted: the token is gone when the process ends.
        /// </summary>
        public static string UserToken { get; set; }

        /// <summary>
        /// Seconds between two recorded points, so the ghost replays one point per interval.
        /// </summary>
        public static int RefreshPointInterval { get { return 5; } }

        /// <summary>
        /// "CODE - Name"; the pickers show the part after the dash.
        /// </summary>
        public static string[] CountriesEN { get; } =
        {
            "AR - Argentina", "AT - Austria", "AU - Australia", "BE - Belgium", "BR - Brazil", "CA - Canada",
            "CH - Switzerland", "CN - China", "CZ - Czech Republic", "DE - Germany", "DK - Denmark", "ES - Spain",
            "FI - Finland", "FR - France", "GB - United Kingdom", "GR - Greece", "HR - Croatia", "HU - Hungary",
            "IE - Ireland", "IN - India", "IT - Italy", "JP - Japan", "MX - Mexico", "NL - Netherlands",
            "NO - Norway", "NZ - New Zealand", "PL - Poland", "PT - Portugal", "RO - Romania", "RU - Russia",
            "SE - Sweden", "SI - Slovenia", "SM - San Marino", "TR - Turkey", "US - United States", "ZA - South Africa"
        };

        /// <summary>
        /// Same codes and order as CountriesEN, so an index chosen in one list selects the same
        /// country in the other.
        /// </summary>
        public static string[] Countries { get; } =
        {
            "AR - Argentina", "AT - Austria", "AU - Australia", "BE - Belgio", "BR - Brasile", "CA - Canada",
            "CH - Svizzera", "CN - Cina", "CZ - Repubblica Ceca", "DE - Germania", "DK - Danimarca", "ES - Spagna",
            "FI - Finlandia", "FR - Francia", "GB - Regno Unito", "GR - Grecia", "HR - Croazia", "HU - Ungheria",
            "IE - Irlanda", "IN - India", "IT - Italia", "JP - Giappone", "MX - Messico", "NL - Paesi Bassi",
            "NO - Norvegia", "NZ - Nuova Zelanda", "PL - Polonia", "PT - Portogallo", "RO - Romania", "RU - Russia",
            "SE - Svezia", "SI - Slovenia", "SM - San Marino", "TR - Turchia", "US - Stati Uniti", "ZA - Sudafrica"
        };
    }
}
