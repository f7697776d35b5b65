/*
 * Inserts a compound header block at the active cell: a DataFileName row, six key/label/value rows
 * built by FxTarget, a blank row, and then a calibration graphic. The first FxTarget row gets the
 * explicit MH.CompoundName formula, and its value cell becomes compoundName. Each later row's
 * value is an MH.Compound formula over its own key cell, the absolute DataFileName value cell and
 * that compound name cell. The GrapeCity workbook API writes the text cells, and the FarPoint
 * SheetView sets the graphic row's height and span.
 */
using FarPoint.Win.Spread;
using GrapeCity.Spreadsheet;
using ReviewSheet.RibbonCommands.InsertCommands.Base;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
  class CompoundHeader : StarterTable
  {
    public override void Do(ReviewSheetControl reviewSheetControl)
    {
      var book = reviewSheetControl.Spread.AsWorkbook();
      SheetView sheet = reviewSheetControl.Spread.ActiveSheet;
      AddStyles(book);

      IWorksheet ws = book.ActiveSheet;

      const HorizontalAlignment hAlign = HorizontalAlignment.Left;

      int row = ws.ActiveCell.Row;
      // Keeps row 0 free for the markers written below.
      if (row == 0)
          row++;

      int col = ws.ActiveCell.Column;
      // Column 0 also holds a marker, so the block starts at column 1 or later.
      if (col == 0)
          col++;
      ws.Cells[0, 0].Value = "HIDE";
      ws.Cells[0, col].Value = "HIDE";

      ws.Cells[row, col].Value = "DataFileName";
      var dataFileName = ws.Cells[row++, col + 1];
      dataFileName.Formula = "=MH.DataFileName";

      IRange compoundName = null;

      IRange FxTarget(int r, int c, string columnName, string friendlyName, StarterStyles style, HorizontalAlignment horizontalAlignment, string formula = null)
      {
        ws.Cells[r, c++].Value = columnName;
        var friendlyNameCell = ws.Cells[r, c++];
        friendlyNameCell.Value = friendlyName;
        friendlyNameCell.Font.Bold = true;
        var item = ws.Cells[r, c++];
        // compoundName is captured by the local function. It is still null during the first call,
        // which therefore uses the formula argument. It is set for every later call, and those
        // calls ignore the formula argument.
        item.Formula = compoundName == null
          ? formula
          : $"=MH.Compound({item.Offset(0, -2).Address()}{ReviewSheetControl.ListSeparator}{dataFileName.Address(true, true)}{ReviewSheetControl.ListSeparator}{compoundName.Address(true, true)})";
        item.Resize(1, 5).Merge();
        item.ApplyStyle($"{style}");
        item.HorizontalAlignment = horizontalAlignment;
        return item;
      }

      compoundName = FxTarget(row++, col, "CompoundName", "Compound",  StarterStyles.Default,    hAlign, "=MH.CompoundName");
              FxTarget(row++, col, "CompoundType",       "Type",      StarterStyles.Default,    hAlign);
              FxTarget(row++, col, "ISTD.CompoundName",                              "ISTD",      StarterStyles.Default,    hAlign);
              FxTarget(row++, col, "CurveFitFormula",                  "Formula",   StarterStyles.Default,    hAlign);
              FxTarget(row++, col, "CurveFitR2",                       "R2",        StarterStyles.R2,         hAlign);
              FxTarget(row++, col, "RetentionTime",                 "RT Exp",    StarterStyles.RetentionTime,    hAlign);
      // Leaves one empty row between the last field and the graphic.
      row++;

      CalibrationGraphic(sheet, dataFileName, compoundName, row++, col + 1, 10);
    }

    /// <summary>
    /// Makes row r 400 high and spans the cell across colSpan columns; string.Format renders the
    /// formula's last argument as False.
    /// </summary>
    private static void CalibrationGraphic(SheetView sheet, IRange dataFileNameCell, IRange compoundNameCell, int r, int c, int colSpan)
    {
      sheet.Rows[r].Height = 400;
      Cell item = sheet.Cells[r, c];
      item.ColumnSpan = colSpan;
      item.Formula = string.Format("VF.Calibration({0}{1}{2}{3}{4})", 
        dataFileNameCell.Address(true, true), ReviewSheetControl.ListSeparator,
        compoundNameCell.Address(true), ReviewSheetControl.ListSeparator,
        false);
    }
  }
}
