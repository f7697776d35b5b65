/*
 * Writes a vertical sample header at the active cell, followed by a sample graphic. Each header
 * row holds a field name in column c, a bold label in c+1, and a value in c+2 merged across three
 * cells. The first AddHeader call runs while dataFileNameCell is still null, so it writes the
 * MH.DataFileName formula it is given. Its result then becomes dataFileNameCell, and every later
 * row reads MH.Sample of its own field name and that cell. So the file-name row has to come first.
 */
using FarPoint.Win.Spread;
using GrapeCity.Spreadsheet;
using ReviewSheet.RibbonCommands.InsertCommands.Base;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
	internal class SampleHeader : StarterTable
	{
		public override void Do(ReviewSheetControl reviewSheetControl)
		{
			IRange dataFileNameCell = null;

			IWorkbook workbook = reviewSheetControl.Spread.AsWorkbook();
			SheetView spreadSheet = reviewSheetControl.Spread.ActiveSheet;
			AddStyles(workbook);

			IWorksheet ws = workbook.ActiveSheet;

			int r = ws.ActiveCell.Row;
			if (r == 0) ++r;

			int c = ws.ActiveCell.Column;
			if (c == 0) c++;

			ws.Cells[0, 0].Value = "HIDE";
			// The row-0 marker is placed in column c here, not column 1.
			ws.Cells[0, c].Value = "HIDE";

			dataFileNameCell = AddHeader(r++, c,
				"DataFileName", "File", StarterStyles.Default,
				HorizontalAlignment.Left,
				@"=MH.DataFileName");
			//use original as the template for adding other headers
			AddHeader(r++, c,
				"SampleName", "Sample", StarterStyles.Default,
				HorizontalAlignment.Left);
			AddHeader(r++, c,
				"SampleType", "Type", StarterStyles.Default,
				HorizontalAlignment.Left);
			AddHeader(r++, c,
				"SampleInformation", "Info", StarterStyles.Default,
				HorizontalAlignment.Left);
			AddHeader(r++, c,
				"AcqDateTime", "Acquired", StarterStyles.DateTime,
				HorizontalAlignment.Left);
			AddHeader(r++, c,
				"AcqMethodFileName", "Method", StarterStyles.Default,
				HorizontalAlignment.Left);
			// Leaves one blank row between the header block and the graphic.
			++r;
			SampleGraphic(spreadSheet, dataFileNameCell, r++, c + 1, 10);


            IRange AddHeader(int r, int c, string columnName, string friendlyName,
                StarterStyles style, HorizontalAlignment horizontalAlignment,
                string formula = null)
            {
                // Add column name
                ws.Cells[r, c++].Value = columnName;

                IRange friendlyNameCell = ws.Cells[r, c++];
                friendlyNameCell.Value = friendlyName;
                friendlyNameCell.Font.Bold = true;

                //get all values from the dataFileNameCell
                IRange valueCell = ws.Cells[r, c++];
                // Offset(0, -2) moves back from c+2 to the field-name cell in column c, so the
                // formula passes this row's own field name.
                valueCell.Formula = dataFileNameCell is null
                                                    ? formula
                                                    : "=MH.Sample(" + valueCell.Offset(0, -2).Address(false, false)
                                                        + ReviewSheetControl.ListSeparator + dataFileNameCell.Address(true, true) + ")";
                // Merge value cells so they are on the same row
                valueCell
                    .Resize(1, 3)
                    .Merge(true, true, false);
                valueCell.ApplyStyle($"{style}");
                valueCell.HorizontalAlignment = horizontalAlignment;

                return valueCell;
            }
        }
		/// <summary>
		/// Uses the SheetView cell so it can set ColumnSpan. The graphic row is 200 high and spans
		/// colSpan columns from column c.
		/// </summary>
		private static void SampleGraphic(SheetView sheet, IRange dataFileNameCell, int r, int c, int colSpan)
		{
			sheet.Rows[r].Height = (float) 200.0;

			Cell cell = sheet.Cells[r, c];
			cell.ColumnSpan = colSpan;
			cell.Formula = string.Format("VF.Sample({0}{1}{2})",
				dataFileNameCell.Address(true, true),
				ReviewSheetControl.ListSeparator,
				"False");
		}
	}
}
