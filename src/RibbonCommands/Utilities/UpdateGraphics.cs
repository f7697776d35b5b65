/*
 * Reloads the batch into FunctionContext and defers a redraw, the final two steps of
 * DoFastAnalyze, without recalculating anything first.
 */
using ReviewSheet.Functions;

namespace ReviewSheet.RibbonCommands.Utilities
{
    internal class UpdateGraphics : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                FunctionContext.LoadBatch(reviewSheetControl, true);
                reviewSheetControl.DelayInvalidate();
            }
        }
    }
}
