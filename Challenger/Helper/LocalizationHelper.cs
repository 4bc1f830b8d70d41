/*
 * Turns app values into display text: picker indexes become English activity and opponent labels,
 * one resource key becomes its text, and a run's distance and duration become a share sentence in
 * the app's language. GetOpponentTypeEN briefly sets the shared AppResources.Culture to English
 * and then restores it, so it shares that state with other AppResources reads.
 * GetLocalizedShareText picks a template first by the AppResources.Lan code and then by the parsed
 * hour count. It logs any exception through LogHelper and returns an empty string instead of
 * throwing.
 */
using System;
using System.Globalization;
using Challenger.Resources;
using Plugin.Share;
using Xamarin.Forms;

namespace Challenger.Helper
{
    /// <summary>
    /// Holds no fields and every member is static, so the class is used without creating an
    /// instance.
    /// </summary>
    public class LocalizationHelper
    {
        /// <summary>
        /// Only index 0 gives "Running". Any other value, negatives included, gives "Biking".
        /// </summary>
        internal static string GetActivityTypeEN(int selectedIndex)
        {
            string activityType = "";
            // Fixed English literals are returned, not resource lookups, so the result is the same
            // whatever culture AppResources has.
            if (selectedIndex == 0)
            {
                activityType = "Running";
            }
            else
            {
                activityType = "Biking";
            }
            return activityType;
        }

        /// <summary>
        /// Unlike GetActivityTypeEN, the text comes from resource entries, so the English result
        /// depends on what the English resources hold for these keys.
        /// </summary>
        internal static string GetOpponentTypeEN(int selectedIndex)
        {
            string opponentType = "";
            // The shared resource culture is set to English for the lookup and put back
            // afterwards. Anything that reads AppResources in between also sees English.
            var culture = AppResources.Culture;
            AppResources.Culture = new CultureInfo("en");
            // Indexes outside 0–6 return an empty string.
            switch (selectedIndex)
            {
                case 0:
                    opponentType = AppResources.NoChallenge;
                    break;
                case 1:
                    opponentType = AppResources.ChallengeMyself;
                    break;
                case 2:
                    opponentType = AppResources.ChallengeRealUser;
                    break;
                case 3:
                    opponentType = AppResources.ChallengeVirtualUser;
                    break;
                case 4:
                    opponentType = AppResources.NoChallengeOffline;
                    break;
				case 5:
					opponentType = AppResources.ChallengeOffline;
					break;
                case 6:
                    opponentType = AppResources.ResumeActivity;
                    break;
            }
            // Runs even when no case matched, and puts back exactly the saved value, including
            // when that value was null.
            AppResources.Culture = culture;
            return opponentType;
        }
        /// <summary>
        /// Only "ShareToSocialWindowTitle" is recognised. Any other key returns an empty string.
        /// </summary>
        public static string GetStringFromAppResources(string field)
        {
            string returnMsg = string.Empty;
            // The comparison is ordinal and case-sensitive, so "sharetosocialwindowtitle" or a
            // null field also gets the empty string.
            if (field == "ShareToSocialWindowTitle")
            {
                // Read in whatever culture AppResources currently has, not forced to English as in
                // GetOpponentTypeEN.
                returnMsg = AppResources.ShareToSocialWindowTitle;
            }
            return returnMsg;
        }

