/*
 * Tests exporting and reporting a computed review sheet: TSV, Excel and PDF exports, per-sample
 * and per-compound reports, stored export and import definitions, their dialogs, and the PDF
 * ribbon command. The constructor copies the example batch into a new temporary folder, opens the
 * copy, builds a two-sheet workbook and calculates it, so each test starts from the same computed
 * sheet and writes its reports under the copy. Dispose closes the control and deletes the copy.
 * Quiet switches off opening the written file and its folder for the exporters that tests call
 * directly.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using ClosedXML.Excel;
using GrapeCity.Spreadsheet;
using ReviewSheet.Batch;
using ReviewSheet.Reporting;
using Xunit;

namespace ReviewSheet.Tests
{
    /// <summary>
    /// Exports and reports of a computed sheet on a copy of the example batch, so the reports
    /// folder beside the batch file is a temporary one.
    /// </summary>
    public class ReportTests : IDisposable
    {
        /// <summary>
        /// xunit makes a new instance for each test, so each test gets its own GUID-named copy of
        /// the batch and its own reports folder.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "ReportTests" + Guid.NewGuid().ToString("N"));
        readonly ReviewSheetControl _control;

        public ReportTests()
        {
            var source = Path.GetDirectoryName(ExampleBatch.Path);
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cutting the source path and its separator off leaves the relative path, so
                // subfolders of the batch come back under the copy.
                var target = Path.Combine(_folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            var uiState = new UIState();
            // Opening the copy instead of the original makes the reports folder beside the batch
            // file a temporary one.
            uiState.OpenBatch(Path.Combine(_folder, Path.GetFileName(ExampleBatch.Path)));
            _control = new ReviewSheetControl(uiState);

            // Sheet "Report": the current sample, its type and a computed number; sheet "Other"
            // is left out of every export.
            var sheet = Workbook.Worksheets[0];
            sheet.Name = "Report";
            // Row 1 holds the current data file name and its sample type; row 2 holds a label and
            // a formula that calculates to 6. The tests use these to check that values, not
            // formulas, get written.
            sheet.Cells[0, 0].Formula = "=MH.DataFileName";
            sheet.Cells[0, 1].Formula = "=MH.Sample(\"SampleType\",MH.DataFileName)";
            sheet.Cells[1, 0].Value = "Six";
            sheet.Cells[1, 1].Formula = "=2*3";
            // The sheet order Report, Other is what the first test expects to find again after a
            // report.
            Workbook.Worksheets.Add("Other").Cells[0, 0].Value = "other";
            // Calculates once so the cells hold values before any test exports them.
            _control.Calculate();
        }

        /// <summary>
        /// Read through the control on each use instead of being kept in a field, because tests
        /// read the workbook again after a report restores it.
        /// </summary>
        IWorkbook Workbook => _control.Spread.AsWorkbook();

        string Reports => Path.Combine(_folder, Exporter.ReportsFolderName);

        public void Dispose()
        {
            _control.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Returns the same exporter, so it can be wrapped where it is passed.
        /// </summary>
        T Quiet<T>(T exporter) where T : Exporter
        {
            exporter.OpenFile = false;
            exporter.OpenFolder = false;
            return exporter;
        }

        [Fact]
        public void TsvExportWritesTheValuesAsShownWithTabsOnlyBetweenColumns()
        {
            var current = _control.GetCurrentDataFileName();
            var exporter = Quiet(new TsvExporter(_control));

            // Writes one file for the item Batch, from the Report sheet only.
            _control.Report<MyBatch>(exporter, new[] { "Batch" }, new[] { "Report" });

            var lines = File.ReadAllLines(Path.Combine(Reports, "Batch.tsv"));
            // Values appear as shown: the sample type formula gives its text and =2*3 gives 6.
            Assert.Equal(new[] { current + "\t" + _control.MyBatch.GetSample(current).SampleTypeText, "Six\t6" }, lines);
            // The report restored the workbook: formulas and the other sheet are back.
            Assert.Equal("=2*3", Workbook.Worksheets["Report"].Cells[1, 1].Formula);
            Assert.Equal(new[] { "Report", "Other" }, _control.SheetNames());
        }

        [Fact]
        public void ExcelExportHoldsValuesOfTheListedSheetsAndVfCellsAsPictures()
        {
            var sheet = Workbook.Worksheets["Report"];
            sheet.Cells[3, 0].Formula = "=VF.Calibration(MH.DataFileName,\"Atrazine\",FALSE)";
            _control.Calculate();

            // Only Report is listed, so Other must not reach the file.
            _control.Report<MyBatch>(Quiet(new ExcelExporter(_control)), new[] { "Batch" }, new[] { "Report" });

            using (var book = new XLWorkbook(Path.Combine(Reports, "Batch.xlsx")))
            {
                var written = Assert.Single(book.Worksheets);
                Assert.Equal("Report", written.Name);
                // ClosedXML counts rows and columns from 1, so Cell(2, 2) is the =2*3 cell at [1,
                // 1] of the sheet.
                Assert.False(written.Cell(2, 2).HasFormula);
                Assert.Equal(6.0, written.Cell(2, 2).GetDouble());
                // The VF cell is expected to be empty in the file, with its content drawn as the
                // one picture on the sheet.
                Assert.True(written.Cell(4, 1).IsEmpty());
                Assert.Single(written.Pictures);
            }
        }

        [Fact]
        public void PdfExportWritesAPdfFile()
        {
            // Unlike the other exports, this one lists every sheet.
            _control.Report<MyBatch>(Quiet(new PdfExporter(_control)), new[] { "Batch" }, _control.SheetNames());

            var bytes = File.ReadAllBytes(Path.Combine(Reports, "Batch.pdf"));
            // A PDF starts with the ASCII bytes %PDF, which checks the file type without parsing
            // it.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        }

        [Fact]
        public void SampleReportWritesOneFilePerSampleWithThatSamplesValues()
        {
            var exporter = Quiet(new TsvExporter(_control));
            // The example batch has seven data files, as asserted below.
            var samples = exporter.Samples();
            var done = new System.Collections.Generic.List<int>();

            // The filter skips Blank1.d, so it gets no file while the other six each get one.
            // SyncProgress records each step as it is reported, so the values can be read right
            // after the call.
            _control.Report<MySample>(exporter, samples, new[] { "Report" },
                reportTableFilter: s => s != "Blank1.d", progress: new SyncProgress(done));

            Assert.Equal(7, samples.Length);
            Assert.False(File.Exists(Path.Combine(Reports, "Blank1.d.tsv")));
            foreach (var sample in samples.Where(s => s != "Blank1.d"))
            {
                var first = File.ReadAllLines(Path.Combine(Reports, sample + ".tsv"))[0];
                Assert.Equal(sample + "\t" + _control.MyBatch.GetSample(sample).SampleTypeText, first);
            }
            // The last progress value reached is 100.
            Assert.Equal(100, done.Last());
            // The per-sample current data file override is expected to be cleared once the report
            // ends.
            Assert.Null(_control.CurrentDataFileNameOverride);
        }

        [Fact]
        public void CompoundReportNamesTheFilesAfterTheCompounds()
        {
            var exporter = Quiet(new TsvExporter(_control));
            // Row 3 shows the compound name, so each compound's file holds its own name.
            Workbook.Worksheets["Report"].Cells[2, 0].Formula = "=MH.CompoundName";

            _control.Report<MyCompound>(exporter, exporter.Compounds(), new[] { "Report" });

            // The example batch yields these three compounds in this order.
            Assert.Equal(new[] { "Atrazine", "Simazine", "Atrazine-d5" }, exporter.Compounds());
            Assert.Equal("Simazine\t", File.ReadAllLines(Path.Combine(Reports, "Simazine.tsv"))[2]);
        }

        [Fact]
        public void DefinedExportIsKeptInTheWorkbookAndCopiedIntoTheAdditionalFolder()
        {
            var additional = Path.Combine(_folder, "Copies");
            new ReportDefinition
            {
                // The slash in the name is expected to become an underscore in the file name,
                // while the stored definition keeps the slash.
                Name = "Defined/one",
                SheetNames = new[] { "Report" },
                Kind = DefinitionFileKind.Tsv,
                AdditionalFolder = additional,
            }.Store(_control, DefineExport.WorkbookName);

            _control.DefinedExport();

            Assert.Equal("Six\t6", File.ReadAllLines(Path.Combine(Reports, "Defined_one.tsv"))[1]);
            Assert.True(File.Exists(Path.Combine(additional, "Defined_one.tsv")));
            // The definition survived the report's save and reopen of the workbook.
            var kept = ReportDefinition.Load(_control, DefineExport.WorkbookName);
            Assert.Equal("Defined/one", kept.Name);
            Assert.Equal(additional, kept.AdditionalFolder);
        }

        [Fact]
        public void DefinedImportReadsATsvFileIntoTheChosenSheet()
        {
            var file = Path.Combine(_folder, "in.tsv");
            // A header row, a text and number row, and a row whose first field is empty.
            File.WriteAllLines(file, new[] { "Name\tValue", "a\t2.5", "\t7" });
            new ReportDefinition { Name = file, SheetNames = new[] { "Imported" } }
                .Store(_control, DefineImport.WorkbookName);

            _control.DefinedImport();

            var sheet = Workbook.Worksheets["Imported"];
            Assert.Equal("Value", sheet.Cells[0, 1].Value);
            // Numeric text comes back as a double, and the empty field leaves its cell null.
            Assert.Equal(2.5, sheet.Cells[1, 1].Value);
            Assert.Null(sheet.Cells[2, 0].Value);
            Assert.Equal(7.0, sheet.Cells[2, 1].Value);
        }

        [Fact]
        public void DefineDialogsKeepTheDefinitionOnOk()
        {
            new ReportDefinition { Kind = DefinitionFileKind.Tsv }.Store(_control, DefineExport.WorkbookName);
            // Presses OK on each dialog once it shows.
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // A Windows Forms timer ticks on the UI thread's message loop, which each modal
                // dialog keeps pumping. The timer keeps running, so each of the three dialogs gets
                // its OK in turn.
                timer.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>()
                    .LastOrDefault(f => f.Modal)?.AcceptButton.PerformClick();
                timer.Start();
                // OK keeps the stored export kind; the import dialog is expected to offer the
                // Report sheet and the report dialog the batch item.
                Assert.Equal(DefinitionFileKind.Tsv, DefineExport.ShowTheDialog(_control).Kind);
                Assert.Equal("Report", DefineImport.ShowTheDialog(_control).SheetNames.Single());
                Assert.Equal(DefinitionItems.Batch, DefineReport.ShowTheDialog(_control).Items);
            }
            Assert.Equal(DefinitionFileKind.Tsv, ReportDefinition.Load(_control, DefineExport.WorkbookName).Kind);
        }

        [Fact]
        public void PdfRibbonCommandOpensTheWrittenFileThroughXdgOpen()
        {
            var bin = Path.Combine(_folder, "bin");
            var calls = Path.Combine(_folder, "calls.txt");
            Directory.CreateDirectory(bin);
            // A fake xdg-open appends its arguments to calls.txt, which shows which file the
            // command asked to open.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$@\" >> '{calls}'\n");
            System.Diagnostics.Process.Start("chmod", $"+x \"{bin}/xdg-open\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting the fake folder first on PATH makes the command find it before any real
            // xdg-open.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                new ReviewSheet.RibbonCommands.ReportPdf().Do(_control);
            }
            finally
            {
                // PATH is restored even if the command throws, so later tests see the original
                // value.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The fake runs as a separate process and may write after Do returns, so the test
            // polls up to 50 times at 100 ms, about five seconds.
            for (int i = 0; i < 50 && !File.Exists(calls); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(Path.Combine(Reports, "Batch.pdf"), File.ReadAllText(calls).Trim());
        }

        /// <summary>
        /// Progress&lt;T&gt; reports on the synchronization context; this one reports at once.
        /// </summary>
        class SyncProgress : IProgress<int>
        {
            /// <summary>
            /// The list is shared with the test, which reads the reported values after the report.
            /// </summary>
            readonly System.Collections.Generic.List<int> _values;
            public SyncProgress(System.Collections.Generic.List<int> values) => _values = values;
            public void Report(int value) => _values.Add(value);
        }
    }
}
