/*
 * Holds one view together with the grid column and row it belongs in.
 */
using Xamarin.Forms;
namespace Challenger
{
    public class ReportGridRow
    {
        public ReportGridRow()
        {
        }

        public View View { get; set; }

        public int Col { get; set; }

        public int Row { get; set; }
    }
}
