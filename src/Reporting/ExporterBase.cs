using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using GrapeCity.Spreadsheet;

namespace ReviewSheet.Reporting
{
    /// <summary>
    /// Base of the report writers: the file's place, the workbook's preparation, the file's
    /// post-processing.
    /// </summary>
    public abstract class Exporter
    {
        public const string ReportsFolderName = "Reports";

        protected Exporter(ReviewSheetControl reviewSheetControl)
        {
            ReviewSheetControl = reviewSheetControl;
        }

        public ReviewSheetControl ReviewSheetControl { get; }

        public abstract string Extension { get; }

        public bool OpenFile { get; set; }

        /// <summary>
        /// The per-item commands keep this default: their files are many, their folder is one.
        /// </summary>
        public bool OpenFolder { get; set; } = true;

        public bool PrintFile { get; set; }

        public abstract void Export(string name, string[] sheetNames, string additionalFolder, string command);

        /// <summary>
        /// The reports folder beside the batch file, the item's name ('_' for characters a file
        /// name cannot hold) and the extension.
        /// </summary>
        public string GetFileName(string name)
        {
            var batchFilePath = (string)ReviewSheetControl.MyBatch["BatchFilePath"];
            var fileName = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(batchFilePath)), ReportsFolderName, fileName + Extension);
        }

        /// <summary>
        /// False when an older file exists and cannot be deleted.
        /// </summary>
        public bool DeleteIfExist(string fileName)
        {
            if (!File.Exists(fileName)) return true;
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void ConvertAllFormulasToValues(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                // Spilled cells have no formula but lose their value with the anchor's formula,
                // so every value is read first and written back after the formulas are cleared.
                var values = Cells(sheet).Where(c => c.HasFormula || c.Value != null).Select(c => (Cell: c, c.Value)).ToList();
                foreach (var (cell, _) in values.Where(v => v.Cell.HasFormula).ToList()) cell.ClearContents();
                foreach (var (cell, value) in values) cell.Value = value;
            }
        }

        /// <summary>
        /// A VF formula spilling a dynamic array becomes a fixed array of the spilled size, so
        /// each of its cells becomes a picture of its own.
        /// </summary>
        public void ConvertVfDynamicArrayToFixedArray(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                foreach (var cell in Cells(sheet).Where(c => c.HasFormula && !c.HasArray && c.Formula.Contains("VF.")).ToList())
                {
                    var spill = sheet.GetDynamicArrayRange(cell.Row, cell.Column, false, false);
                    if (spill.IsEmpty() || spill.RowCount * spill.ColumnCount == 1) continue;
                    var formula = cell.Formula;
                    var range = sheet.Range(spill.Row, spill.Column, spill.RowCount, spill.ColumnCount);
                    range.ClearContents();
                    range.FormulaArray = formula;
                }
            }
            ReviewSheetControl.Spread.AsWorkbook().Calculate();
        }

        /// <summary>
        /// Each cell holding a visual (a VF result) is drawn into a picture of the cell's size at
        /// that cell and then cleared.
        /// </summary>
        public void ConvertVfFunctionsToShapes(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                var view = ReviewSheetControl.Spread.Sheets[sheet.Name];
                var visuals = Cells(sheet).Where(c => c.Value is IVisualValue).ToList();
                foreach (var cell in visuals)
                {
                    var span = view.Cells[cell.Row, cell.Column];
                    int width = 0, height = 0;
                    for (int c = 0; c < Math.Max(1, span.ColumnSpan); c++) width += (int)view.Columns[cell.Column + c].Width;
                    for (int r = 0; r < Math.Max(1, span.RowSpan); r++) height += (int)view.Rows[cell.Row + r].Height;
                    var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(System.Drawing.Color.White);
                        ((IVisualValue)cell.Value).Draw(graphics, new Rectangle(Point.Empty, bitmap.Size), sheet.Name, cell.Row, cell.Column);
                    }
                    sheet.AddPicture(bitmap, cell.Row, cell.Column);
                }
                // Cleared after all are drawn: a visual may read its neighbours.
                visuals.ForEach(c => c.ClearContents());
            }
        }

        /// <summary>
        /// Deletes the sheets that are not listed.
        /// </summary>
        public void DeleteSheets(string[] sheetNames)
        {
            var workbook = ReviewSheetControl.Spread.AsWorkbook();
            foreach (var sheet in workbook.Worksheets.Where(s => !sheetNames.Contains(s.Name, StringComparer.OrdinalIgnoreCase)).ToList())
                sheet.Delete();
        }

        /// <summary>
        /// Copies the file into the additional folder, runs the command with the file as its
        /// argument (waiting for it), opens the reports folder when asked.
        /// </summary>
        public void PostProcess(string fileName, string additionalFolder, string command)
        {
            if (!string.IsNullOrWhiteSpace(additionalFolder))
            {
                Directory.CreateDirectory(additionalFolder);
                File.Copy(fileName, Path.Combine(additionalFolder, Path.GetFileName(fileName)), true);
            }

            if (!string.IsNullOrWhiteSpace(command))
                System.Diagnostics.Process.Start(new ProcessStartInfo(command, $"\"{fileName}\"") { UseShellExecute = false })?.WaitForExit();

            if (OpenFolder)
                Process.Start(Path.GetDirectoryName(fileName));
        }

        /// <summary>
        /// The batch's data file names in acquisition order.
        /// </summary>
        public string[] Samples()
        {
            return ReviewSheetControl.MyBatch.Samples.Values.OrderBy(s => s.AcqDateTime).Select(s => s.DataFileName).ToArray();
        }

        /// <summary>
        /// The batch's compound names, each once, in compound ID order.
        /// </summary>
        public string[] Compounds()
        {
            return ReviewSheetControl.MyBatch.Compounds.Values.OrderBy(c => c.CompoundID).Select(c => c.CompoundName).Distinct().ToArray();
        }

        /// <summary>
        /// Hands a file or folder to the operating system; named so that the exporters'
        /// Process.Start calls come here. Mono's shell execute never reaches xdg-open, so off
        /// Windows xdg-open (or lp to print) is started directly.
        /// </summary>
        protected static class Process
        {
            public static void Start(string fileName) => Start(new ProcessStartInfo(fileName));

            public static void Start(ProcessStartInfo info)
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    info = new ProcessStartInfo(info.Verb == "Print" ? "lp" : "xdg-open", $"\"{info.FileName}\"") { UseShellExecute = false };
                System.Diagnostics.Process.Start(info)?.Dispose();
            }
        }

        IEnumerable<IWorksheet> Worksheets(string[] sheetNames)
        {
            return ReviewSheetControl.Spread.AsWorkbook().Worksheets.Where(s => sheetNames.Contains(s.Name, StringComparer.OrdinalIgnoreCase)).ToList();
        }

        static IEnumerable<IRange> Cells(IWorksheet sheet)
        {
            var range = sheet.UsedRange;
            for (int r = 0; r < range.Rows.Count; r++)
                for (int c = 0; c < range.Columns.Count; c++)
                    yield return range.Cells[r, c];
        }
    }
}
