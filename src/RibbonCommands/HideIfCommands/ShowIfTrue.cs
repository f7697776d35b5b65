/*
 * Ribbon commands that pass the selection to ShowHideIf.DoHideShowSelection with
 * ShowIfFunctions.ShowIfTrue, which writes MH.ShowIfTrue formulas beside the selected rows or
 * above the selected columns.
 */
namespace ReviewSheet.RibbonCommands.HideIfCommands
{
    internal class ShowIfTrue : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                ShowHideIf.DoHideShowSelection(reviewSheetControl, ShowIfFunctions.ShowIfTrue);
            }
        }
    }

    internal class HideIfFalse : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                ShowHideIf.DoHideShowSelection(reviewSheetControl, ShowIfFunctions.ShowIfTrue);
            }
        }
    }
}
