/*
 * Ribbon command that writes HideIfBlank formulas for the current selection through
 * ShowHideIf.DoHideShowSelection.
 */
namespace ReviewSheet.RibbonCommands.HideIfCommands
{
    internal class HideIfBlank : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                ShowHideIf.DoHideShowSelection(reviewSheetControl, ShowIfFunctions.HideIfBlank);
            }
        }
    }
}
