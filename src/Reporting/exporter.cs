/*
 * Writes chosen worksheets of the review sheet's spreadsheet to a file, either as tab-separated
 * text or as a protected .xlsx workbook. Both exporters build the path with GetFileName, create
 * its folder, and stop quietly when DeleteIfExist returns false. Each one then changes the
 * control's own workbook before writing, by turning formulas into values and calling DeleteSheets.
 * After saving, both pass the file to PostProcess with the extra folder and command.
 */
using System;
using System.Linq;
using System.Text;
using ReviewSheet;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using FarPoint.Win.Spread.CellType;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.Reporting
{
    class TsvExporter : Exporter
    {
        public TsvExporter(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl)
        {

        }

        public override string Extension => ".tsv";

        private const char Separator = '\t';

        public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
        {
            var fileName = GetFileName(name);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            // A false result ends the export before the workbook or the culture is touched.
            if (!DeleteIfExist(fileName)) return;

            // save the current culture info and use the invariant culture because otherwise it won't save dates but will save doubles with commas
            var savedCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;

            // The finally block restores the culture even if conversion or writing throws, and
            // PostProcess runs only when writing succeeded.
            try { 
                var workbook = ReviewSheetControl.Spread.AsWorkbook();
                var content = new StringBuilder();

                ConvertAllFormulasToValues(sheetNames);
                DeleteSheets(sheetNames);

                foreach (var sheetName in sheetNames)
                {
                    var sheet = workbook.Worksheets[sheetName];
                    IRange range = sheet.UsedRange;
                    // Indexes are relative to UsedRange, so a sheet whose data starts at C3 is
                    // read from C3. Rows from every listed sheet are appended one after another,
                    // with nothing between sheets.
                    for (int rowIndex = 0; rowIndex < range.Rows.Count; rowIndex++)
                    {
                        for (int colIndex = 0; colIndex < range.Columns.Count; colIndex++)
                        {
                            IRange cell = range.Cells[rowIndex, colIndex];
                            content.Append(cell.FormattedValue);
                            // Tabs go only between cells, so a row holding a and b becomes a, a
                            // tab, b, and then the newline from AppendLine, with no trailing tab.
                            if (colIndex < range.Columns.Count - 1) content.Append(Separator);
                        }
                        content.AppendLine();
                    }
                }

                File.WriteAllText(fileName, $"{content}");
            }
            finally {
                // restore the current culture
                System.Globalization.CultureInfo.CurrentCulture = savedCultureInfo;
            }

            PostProcess(fileName, additionalFolder, command);
        }
    }

    class ExcelExporter : Exporter
    {
        public ExcelExporter(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl)
        {

        }

        public override string Extension => ".xlsx";

        public override void Export(string name, string[] sheetNames, string additionalFolder, string command)
        {
            var fileName = GetFileName(name);
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            if (!DeleteIfExist(fileName)) return;

            ConvertVfDynamicArrayToFixedArray(sheetNames);
            ConvertVfFunctionsToShapes(sheetNames);
            ConvertAllFormulasToValues(sheetNames);
            DeleteSheets(sheetNames);

            // Every remaining sheet has all of its cells locked and is protected with a new random
            // GUID password that this method does not store.
            foreach (var sheet in ReviewSheetControl.Spread.AsWorkbook().Worksheets)
            {
                sheet.Cells.Locked = true;
                sheet.Protect((WorksheetLocks)15335, Guid.NewGuid().ToString());
            }

            // The workbook's structure and windows are protected the same way, with another new
            // GUID password.
            ReviewSheetControl.Spread.AsWorkbook().Protect(WorkbookLocks.Structure | WorkbookLocks.Windows,
                Guid.NewGuid().ToString());


            ReviewSheetControl.Spread.SaveExcel(fileName, FarPoint.Excel.ExcelSaveFlags.UseOOXMLFormat);

            PostProcess(fileName, additionalFolder, command);

            // Printing and opening happen only after PostProcess, and both go through the shell's
            // handling of the saved file.
            if (PrintFile)
                Process.Start(new ProcessStartInfo(fileName) { Verb = "Print" });
            if (OpenFile)
            {
                Process.Start(fileName);
            }
        }
    }
}
