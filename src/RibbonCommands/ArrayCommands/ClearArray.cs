/*
 * Clears the contents of the array under the active cell. SelectArray first widens the selection
 * to the whole array, and then the contents of the worksheet selection are cleared.
 */
using GrapeCity.Spreadsheet;

namespace ReviewSheet.RibbonCommands.ArrayCommands
{
    internal class ClearArray : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                DoClearArray(reviewSheetControl);
            }
        }

        public static void DoClearArray(ReviewSheetControl reviewSheetControl)
        {
            {
                // When the active cell holds no array, the selection stays as it was and its
                // contents are cleared anyway.
                SelectArray.DoSelectArray(reviewSheetControl);
                ((Worksheet)reviewSheetControl.Spread.ActiveSheet.AsWorksheet()).Selection.Clear(ManipulationOptions.Contents);
            }
        }
    }
}
