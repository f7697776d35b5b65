/*
 * Adds a ShowHeaders custom name to the active sheet while the headers checkbox is checked and
 * removes it when the box is unchecked, so the presence of that name on the sheet records the
 * checkbox state.
 */
using System;
using FarPoint.Win.Spread;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class UserModeShowSheetHeaders : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                var sheet = reviewSheetControl.Spread.ActiveSheet;
                if (reviewSheetControl.UserModeShowHeadersCheckbox.Checked)
                {
                    sheet.AddCustomName("ShowHeaders",
                        reviewSheetControl.UserModeShowHeadersCheckbox.Checked ? "1" : "0", -1, -1, true,
                        String.Empty);
                }
                else
                {
                    sheet.RemoveCustomName("ShowHeaders", true);
                }
            }
        }
    }
}
