/*
 * Selects the full extent of the array that contains the active cell. A legacy array formula is
 * tried first and a dynamic array range second; when neither is found, the selection is left
 * unchanged. ClearArray, FitData and FitSelection reuse DoSelectArray.
 */
using FarPoint.Win.Spread.Model;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.RibbonCommands.ArrayCommands
{
    internal class SelectArray : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                DoSelectArray(reviewSheetControl);
            }
        }

        public static void DoSelectArray(ReviewSheetControl reviewSheetControl)
        {
            {
                var sheet = reviewSheetControl.Spread.ActiveSheet;
                var worksheet = (Worksheet)reviewSheetControl.Spread.ActiveSheet.AsWorksheet();
                var activeCell = worksheet?.ActiveCell;
                if (activeCell == null)
                {
                    return;
                }
                
                var formula = sheet.GetFormulaArray(activeCell.Row, activeCell.Column, out var reference);
                if (formula == null)
                {
                    var range = worksheet.GetDynamicArrayRange(activeCell.Row, activeCell.Column, false, false);
                    if (range.IsEmpty())
                    {
                        return;
                    }
                    sheet.ClearSelection();
                    // Row2 and Column2 are inclusive end indexes, so each count adds one: Row 2 to
                    // Row2 5 gives 4 rows.
                    sheet.AddSelection(range.Row, range.Column, range.Row2 - range.Row+1, range.Column2-range.Column+1);
                }
                else
                {
                    // Clearing first leaves the array as the only selected range, instead of
                    // adding it to the existing ones.
                    sheet.ClearSelection();
                    sheet.AddSelection(reference.Row, reference.Column, reference.Row2-reference.Row+1, reference.Column2-reference.Column+1);
                }
            }
        }
    }
}
