/*
 * Lets code raise a static ShowActivityReport event, passing an ActivityReport page as the sender.
 */
using System;
namespace Challenger
{
    public class BackgroundHelper
    {
        public static event EventHandler ShowActivityReport;

        public static void ShowActivityReportMethod(ActivityReport page){
            ShowActivityReport(page, null);
        }
    }
}
