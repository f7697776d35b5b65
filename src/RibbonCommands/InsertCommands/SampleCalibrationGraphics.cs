/*
 * Asks for a column count, then lays out one calibration graphic per method compound in a grid
 * near the active cell. InputDialogResult limits the entry to 1 to 1000 and stores it in
 * _colCount, which Do then uses as the grid width. Do writes a data-file-name formula, leaves a
 * gap row, and fills the grid left to right. Each grid cell takes two sheet rows: the compound
 * name, then a VF.Calibration formula that reads that name and the shared data-file cell.
 */
using GrapeCity.Spreadsheet;
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
	class SampleCalibrationGraphics : Base.StarterTable
	{
		int _colCount = 3;

		protected override DialogResult InputDialogResult(ReviewSheetControl reviewSheet)
		{
			return ReviewSheet.Utilities.QueryInt.ShowDialog(reviewSheet.FindForm(), ReviewSheet.AddIn.ProductName, "Column count?", ref _colCount, 1, 1000);
		}

		public override void Do(ReviewSheetControl reviewSheetControl)
		{
			// Get current data file name and method compound list
			List<string> compoundNames = ReviewSheet.Functions.FunctionContext.GetMethodCompoundNames();

			IWorkbook workbook = reviewSheetControl.Spread.AsWorkbook();
			SheetView spreadSheet = reviewSheetControl.Spread.ActiveSheet;
			AddStyles(workbook);

			IWorksheet ws = spreadSheet.AsWorksheet();

			//start one row down
			int r = ws.ActiveCell.Row + 1;
			if (r == 0) ++r;
			// Each grid row uses two sheet rows; for example 10 compounds over 3 columns adds
			// 6 + 10 rows.
			ws.RowCount = Math.Max(ws.RowCount, r + 2 * (compoundNames.Count/_colCount) + 10);

			int c = ws.ActiveCell.Column;
			if (c == 0) ++c;
			//some formulas require col 0 at least
			++c;
			ws.Cells[0, 0].Value = "HIDE";
			ws.Cells[0, 1].Value = "HIDE";


			ws.Cells[r, 0].Value = "HIDE";

			IRange dataFileNameCell = ws.Cells[r, c];
			dataFileNameCell.Formula = @"=MH.DataFileName";
			// Skips the row after the file name cell so the grid starts two rows below it.
			r += 2;

			for (int i = 0, col = c, row = r; i < compoundNames.Count; ++i)
			{
				// The graphic goes in the row under each name, so that row and its column are
				// enlarged.
				spreadSheet.Rows[row + 1].Height = (float) 200.0;
				spreadSheet.Columns[col].Width = (float) 300.0;

				IRange compoundNameCell = ws.Cells[row, col];
				compoundNameCell.Value = compoundNames[i];

				ws.Cells[row + 1, col].Formula = @"VF.Calibration("
													+ dataFileNameCell.Address(true, true) + ReviewSheetControl.ListSeparator
													+ compoundNameCell.Address(true, false) + ReviewSheetControl.ListSeparator
													+ "False)";

				// With c = 3 and _colCount = 3, the third compound moves col to 6; (6 - 3) % 3 ==
				// 0, so col goes back to 3 and row moves down one grid row.
				if ((++col - c) % _colCount == 0)
				{
					col = c;
					row += 2;
				}
			}
			reviewSheetControl.DelayInvalidate();
		}
	}
}
