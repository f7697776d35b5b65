/*
 * Copies the state of the control's DesignModeNavigate checkbox into the matching user setting
 * each time the command runs.
 */
using ReviewSheet.Properties;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class DesignModeNavigate : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                Settings.Default.DesignModeNavigate = reviewSheetControl.DesignModeNavigateCheckbox.Checked;
            }
        }
    }
}
