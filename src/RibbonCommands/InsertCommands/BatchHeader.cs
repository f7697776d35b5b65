/*
 * Inserts a four-row batch header block at the active cell of the active sheet. Each row holds a
 * field key, a bold label and a merged value cell whose MH.Batch formula refers to the key cell,
 * so the value shown follows the key text two columns to its left. Value cells apply a style by
 * its StarterStyles name after AddStyles has run on the workbook.
 */
using GrapeCity.Spreadsheet;
using ReviewSheet.RibbonCommands.InsertCommands.Base;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
  class BatchHeader : StarterTable
  {
      public override void Do(ReviewSheetControl reviewSheetControl)
      {
          var book = reviewSheetControl.Spread.AsWorkbook();
          AddStyles(book);
          IWorksheet ws = book.ActiveSheet;


          int row = ws.ActiveCell.Row;
          // Row 0 holds the markers written below; starting the block there would overwrite the
          // marker at column col with the first key.
          if (row == 0)
              row++;

          int col = ws.ActiveCell.Column;
          // Column 0 also holds a marker, so the block starts at column 1 or later.
          if (col == 0)
              col++;
          ws.Cells[0, 0].Value = "HIDE";
          ws.Cells[0, col].Value = "HIDE";

          const HorizontalAlignment hAlign = HorizontalAlignment.Left;

          // With the cursor at A1, rows 1 to 4 are filled: key in column 1, label in column 2, and
          // value merged over columns 3 to 12.
          CellItem(row++, col, "BatchName",               "Batch",    StarterStyles.Default,  hAlign);
          CellItem(row++, col, "BatchDataPathFileName",   "Batch path", StarterStyles.Default, hAlign);
          CellItem(row++, col, "AnalysisTimeStamp",       "Analyzed", StarterStyles.DateTime, hAlign);
          CellItem(row++, col, "AnalystName",             "Analyzer", StarterStyles.Default,  hAlign);

          // Writes key, bold label and value across three cells from column c; the value cell
          // merges ten columns.
          void CellItem(int r, int c, string columnName, string friendlyName, StarterStyles style, HorizontalAlignment horizontalAlignment)
          {
              ws.Cells[r, c++].Value = columnName;
              var friendlyNameCell = ws.Cells[r, c++];
              friendlyNameCell.Value = friendlyName;
              friendlyNameCell.Font.Bold = true;
              var item = ws.Cells[r, c++];
              item.Formula = "=MH.Batch(" + item.Offset( 0, -2).Address() + ")";
              item.Resize(1, 10).Merge();
              item.ApplyStyle($"{style}");
              item.HorizontalAlignment = horizontalAlignment;
          }

      }
  }
}
