/*
 * Builds a table of compound results for the current data file, starting at the active cell. The
 * first column lists the method's compound names. Each later column holds a field name, a bold
 * label, and one MH.Compound formula per compound. Each formula combines the column's field name,
 * one shared MH.DataFileName cell and the compound name in its own row. AddCompoundName has to run
 * before AddColumn, because the formulas need compoundNameCell for the column of names. Every
 * AddColumn call starts at the same top row r.
 */
using GrapeCity.Spreadsheet;
using ReviewSheet.Functions;
using ReviewSheet.RibbonCommands.InsertCommands.Base;
using System.Collections.Generic;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
	internal class SampleCompoundTable : StarterTable
	{
		public override void Do(ReviewSheetControl reviewSheetControl)
		{
			List<string> compounds = FunctionContext.GetMethodCompoundNames();

			IWorkbook workbook = reviewSheetControl.Spread.AsWorkbook();
			AddStyles(workbook);

			IWorksheet ws = workbook.ActiveSheet;

			//start one row down, if ActiveCell is in row 0, start at row 1
			//for whatever reason, if you start at 0, it messes up the borders drawn below
			int r = ws.ActiveCell.Row;
			if (r == 0) ++r;
			// Adds rows for the header rows and every compound, plus ten spare rows, and never
			// shrinks the sheet.
			ws.RowCount = System.Math.Max(ws.RowCount, r + compounds.Count + 10);

			int c = ws.ActiveCell.Column;
			if (c == 0) ++c;
			//some formulas require col 0 at least
			++c;
			ws.Cells[0, 0].Value = "HIDE";
			ws.Cells[0, 1].Value = "HIDE";

			ws.Cells[r, 0].Value = "HIDE";
			IRange dataFileNameCell = ws.Cells[r, c];
			dataFileNameCell.Formula = @"=MH.DataFileName";

			// With r = 5 and c = 3, the file name is at (5,3), "Compound" at (6,3) and the names
			// from (7,3). c comes back as 4, so the first AddColumn puts its field name at (5,4),
			// its label at (6,4) and its formulas from (7,4).
			IRange compoundNameCell = AddCompoundName(r, ref c);
			AddColumn(r, c++, "CompoundType", "Type", StarterStyles.Default, HorizontalAlignment.Left);
			AddColumn(r, c++, "ISTD.CompoundName", "ISTD", StarterStyles.Default, HorizontalAlignment.Left);
			AddColumn(r, c++, "RetentionTime", "RT Exp", StarterStyles.RetentionTime, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.RetentionTime", "RT Act", StarterStyles.RetentionTime, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.TargetResponse", "Resp", StarterStyles.Response, HorizontalAlignment.Right);
			AddColumn(r, c++, "ISTD.PEAK.TargetResponse", "IS Resp", StarterStyles.Response, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.FinalConcentration", "FConc", StarterStyles.Concentration, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.Accuracy", "Accuracy", StarterStyles.Accuracy, HorizontalAlignment.Right);
			AddColumn(r, c++, "Q1.OutlierPeakNotFound", "Q1 Det", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q1.PEAK.OutlierQualifierOutOfLimits", "Q1 Out", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q2.OutlierPeakNotFound", "Q2 Det", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q2.PEAK.OutlierQualifierOutOfLimits", "Q2 Out", StarterStyles.Default, HorizontalAlignment.Center);

            // The ++r changes only the local copy, so the header sits one row below the caller's
            // r.
            IRange AddCompoundName(int r, ref int c)
			{
				// Add column header
				IRange currentCell = ws.Cells[++r, c++];
				currentCell.Value = "Compound";
				currentCell.Font.Bold = true;

				// Fill in Compound formulas	
				IRange compoundNameFirstCell = currentCell.Offset(1, 0);
				// An empty compound list leaves only the header, and every AddColumn then writes
				// no formulas.
				for (int ii = 0; ii < compounds.Count; ii++)
				{
					compoundNameFirstCell.Offset(ii, 0).Value = compounds[ii];
				}
				return compoundNameFirstCell;
			}

			IRange AddColumn(int r, int c, string columnName, string friendlyName, StarterStyles style, HorizontalAlignment horizontalAlignment = HorizontalAlignment.Center)
			{
				// Add column name
				IRange columnNameCell = ws.Cells[r++, c];
				columnNameCell.Value = columnName;

				// Turn off colorizing for column names
				StyleFormat overrideFormat = StyleFormat.Empty;
				Alignment overrideAlignment = Alignment.Empty;
				overrideAlignment.ShrinkToFit = false;
				overrideFormat.Alignment = overrideAlignment;
				columnNameCell.ApplyStyleFormat(ref overrideFormat);

				// Add friendly name
				IRange friendlyNameCell = ws.Cells[r++, c];
				friendlyNameCell.Value = friendlyName;
				friendlyNameCell.Font.Bold = true;
				friendlyNameCell.HorizontalAlignment = horizontalAlignment;

				// Add Compound formulas
				for (int ii = 0; ii < compounds.Count; ii++)
				{
					// Points compoundNameCell at the name in the current row so that each formula
					// reads its own compound. It keeps the name column but leaves the variable on
					// the last row it reached.
					compoundNameCell = ws.Cells[r, compoundNameCell.Column];
					IRange compoundValueCell = ws.Cells[r++, c];
					compoundValueCell.Formula = "=MH.Compound(" + columnNameCell.Address(true, false)
						+ ReviewSheetControl.ListSeparator + dataFileNameCell.Address(true, true)
						+ ReviewSheetControl.ListSeparator + compoundNameCell.Address(false, true) + ")";
					compoundValueCell.HorizontalAlignment = horizontalAlignment;
					compoundValueCell.ApplyStyle($"{style}");
					// border around each cell
					compoundValueCell.BorderAround(BorderLineStyle.Hair, Color.FromKnownColor(GrapeCity.Core.KnownColor.Gray));
				}
				// Returns the field-name cell. Each formula reads it through a reference that
				// keeps its row fixed.
				return columnNameCell;
			}
		}
	}
}
