/*
 * Ribbon command that writes HideIfError formulas for the current selection through
 * ShowHideIf.DoHideShowSelection.
 */
namespace ReviewSheet.RibbonCommands.HideIfCommands
{
    internal class HideIfError : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                ShowHideIf.DoHideShowSelection(reviewSheetControl, ShowIfFunctions.HideIfError);
            }
        }
    }
}