        /// <summary>
        /// duration needs at least three integer strings: hours, minutes, seconds. A shorter array,
        /// an unparsable part or a null user is caught and logged, and an empty string is returned.
        /// </summary>
        internal static string GetLocalizedShareText(User cUser, double distance, string um, string[] duration)
        {
            try
            {
                string message = string.Empty;
                // int.Parse accepts leading zeros and a sign, so "05" gives 5 and "-1" gives -1. A
                // value beyond the int range throws OverflowException and a null array throws as
                // well, and both are caught below.
                int hours = int.Parse(duration[0]);
                int minutes = int.Parse(duration[1]);
                // The third part must parse too, or the whole call falls through to the catch and
                // returns empty.
                int seconds = int.Parse(duration[2]);

                // A language not listed here returns an empty message, with no English fallback.
                switch (AppResources.Lan)
                {
                    // Language codes are matched as exact, case-sensitive strings, so a value such
                    // as "EN" or "en-US" selects no case.
                    case "en":
                        // The hour count picks the template: 0 drops the hour part, while 1 and
                        // more show it. In de, es, fr, pt and sw the branch for 1 uses the
                        // singular hour word. In en, it and zh both hour branches hold the same
                        // template. Negative hours reach the last branch.
                        if (hours == 0)
                        {
                            // distance and um are joined with no space, so 5.2 and "km" give
                            // "5.2km". distance is formatted with the current culture and may show
                            // a decimal comma. Minutes are shown as parsed, so {"0","42","59"}
                            // gives "in 42m".
                            message = string.Format("{0} {1} ran {2}{3} in {4}m", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            // With {"1","05","0"}, 5.2 and "km", this gives the two name parts
                            // followed by "ran 5.2km in 1h 5m".
                            message = string.Format("{0} {1} ran {2}{3} in {4}h {5}m", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} ran {2}{3} in {4}h {5}m", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "de":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1} lief {2}{3} in {4} minuten", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            // Example: {"1","30","0"} gives "lief 5.2km in 1 stunde und 30
                            // minuten" after the name parts.
                            message = string.Format("{0} {1} lief {2}{3} in {4} stunde und {5} minuten", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} lief {2}{3} in {4} stunden und {5} minuten", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "es":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1} corrió {2}{3} en {4} minutos", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1} corrió {2}{3} en {4} hora y {5} minutos", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} corrió {2}{3} en {4} horas y {5} minutos", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "fr":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1} a couru {2}{3} en {4} minutes", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1} a couru {2}{3} en {4} heure et {5} minutes", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} a couru {2}{3} en {4} heures et {5} minutes", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "it":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1} ha corso {2}{3} in {4}m", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1} ha corso {2}{3} in {4}h {5}m", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} ha corso {2}{3} in {4}h {5}m", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "ja":
                        if (hours == 0)
                        {
                            // In ja and zh the duration comes before the distance, so the argument
                            // order differs from the other languages and must stay matched to the
                            // placeholders.
                            message = string.Format("{0} {1}は{2}分で{3}{4}走った", cUser.FirstName, cUser.LastName, minutes, distance, um);
                        }
                        else if (hours == 1)
                        {
                            // Only this branch ends with 走りました, while the other two ja templates
                            // end with 走った. Each branch is its own literal, so an edit to one does
                            // not carry over to the others.
                            message = string.Format("{0} {1}は{2}時間{3}分で{4}{5}走りました", cUser.FirstName, cUser.LastName, hours, minutes, distance, um);
                        }
                        else
                        {
                            message = string.Format("{0} {1}は{2}時間{3}分で{4}{5}走った", cUser.FirstName, cUser.LastName, hours, minutes, distance, um);
                        }
                        break;
                    case "sw":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1} sprang {2}{3} på {4} minuter", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1} sprang {2}{3} om {4} timme och {5} minuter", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
			            }
                        else
                        {
                            // Example: {"2","10","0"} reaches this branch and gives "om 2 timmar
                            // och 10 minuter" after the distance.
                            message = string.Format("{0} {1} sprang {2}{3} om {4} timmar och {5} minuter", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                    case "zh":
                        if (hours == 0)
                        {
                            message = string.Format("{0} {1}在{2}分钟内跑了{3}{4}", cUser.FirstName, cUser.LastName, minutes, distance, um);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1}在{2}小时{3}分钟内跑了{4}{5}", cUser.FirstName, cUser.LastName, hours, minutes, distance, um);
                        }
                        else
                        {
                            message = string.Format("{0} {1}在{2}小时{3}分钟内跑了{4}{5}", cUser.FirstName, cUser.LastName, hours, minutes, distance, um);
                        }
                        break;
                    case "pt":
                        if (hours == 0)
                        {
                            // Example: {"0","42","0"} gives "correu 5.2km em 42 minutos" after the
                            // name parts, with no hour word.
                            message = string.Format("{0} {1} correu {2}{3} em {4} minutos", cUser.FirstName, cUser.LastName, distance, um, minutes);
                        }
                        else if (hours == 1)
                        {
                            message = string.Format("{0} {1} correu {2}{3} em {4} hora e {5} minutos", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        else
                        {
                            message = string.Format("{0} {1} correu {2}{3} em {4} horas e {5} minutos", cUser.FirstName, cUser.LastName, distance, um, hours, minutes);
                        }
                        break;
                }

                // When no case matched, the message is still empty here, so the caller cannot tell
                // that result apart from the error path below, which also returns empty.
                return message;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not its type or stack trace, and the
                // exception is not rethrown.
                LogHelper.WriteLog(string.Format("Error in 'LocalizationHelper.GetLocalizedShareText()':{0}", ex.Message));
                return string.Empty;
            }

        }
    }
}
