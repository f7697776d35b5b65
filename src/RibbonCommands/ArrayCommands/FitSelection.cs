/*
 * Rewrites the array formula at the active cell so that it fills the current selection instead of
 * its previous extent. The selection is captured first, and the formula is found the same way as
 * in FitData. The old array is cleared, the formula goes into the captured block, and the captured
 * selection is then put back.
 */
using GrapeCity.Spreadsheet;

namespace ReviewSheet.RibbonCommands.ArrayCommands
{
    internal class FitSelection : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                DoFitSelection(reviewSheetControl);
            }
        }

        public static void DoFitSelection(ReviewSheetControl reviewSheetControl)
        {
            {
                var sheet = reviewSheetControl.Spread.ActiveSheet;
                var worksheet = (Worksheet)reviewSheetControl.Spread.ActiveSheet.AsWorksheet();
                var activeCell = worksheet?.ActiveCell;
                if (activeCell == null)
                {
                    return;
                }


                // Captured before ClearArray, because its SelectArray call replaces the selection
                // with the old array's extent.
                var selection = sheet.GetSelection(0);                

                var formula = sheet.GetFormulaArray(activeCell.Row, activeCell.Column,
                    out var reference);
                if (formula == null)
                {
                    var range = worksheet.GetDynamicArrayRange(activeCell.Row, activeCell.Column,
                        false, false);
                    if (range.IsEmpty())
                    {
                        return;
                    }

                    formula = sheet.GetFormula(range.Row, range.Column);
                    if (formula == null)
                    {
                        return;
                    }
                }

                // Clearing happens after the formula has been read, since clearing removes it from
                // the old cells.
                ClearArray.DoClearArray(reviewSheetControl);

                var selectionOfCells =
                    sheet.Cells[selection.Row, selection.Column, selection.Row + selection.RowCount - 1, selection.Column + selection.ColumnCount - 1];

                // A one-cell selection gets a plain formula. Any larger block, such as 4 rows by 1
                // column (product 4), gets an array formula.
                if (selection.RowCount * selection.ColumnCount == 1)
                {
                    selectionOfCells.Formula = formula;
                }
                else
                {
                    selectionOfCells.FormulaArray = formula;
                }

                // Restores the selection captured at the start, which the clear had changed.
                sheet.ClearSelection();

                sheet.AddSelection(selection.Row, selection.Column, selection.RowCount, selection.ColumnCount);
            }
        }
    }
}
