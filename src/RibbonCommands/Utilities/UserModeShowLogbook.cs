/*
 * Copies the state of the control's UserModeShowLogbook checkbox into the matching user setting
 * each time the command runs.
 */
using ReviewSheet.Properties;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class UserModeShowLogbook : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                Settings.Default.UserModeShowLogbook = reviewSheetControl.UserModeShowLogbookCheckbox.Checked;
            }
        }
    }
}
