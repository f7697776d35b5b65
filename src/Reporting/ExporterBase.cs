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
    /// Base of the report writers: where a report file goes, the preparation of the workbook
    /// before it is written, and what happens with the file afterwards.
    /// </summary>
    public abstract class Exporter
    {
        /// <summary>
        /// Folder beside the batch file that receives the reports.
        /// </summary>
        public const string ReportsFolderName = "Reports";

        protected Exporter(ReviewSheetControl reviewSheetControl)
        {
            ReviewSheetControl = reviewSheetControl;
        }

        public ReviewSheetControl ReviewSheetControl { get; }

        /// <summary>
        /// The file extension with its leading dot.
        /// </summary>
        public abstract string Extension { get; }

        /// <summary>
        /// Opens the written file. Only the two batch commands set it.
        /// </summary>
        public bool OpenFile { get; set; }

        /// <summary>
        /// Opens the reports folder after writing; the default of the per-item commands.
        /// </summary>
        public bool OpenFolder { get; set; } = true;

        public bool PrintFile { get; set; }

        /// <summary>
        /// Writes the listed sheets as a file named after <paramref name="name"/>.
        /// </summary>
        public abstract void Export(string name, string[] sheetNames, string additionalFolder, string command);

        /// <summary>
        /// The report file of an item: the reports folder beside the batch file, the item's name
        /// (characters a file name cannot hold become '_') and the extension.
        /// </summary>
        public string GetFileName(string name)
        {
            var batchFilePath = ReviewSheetControl.MyBatch?["BatchFilePath"] as string
                ?? ReviewSheetControl.UiState._AppCommandContext.BatchDataSet.GetFullBatchFilePath(ReviewSheetControl.UiState.CurrentBatchId);
            var folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(batchFilePath)), ReportsFolderName);
            var fileName = new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(folder, fileName + Extension);
        }

        /// <summary>
        /// Deletes an older file; false when it exists and cannot be deleted (open elsewhere,
        /// read-only).
        /// </summary>
        public bool DeleteIfExist(string fileName)
        {
            if (!File.Exists(fileName)) return true;
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces every formula of the listed sheets by its current value.
        /// </summary>
        public void ConvertAllFormulasToValues(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                var range = sheet.UsedRange;
                // All values are read before the first is written, so no formula is recalculated
                // from a neighbour that is already a plain value.
                var values = new List<(IRange Cell, object Value)>();
                for (int r = 0; r < range.Rows.Count; r++)
                {
                    for (int c = 0; c < range.Columns.Count; c++)
                    {
                        var cell = range.Cells[r, c];
                        if (cell.HasFormula) values.Add((cell, cell.Value));
                    }
                }

                foreach (var (cell, _) in values) cell.ClearContents();
                foreach (var (cell, value) in values) cell.Value = value;
            }
        }

        /// <summary>
        /// Gives each VF formula that spills a dynamic array a fixed array of the spilled size, so
        /// that every spilled cell is a cell of its own when it becomes a picture.
        /// </summary>
        public void ConvertVfDynamicArrayToFixedArray(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                var range = sheet.UsedRange;
                for (int r = 0; r < range.Rows.Count; r++)
                {
                    for (int c = 0; c < range.Columns.Count; c++)
                    {
                        var cell = range.Cells[r, c];
                        if (!cell.HasFormula || cell.HasArray || !IsVfFormula(cell.Formula)) continue;
                        var spill = sheet.GetDynamicArrayRange(cell.Row, cell.Column, false, false);
                        if (spill == null || spill.IsEmpty() || (spill.RowCount == 1 && spill.ColumnCount == 1)) continue;
                        var formula = cell.Formula;
                        var fixedRange = sheet.Range(spill.Row, spill.Column, spill.RowCount, spill.ColumnCount);
                        fixedRange.ClearContents();
                        fixedRange.FormulaArray = formula;
                    }
                }
                ReviewSheetControl.Spread.AsWorkbook().Calculate();
            }
        }

        /// <summary>
        /// Draws each cell whose value is a visual (a VF function's result) into a picture of the
        /// cell's size placed at that cell, then clears the cell.
        /// </summary>
        public void ConvertVfFunctionsToShapes(string[] sheetNames)
        {
            foreach (var sheet in Worksheets(sheetNames))
            {
                var view = ReviewSheetControl.Spread.Sheets[sheet.Name];
                var range = sheet.UsedRange;
                var visualCells = new List<(IRange Cell, IVisualValue Visual)>();
                for (int r = 0; r < range.Rows.Count; r++)
                {
                    for (int c = 0; c < range.Columns.Count; c++)
                    {
                        var cell = range.Cells[r, c];
                        if (cell.Value is IVisualValue visual) visualCells.Add((cell, visual));
                    }
                }

                foreach (var (cell, visual) in visualCells)
                {
                    var size = CellSize(view, cell.Row, cell.Column);
                    var bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.Clear(System.Drawing.Color.White);
                        visual.Draw(graphics, new Rectangle(Point.Empty, bitmap.Size), sheet.Name, cell.Row, cell.Column);
                    }
                    sheet.AddPicture(bitmap, cell.Row, cell.Column);
                }

                // Cleared only after every picture is drawn, since a visual may read its
                // neighbours, and an array's cells go together.
                foreach (var (cell, _) in visualCells) cell.ClearContents();
            }
        }

        /// <summary>
        /// Deletes every sheet that is not listed.
        /// </summary>
        public void DeleteSheets(string[] sheetNames)
        {
            var workbook = ReviewSheetControl.Spread.AsWorkbook();
            var unlisted = workbook.Worksheets.Cast<IWorksheet>()
                .Where(s => !sheetNames.Contains(s.Name, StringComparer.OrdinalIgnoreCase))
                .ToList();
            foreach (var sheet in unlisted) sheet.Delete();
        }

        /// <summary>
        /// Copies the written file into the additional folder, starts the command with the file
        /// as its argument and waits for it, and opens the reports folder when asked.
        /// </summary>
        public void PostProcess(string fileName, string additionalFolder, string command)
        {
            if (!string.IsNullOrWhiteSpace(additionalFolder))
            {
                Directory.CreateDirectory(additionalFolder);
                File.Copy(fileName, Path.Combine(additionalFolder, Path.GetFileName(fileName)), true);
            }

            if (!string.IsNullOrWhiteSpace(command))
            {
                using (var process = System.Diagnostics.Process.Start(new ProcessStartInfo(command, $"\"{fileName}\"") { UseShellExecute = false }))
                {
                    process?.WaitForExit();
                }
            }

            if (OpenFolder)
                Process.Start(Path.GetDirectoryName(fileName));
        }

        /// <summary>
        /// The data file names of the batch's samples in acquisition order.
        /// </summary>
        public string[] Samples()
        {
            return ReviewSheetControl.MyBatch.Samples.Values
                .OrderBy(s => s.AcqDateTime)
                .Select(s => s.DataFileName)
                .ToArray();
        }

        /// <summary>
        /// The batch's compound names, each once, in compound ID order.
        /// </summary>
        public string[] Compounds()
        {
            return ReviewSheetControl.MyBatch.Compounds.Values
                .OrderBy(c => c.CompoundID)
                .Select(c => c.CompoundName)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Hands files and folders to the operating system. Named like System.Diagnostics.Process
        /// so that the exporters' Process.Start calls come here: on Windows it is the shell's
        /// open (or print), elsewhere xdg-open (or lp), because Mono's shell execute never reaches
        /// xdg-open.
        /// </summary>
        protected static class Process
        {
            static bool Windows => Environment.OSVersion.Platform == PlatformID.Win32NT;

            public static void Start(string fileName)
            {
                Start(new ProcessStartInfo(fileName));
            }

            public static void Start(ProcessStartInfo info)
            {
                if (Windows)
                {
                    System.Diagnostics.Process.Start(info)?.Dispose();
                    return;
                }

                var program = info.Verb == "Print" ? "lp" : "xdg-open";
                System.Diagnostics.Process.Start(new ProcessStartInfo(program, $"\"{info.FileName}\"") { UseShellExecute = false })?.Dispose();
            }
        }

        IEnumerable<IWorksheet> Worksheets(string[] sheetNames)
        {
            var workbook = ReviewSheetControl.Spread.AsWorkbook();
            return workbook.Worksheets.Cast<IWorksheet>()
                .Where(s => sheetNames.Contains(s.Name, StringComparer.OrdinalIgnoreCase))
                .ToList();
        }

        static bool IsVfFormula(string formula)
        {
            return formula != null && formula.IndexOf("VF.", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// The pixel size of a cell, including the columns and rows its span covers.
        /// </summary>
        static Size CellSize(FarPoint.Win.Spread.SheetView view, int row, int column)
        {
            var cell = view.Cells[row, column];
            int width = 0, height = 0;
            for (int c = column; c < column + Math.Max(1, cell.ColumnSpan); c++) width += (int)view.Columns[c].Width;
            for (int r = row; r < row + Math.Max(1, cell.RowSpan); r++) height += (int)view.Rows[r].Height;
            return new Size(width, height);
        }
    }
}
