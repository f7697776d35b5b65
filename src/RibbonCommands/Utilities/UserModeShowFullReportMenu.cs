/*
 * Copies the ribbon checkbox's checked state into the matching application setting and changes
 * nothing else.
 */
using ReviewSheet.Properties;

namespace ReviewSheet.RibbonCommands.Utilities
{
    class UserModeShowFullReportMenu : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            Settings.Default.UserModeShowFullReportMenu = reviewSheetControl.UserModeShowFullReportMenuCheckbox.Checked;
        }
    }
}
