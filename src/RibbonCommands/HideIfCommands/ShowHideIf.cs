/*
 * Writes marker formulas for the selection and applies them as one CellCommand through the
 * spread's UndoManager. Alongside the text HIDE in A1, a selection wider than one column gets one
 * formula per column in row 0. Any other selection gets one formula per row in column 0. Each
 * formula calls MH.<function> on the selected cells of its column or row. The sheet's selection is
 * selected again after the command runs.
 */
using System.Collections.Generic;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Spreadsheet;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;
using ReviewSheet.Undo;

namespace ReviewSheet.RibbonCommands.HideIfCommands
{
    internal class ShowHideIf
    {
        public static void DoHideShowSelection(ReviewSheetControl reviewSheetControl, ShowIfFunctions function)
        {
            {
                var sheet = reviewSheetControl.Spread.ActiveSheet;
                if (sheet == null || sheet.ActiveCell == null)
                {
                    return;
                }

                var worksheet = ((Worksheet)sheet.AsWorksheet());

                var undoCells = new List<CellState>();
                // This first CellState puts the text HIDE in A1, and it is written even when
                // neither branch below adds a formula.
                undoCells.Add(new CellState{Column = 0, Row = 0, Value = "HIDE", HasArray = false, HasFormula = false, HasSpill = false, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom});

                var selection = sheet.GetSelection(0);
                if (selection.ColumnCount > 1)
                {
                    // Row 0 holds the column formulas, so a selection that starts there would
                    // overlap them, and nothing is written.
                    if (selection.Row == 0)
                    {
                        return;
                    }

                    for (var column = selection.Column; column < selection.Column + selection.ColumnCount; column++)
                    {
                        var range = worksheet.Range(new Reference(selection.Row, column, selection.Row+selection.RowCount-1, column));
                        // For B3:D5 and HideIfBlank this gives B1 = MH.HideIfBlank(B3:B5), with C1
                        // and D1 built the same way. The name of the enum value becomes the
                        // function name, and the address is relative, in A1 style.
                        undoCells.Add(new CellState{Column = column, Row = 0, Formula = $"MH.{function}({range.Address(false, false, ReferenceStyle.A1, false, null)})", HasArray = false, HasFormula = true, HasSpill = false, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom});
                    }
                }
                else if (selection.RowCount > 0)
                {
                    // Column 0 holds the row formulas, so a selection that starts there is
                    // refused.
                    if (selection.Column == 0)
                    {
                        return;
                    }

                    for (var row = selection.Row; row < selection.Row + selection.RowCount; row++)
                    {
                        var range = worksheet.Range(new Reference(row, selection.Column, row, selection.Column + selection.ColumnCount - 1));
                        // This branch is reached only when ColumnCount is not above 1, so each
                        // formula refers to one cell: for C4:C6 and HideIfError, A4 gets
                        // MH.HideIfError(C4), A5 gets MH.HideIfError(C5), and so on.
                        undoCells.Add(new CellState{Column = 0, Row = row, Formula = $"MH.{function}({range.Address(false, false, ReferenceStyle.A1, false, null)})", HasArray = false, HasFormula = true, HasSpill = false, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Bottom});
                    }
                }
                {
                    var selectionAfter = worksheet.Selection;

                    var command = new CellCommand(worksheet, undoCells, selectionAfter);
                    // All built cells, the HIDE marker included, go to the sheet as a single
                    // command executed by the UndoManager.
                    reviewSheetControl.Spread.UndoManager.Execute(command);
                    
                    selectionAfter.Select();
                }
            }
        }
    }
}
