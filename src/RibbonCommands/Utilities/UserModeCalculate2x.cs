/*
 * Runs as a ribbon command, copying the control's checkbox state into the UserModeCalculate2x
 * application setting.
 */
namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class UserModeCalculate2x : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            // Save checkbox value to settings
            ReviewSheet.Properties.Settings.Default.UserModeCalculate2x = reviewSheetControl.UserModeCalculate2xCheckbox.Checked;
        }
    }
}
