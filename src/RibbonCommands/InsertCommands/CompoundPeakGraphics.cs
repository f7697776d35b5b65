/*
 * Lays out one graphic per batch sample in a grid under a shared compound name cell. The grid
 * width is the column count asked for in InputDialogResult. Each grid cell holds a sample name,
 * with a VF.Compound formula in the row below that refers to that name and to the absolute
 * MH.CompoundName cell. The sheet's row count is grown before the grid is written.
 */
using System.Collections.Generic;
using ReviewSheet.Functions;
using ReviewSheet.RibbonCommands.InsertCommands.Base;
using ReviewSheet.Utilities;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
  class CompoundPeakGraphics : StarterTable
  {
    /// <summary>
    /// Grid column count, passed by ref to the dialog with bounds 1 and 1000; it starts at 3 and
    /// holds the last value entered.
    /// </summary>
    int _colCount = 3;
    protected override DialogResult InputDialogResult(ReviewSheetControl reviewSheet)
    {
      return QueryInt.ShowDialog(reviewSheet.FindForm(), AddIn.ProductName, "Column count?", ref _colCount, 1, 1000);
    }
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      List<string> samples = FunctionContext.GetBatchSamples();
      var book = reviewSheetControl.Spread.AsWorkbook();
      SheetView sheet = reviewSheetControl.Spread.ActiveSheet;
      AddStyles(book);

      IWorksheet ws = sheet.AsWorksheet();
      int row = ws.ActiveCell.Row + 1;
      if (row == 0)
        row++;

      // Grows the sheet to fit, two rows per grid row; 25 samples in 3 columns need row + 16 + 10 rows.
      ws.RowCount = System.Math.Max(ws.RowCount, row + 2 * (samples.Count / _colCount) + 10);

      int col = ws.ActiveCell.Column;
      if (col == 0)
        col++;
      // The grid starts one column right of the active column, or at column 2 when the active
      // column is 0.
      col++;

      ws.Cells[0, 0].Value = "HIDE";
      ws.Cells[0, 1].Value = "HIDE";

      ws.Cells[row, 0].Value = "HIDE";
      var compoundName = ws.Cells[row, col];
      compoundName.Formula = "=MH.CompoundName";

      // Skips a row, so the grid starts two rows below the compound name cell.
      row += 2;

      int sampleIndex = 0;
      int gridColumn = col;
      int gridRow = row;
      while (sampleIndex < samples.Count)
      {
        sheet.Rows[gridRow + 1].Height = 100;
        var sampleNameCell = ws.Cells[gridRow, gridColumn];
        sampleNameCell.Value = samples[sampleIndex++];

        var graphicCell = ws.Cells[gridRow + 1, gridColumn];
        graphicCell.Formula = string.Format(

          "=VF.Compound({0}{1}{2}{3}{4}{5}{6})", 
          sampleNameCell.Address(true), 
          ReviewSheetControl.ListSeparator, 
          compoundName.Address(true, true), 
          ReviewSheetControl.ListSeparator, 
          false,
          ReviewSheetControl.ListSeparator, 
          true);

        // Wraps after _colCount columns: with col 2 and three columns, names go in columns 2, 3
        // and 4, and the next name returns to column 2 two rows down.
        if (++gridColumn - col == _colCount)
        {
          gridColumn = col;
          gridRow+=2;
        }
      }
      reviewSheetControl.DelayInvalidate();
    }
  }
}
