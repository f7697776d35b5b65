using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GrapeCity.Spreadsheet;
using ReviewSheet.Batch;
using ReviewSheet.Reporting;

namespace ReviewSheet
{
    public partial class ReviewSheetControl
    {
        /// <summary>
        /// Writes one report per item. Each item (the batch; a sample's data file name for
        /// <see cref="MySample"/>; a compound name for <see cref="MyCompound"/>) is made the
        /// current one as the sheets read it (MH.DataFileName, MH.CompoundName), the workbook is
        /// recalculated and exported under the item's name, and the workbook the exporter changed
        /// is restored. Items that <paramref name="reportTableFilter"/> rejects are skipped;
        /// <paramref name="progress"/> receives the percentage done after each item.
        /// </summary>
        public void Report<T>(Exporter exporter, IEnumerable<string> items, string[] sheetNames,
            Func<string, bool> reportTableFilter = null, IProgress<int> progress = null,
            string additionalFolder = null, string command = null)
        {
            var reportItems = items.Where(i => reportTableFilter == null || reportTableFilter(i)).ToList();
            var openFolder = exporter.OpenFolder;
            var activeSheetIndex = Spread.ActiveSheetIndex;
            var saved = new MemoryStream();
            Spread.SaveExcel(saved);

            try
            {
                for (int i = 0; i < reportItems.Count; i++)
                {
                    if (typeof(T) == typeof(MySample)) CurrentDataFileNameOverride = reportItems[i];
                    else if (typeof(T) == typeof(MyCompound)) CurrentCompoundNameOverride = reportItems[i];
                    Calculate();

                    // The folder is opened once, after the last file.
                    exporter.OpenFolder = openFolder && i == reportItems.Count - 1;
                    try
                    {
                        exporter.Export(reportItems[i], sheetNames, additionalFolder, command);
                    }
                    finally
                    {
                        // The exporter turned formulas into values and deleted sheets.
                        saved.Position = 0;
                        Spread.OpenExcel(saved);
                        Spread.ActiveSheetIndex = activeSheetIndex;
                    }

                    progress?.Report((i + 1) * 100 / reportItems.Count);
                }
            }
            finally
            {
                exporter.OpenFolder = openFolder;
                CurrentDataFileNameOverride = null;
                CurrentCompoundNameOverride = null;
                Calculate();
            }
        }

        /// <summary>
        /// Carries out the workbook's defined export; defines one first when there is none.
        /// </summary>
        public void DefinedExport()
        {
            var definition = ReportDefinition.Load(this, DefineExport.WorkbookName) ?? DefineExport.ShowTheDialog(this);
            if (definition == null) return;
            Report<MyBatch>(definition.CreateExporter(this), new[] { definition.Name }, definition.SheetNames,
                additionalFolder: definition.AdditionalFolder, command: definition.Command);
        }

        /// <summary>
        /// Carries out the workbook's defined report; defines one first when there is none.
        /// </summary>
        public void DefinedReport()
        {
            var definition = ReportDefinition.Load(this, DefineReport.WorkbookName) ?? DefineReport.ShowTheDialog(this);
            if (definition == null) return;
            var exporter = definition.CreateExporter(this);
            var (folder, command) = (definition.AdditionalFolder, definition.Command);
            if (definition.Items == DefinitionItems.AllSamples)
                Report<MySample>(exporter, exporter.Samples(), definition.SheetNames, additionalFolder: folder, command: command);
            else if (definition.Items == DefinitionItems.AllCompounds)
                Report<MyCompound>(exporter, exporter.Compounds(), definition.SheetNames, additionalFolder: folder, command: command);
            else
                Report<MyBatch>(exporter, new[] { "Batch" }, definition.SheetNames, additionalFolder: folder, command: command);
        }

        /// <summary>
        /// Carries out the workbook's defined import: the tab-separated file replaces the content
        /// of the chosen sheet (added when missing). Numbers become numbers, the rest text.
        /// </summary>
        public void DefinedImport()
        {
            var definition = ReportDefinition.Load(this, DefineImport.WorkbookName) ?? DefineImport.ShowTheDialog(this);
            if (definition == null || definition.SheetNames.Length == 0) return;

            var lines = File.ReadAllLines(definition.Name);
            var workbook = Spread.AsWorkbook();
            var sheetName = definition.SheetNames[0];
            var sheet = workbook.Worksheets.Cast<IWorksheet>()
                            .FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                        ?? workbook.Worksheets.Add(sheetName);

            sheet.UsedRange.ClearContents();
            for (int row = 0; row < lines.Length; row++)
            {
                var fields = lines[row].Split('\t');
                for (int column = 0; column < fields.Length; column++)
                {
                    var text = fields[column];
                    if (text.Length == 0) continue;
                    // The TSV export writes in the invariant culture.
                    sheet.Cells[row, column].Value = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                        ? (object)number
                        : text;
                }
            }

            Calculate();
        }
    }
}
