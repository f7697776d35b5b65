/*
 * Resizes the array at the active cell to the size of its result. The formula comes from a legacy
 * array formula or, failing that, from the anchor cell of a dynamic array range. The old array is
 * then cleared and the formula is evaluated. A block of matching size, starting at the active
 * cell, receives the formula as an array formula, and SelectArray then selects that block.
 */
using GrapeCity.Spreadsheet;

namespace ReviewSheet.RibbonCommands.ArrayCommands
{
    internal class FitData : RibbonCommand
    {
        public override void Do(ReviewSheetControl reviewSheetControl)
        {
            {
                var workbookSet = reviewSheetControl.Spread.AsWorkbook().WorkbookSet;
                var sheet = reviewSheetControl.Spread.ActiveSheet;
                var worksheet = (Worksheet)reviewSheetControl.Spread.ActiveSheet.AsWorksheet();
                var activeCell = worksheet?.ActiveCell;
                if (activeCell == null)
                {
                    return;
                }

                // The formula must be read before ClearArray runs, because clearing removes it
                // from the cells.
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
                    // Turns the dynamic range into the same CellRange type that the legacy path
                    // fills, so the evaluation below uses one kind of reference either way.
                    reference = new FarPoint.Win.Spread.Model.CellRange(range.Row, range.Column, range.RowCount, range.ColumnCount);
                }

                ClearArray.DoClearArray(reviewSheetControl);
                
                var value = workbookSet.CalculationEngine.Evaluate(formula, worksheet, new CellReference(reference.Row, reference.Column));

                // The rows and columns of the result set the size of the new block, anchored at
                // the active cell rather than at the old array's corner. A 3 by 2 result with the
                // active cell at row 5, column 1 covers rows 5 to 7 and columns 1 to 2.
                var selectionOfCells =
                    sheet.Cells[activeCell.Row, activeCell.Column, activeCell.Row + value.GetRowCount(workbookSet.CalculationEngine.EvaluationContext) - 1, activeCell.Column + value.GetColumnCount(workbookSet.CalculationEngine.EvaluationContext) - 1];
                selectionOfCells.FormulaArray = formula;

                SelectArray.DoSelectArray(reviewSheetControl);
            }
        }
    }
}
