using GrapeCity.Spreadsheet;
using ReviewSheet.RibbonCommands.InsertCommands.Base;
using System;
using System.Collections.Generic;

namespace ReviewSheet.RibbonCommands.InsertCommands
{
	/// <summary>
	/// Inserts a table for the current compound across batch samples: one column per field, a fixed
	/// block of sample rows, each cell pulling its value through MH.Compound.
	/// </summary>
	internal class CompoundSampleTable : StarterTable
	{
		public override void Do(ReviewSheetControl reviewSheetControl)
		{
			// Rows are written for this fixed count whatever the batch size; rows with no batch
			// sample are hidden by the HideIfError formulas below.
			int sampleRowCount = 100;

			List<string> samples = ReviewSheet.Functions.FunctionContext.GetBatchSamples();

			IWorkbook workbook = reviewSheetControl.Spread.AsWorkbook();
			AddStyles(workbook);

			IWorksheet ws = workbook.ActiveSheet;

			//start one row down, if ActiveCell is in row 0, start at row 1
			//for whatever reason, if you start at 0, it messes up the borders drawn below
			int r = ws.ActiveCell.Row;
			if (r == 0) ++r;
			// Grows the sheet so the table fits below the start row, with ten spare rows, and
			// never shrinks it.
			ws.RowCount = Math.Max(ws.RowCount, r + Math.Max(samples.Count, sampleRowCount) + 10);

			int c = ws.ActiveCell.Column;
			if (c == 0) ++c;

			ws.Cells[0, 0].Value = "HIDE";
			ws.Cells[0, 1].Value = "HIDE";
			//move past row and column headers
			++c;
			//this is used by some VFs and has to be on the left
			ws.Cells[r, 0].Value = "HIDE";
			IRange compoundNameCell = ws.Cells[r, c];
			// Each value formula points at this cell with an absolute address, so the whole table
			// follows whichever compound it shows.
			compoundNameCell.Formula = @"=MH.CompoundName";

			// Runs before the data columns because their formulas read the file name cell of the
			// same row, and it moves c past the File column.
			IRange dataFileNameCell = AddFileName(r, ref c);
			AddColumn(r, c++, "SAMPLE.SampleName", "Sample", StarterStyles.Default, HorizontalAlignment.Left);
			AddColumn(r, c++, "SAMPLE.SampleType", "Type", StarterStyles.Default, HorizontalAlignment.Left);
			AddColumn(r, c++, "PEAK.RetentionTime", "RT Act", StarterStyles.RetentionTime, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.TargetResponse", "Resp", StarterStyles.Response, HorizontalAlignment.Right);
			AddColumn(r, c++, "ISTD.PEAK.TargetResponse", "IS Resp", StarterStyles.Response, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.FinalConcentration", "FConc", StarterStyles.Concentration, HorizontalAlignment.Right);
			AddColumn(r, c++, "PEAK.Accuracy", "Accuracy", StarterStyles.Accuracy, HorizontalAlignment.Right);
			AddColumn(r, c++, "Q1.OutlierPeakNotFound", "Q1 Det", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q1.PEAK.OutlierQualifierOutOfLimits", "Q1 Out", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q2.OutlierPeakNotFound", "Q2 Det", StarterStyles.Default, HorizontalAlignment.Center);
			AddColumn(r, c++, "Q2.PEAK.OutlierQualifierOutOfLimits", "Q2 Out", StarterStyles.Default, HorizontalAlignment.Center);

			// Writes the File header one row below r, fills the file names as one array formula
			// under it, and returns the first file name cell.
			IRange AddFileName(int r, ref int c)
			{
				// Add column header
				IRange currentCell = ws.Cells[++r, c++];
				currentCell.Value = "File";
				currentCell.Font.Bold = true;

				// Fill in FileName formulas	
				IRange fileNameFirstCell = currentCell.Offset(1, 0);
				// Fill down directly here to avoid cumbersome conversion from FarPoint reference style to GrapeCity reference style.
				fileNameFirstCell.Resize(sampleRowCount, 1).FormulaArray = "=MH.Samples()";
				// Delete rows in which there is no valid batch sample.
				for (int ii = 0; ii < sampleRowCount; ii++)
				{
					// Puts the hide formula in the leftmost cell of each sample row, pointing at
					// that row's file name, so a row with no valid batch sample is hidden.
					fileNameFirstCell
						.EntireRow
						.Cells[0]
							.Offset(ii, 0)
								.Formula = $"MH.HideIfError({fileNameFirstCell.Offset(ii, 0).Address(true, true)})";
				}
				return fileNameFirstCell;
			}

			// Writes the field name in row r, the bold label in r+1, and the value formulas below,
			// and returns the field name cell.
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
				for (int ii = 0; ii < sampleRowCount; ii++)
				{
					// Moves to the file name cell of the row being filled so each value formula
					// reads its own sample.
					dataFileNameCell = ws.Cells[r, dataFileNameCell.Column];
					IRange compoundValueCell = ws.Cells[r++, c];
					// The field name is row-absolute and the file name is column-absolute, so a
					// copied formula keeps its header row and its File column.
					compoundValueCell.Formula = "=MH.Compound(" + columnNameCell.Address(true, false)
						+ ReviewSheetControl.ListSeparator + dataFileNameCell.Address(false, true)
						+ ReviewSheetControl.ListSeparator + compoundNameCell.Address(true, true) + ")";
					compoundValueCell.HorizontalAlignment = horizontalAlignment;
					compoundValueCell.ApplyStyle($"{style}");
					// border around each cell
					compoundValueCell.BorderAround(BorderLineStyle.Hair, Color.FromKnownColor(GrapeCity.Core.KnownColor.Gray));
				}
				return columnNameCell;
			}
		}
	}
}
