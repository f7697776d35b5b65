/*
 * Runs the ribbon commands and the review control's modes on a new control for each test. The
 * constructor makes sample 6 current and Dispose releases the control. Most tests select a range,
 * run a command through Do, which recalculates, and read values through the workbook view of the
 * active sheet. Row 0 and column 0 serve as the mark row and mark column: they hold HIDE/SHOW
 * texts or MH.* formulas, and user mode turns these into hidden columns and rows. Other tests
 * cover array resizing, clipboard output, cancelling and logging in Run, navigation by cell click,
 * and reopening a template.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GrapeCity.Spreadsheet;
using ReviewSheet.Functions;
using ReviewSheet.RibbonCommands;
using ReviewSheet.RibbonCommands.ArrayCommands;
using ReviewSheet.RibbonCommands.InsertCommands;
using ReviewSheet.RibbonCommands.Utilities;
using Xunit;
using HideIf = ReviewSheet.RibbonCommands.HideIfCommands;

namespace ReviewSheet.Tests
{
    /// <summary>
    /// The ribbon commands that change the sheet, run on the example batch with Sample1.d and
    /// Atrazine current.
    /// </summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the control already exists
        /// when the constructor navigates.
        /// </summary>
        private readonly ReviewSheetControl _control = TestControl.Create();

        public ControlTests()
        {
            // Sample id 6 is Sample1.d, the sixth sample in acquisition order.
            _control.UiState.NavigateSample(6);
        }

        public void Dispose()
        {
            _control.Dispose();
        }

        /// <summary>
        /// The workbook view of the active sheet is used for values, formulas and text. Selection
        /// and row or column visibility go through _control.Spread.ActiveSheet instead.
        /// </summary>
        private IWorksheet Sheet => _control.Spread.AsWorkbook().ActiveSheet;

        /// <summary>
        /// Row and column are zero-based, so Value(1, 3) is cell D2.
        /// </summary>
        private object Value(int row, int column) => Sheet.Cells[row, column].Value;

        /// <summary>
        /// Clearing before AddSelection leaves exactly one selection range, and that range is what
        /// the commands read. The defaults give a single cell.
        /// </summary>
        private void Select(int row, int column, int rowCount = 1, int columnCount = 1)
        {
            var sheet = _control.Spread.ActiveSheet;
            sheet.SetActiveCell(row, column);
            sheet.ClearSelection();
            sheet.AddSelection(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// The commands write formulas; Calculate is needed before their results can be read as
        /// values.
        /// </summary>
        private void Do(RibbonCommand command)
        {
            command.Do(_control);
            _control.Calculate();
        }

        [Fact]
        public void BatchHeaderShowsTheBatchFields()
        {
            Select(0, 0);
            Do(new BatchHeader());

            // Besides the fields, the command writes HIDE marks into the mark row, at A1 and B1.
            Assert.Equal("HIDE", Value(0, 0));
            Assert.Equal("HIDE", Value(0, 1));
            Assert.Equal("BatchName", Value(1, 1));
            Assert.Equal("ExampleBatch.batch.xml", Value(1, 3));
            Assert.Equal("M. Keller", Value(4, 3));
        }

        [Fact]
        public void SampleHeaderShowsTheCurrentSample()
        {
            Select(0, 0);
            Do(new SampleHeader());

            Assert.Equal("Sample1.d", Value(1, 3));
            Assert.Equal("Well water W-17", Value(2, 3));
            Assert.Equal("Sample", Value(3, 3));
            Assert.Equal("Triazines_SIM.m", Value(6, 3));
            // The picture cell holds an IVisualValue rather than plain data.
            Assert.IsAssignableFrom<IVisualValue>(Value(8, 2));
        }

        [Fact]
        public void CompoundHeaderShowsTheCurrentCompound()
        {
            Select(0, 0);
            Do(new CompoundHeader());

            Assert.Equal("Sample1.d", Value(1, 2));
            Assert.Equal("Atrazine", Value(2, 3));
            Assert.Equal("Target", Value(3, 3));
            Assert.Equal("Atrazine-d5", Value(4, 3));
            // Numeric cells are converted to double and compared to six decimal places, so the
            // stored numeric type makes no difference.
            Assert.Equal(0.999994, Convert.ToDouble(Value(6, 3)), 6);
            Assert.Equal(6.52, Convert.ToDouble(Value(7, 3)), 6);
            Assert.IsAssignableFrom<IVisualValue>(Value(9, 2));

            // The table follows the host's current compound.
            _control.UiState.NavigateCompound(2);
            // No Do or Calculate is run between the navigation and this read.
            Assert.Equal("Simazine", Value(2, 3));
        }

        [Fact]
        public void SampleCompoundTableShowsEachCompoundOfTheCurrentSample()
        {
            Select(0, 0);
            Do(new SampleCompoundTable());

            Assert.Equal("Sample1.d", Value(1, 2));
            // One row per compound from row 3 down, in the order Atrazine, Simazine, Atrazine-d5;
            // the field names are in header row 1.
            Assert.Equal(new object[] { "Atrazine", "Simazine", "Atrazine-d5" }, new[] { Value(3, 2), Value(4, 2), Value(5, 2) });
            Assert.Equal("PEAK.TargetResponse", Value(1, 7));
            Assert.Equal(6.521, Convert.ToDouble(Value(3, 6)), 6);
            Assert.Equal(14077d, Convert.ToDouble(Value(3, 7)));
            Assert.Equal(118785d, Convert.ToDouble(Value(4, 7)));
            Assert.Equal(47650d, Convert.ToDouble(Value(3, 8)));
        }

        [Fact]
        public void CompoundSampleTableShowsEachSampleOfTheCurrentCompoundAndHidesTheSpareRows()
        {
            Select(0, 0);
            Do(new CompoundSampleTable());

            Assert.Equal("Atrazine", Value(1, 2));
            // Samples in acquisition order: Sample1.d is the sixth.
            Assert.Equal("Sample1.d", Value(8, 2));
            Assert.Equal("Well water W-17", Value(8, 3));
            Assert.Equal(14077d, Convert.ToDouble(Value(8, 6)));
            Assert.Equal(47650d, Convert.ToDouble(Value(8, 7)));
            // The samples fill rows 3 to 9 (Sample1.d, the sixth, is in row 8). So row 9
            // (Sample2.d) is marked SHOW and row 10, a spare row, is marked HIDE.
            Assert.Equal("SHOW", Sheet.Cells[9, 0].Text);
            Assert.Equal("HIDE", Sheet.Cells[10, 0].Text);
        }

        [Fact]
        public void SampleCalibrationGraphicsDrawsOneCurvePerCompound()
        {
            Select(0, 0);
            Do(new SampleCalibrationGraphics());

            Assert.Equal("Sample1.d", Value(1, 2));
            // Compound names run across row 3, one column each, with each curve in row 4 below its
            // name.
            Assert.Equal(new object[] { "Atrazine", "Simazine", "Atrazine-d5" }, new[] { Value(3, 2), Value(3, 3), Value(3, 4) });
            Assert.All(new[] { Value(4, 2), Value(4, 3), Value(4, 4) }, v => Assert.IsAssignableFrom<IVisualValue>(v));
        }

        [Fact]
        public void CompoundPeakGraphicsDrawsOnePeakPerSampleInRowsOfThree()
        {
            Select(0, 0);
            Do(new CompoundPeakGraphics());

            Assert.Equal("Atrazine", Value(1, 2));
            // Three samples per row: Blank1.d, Cal1.d and Cal2.d in columns 2 to 4. Each sample
            // takes a name row and a picture row, so the fourth sample, Cal3.d, starts the next
            // group two rows lower, in row 5.
            Assert.Equal("Blank1.d", Value(3, 2));
            Assert.Equal("Cal2.d", Value(3, 4));
            Assert.Equal("Cal3.d", Value(5, 2));
            Assert.IsAssignableFrom<IVisualValue>(Value(6, 2));
        }

        [Fact]
        public void HideIfBlankMarksTheBlankRowsAndUndoesAsOne()
        {
            Sheet.Cells[2, 2].Value = "x";
            Sheet.Cells[4, 2].Value = "y";
            Select(2, 2, 3, 1);
            // The selection is C3:C5, and only C4 is blank. Each selected row gets a formula on
            // its own cell in column A, and A1 is marked HIDE as well.
            Do(new HideIf.HideIfBlank());

            Assert.Equal("HIDE", Value(0, 0));
            Assert.Equal("=MH.HideIfBlank(C4)", Sheet.Cells[3, 0].Formula);
            Assert.Equal(new[] { "SHOW", "HIDE", "SHOW" }, new[] { Sheet.Cells[2, 0].Text, Sheet.Cells[3, 0].Text, Sheet.Cells[4, 0].Text });

            // One undo reverts everything the command wrote. The values set directly before the
            // command are not part of it.
            _control.Spread.UndoManager.Undo();

            // Rows 0 to 4 of the mark column are empty again, while C3 keeps its "x".
            Assert.All(Enumerable.Range(0, 5), row => Assert.True(string.IsNullOrEmpty(Sheet.Cells[row, 0].Text)));
            Assert.Equal("x", Value(2, 2));
        }

        [Theory]
        [InlineData(typeof(HideIf.HideIfError), "HideIfError")]
        [InlineData(typeof(HideIf.ShowIfTrue), "ShowIfTrue")]
        [InlineData(typeof(HideIf.HideIfFalse), "ShowIfTrue")]
        public void HideIfCommandsMarkEachSelectedColumnInRowZero(Type command, string function)
        {
            // The selection is B3:D4. Each selected column gets one formula in row 0 over its two
            // selected cells; column E lies outside the selection and stays empty.
            Select(2, 1, 2, 3);
            Do((RibbonCommand)Activator.CreateInstance(command));

            Assert.Equal($"=MH.{function}(B3:B4)", Sheet.Cells[0, 1].Formula);
            Assert.Equal($"=MH.{function}(D3:D4)", Sheet.Cells[0, 3].Formula);
            Assert.Null(Sheet.Cells[0, 4].Formula);
        }

        [Fact]
        public void HideIfCommandsLeaveTheMarkRowAndColumnAlone()
        {
            // The first selection lies in the mark row and the second in the mark column.
            Select(0, 1, 1, 3);
            Do(new HideIf.HideIfBlank());
            Select(1, 0, 3, 1);
            Do(new HideIf.HideIfBlank());

            // A1 stays empty and there is nothing to undo, so neither selection led to a change.
            Assert.Null(Value(0, 0));
            Assert.False(_control.Spread.UndoManager.CanUndo);
        }

        private void WriteSamplesArray(int rowCount)
        {
            // Writes one array formula over rows 1 to rowCount of column B. It has room for
            // rowCount of the seven sample names.
            Sheet.Range(1, 1, rowCount, 1).FormulaArray = "=MH.Samples()";
            _control.Calculate();
        }

        [Fact]
        public void SelectArrayAndClearArrayCoverTheWholeArray()
        {
            WriteSamplesArray(7);
            Select(4, 1);
            // One cell inside the array is enough for SelectArray to select the whole array.
            Do(new SelectArray());

            var selection = _control.Spread.ActiveSheet.GetSelection(0);
            // The selection covers B2:B8: the array's first row, column and seven rows.
            Assert.Equal((1, 1, 7, 1), (selection.Row, selection.Column, selection.RowCount, selection.ColumnCount));

            Select(4, 1);
            Do(new ClearArray());

            Assert.All(Enumerable.Range(1, 7), row => Assert.Null(Value(row, 1)));
        }

        [Fact]
        public void FitDataSizesTheArrayToItsResult()
        {
            WriteSamplesArray(2);
            Select(1, 1);
            // The two-row array grows to its seven results. B8 gets the seventh sample and B9
            // stays empty.
            Do(new FitData());

            Assert.Equal("Sample2.d", Value(7, 1));
            Assert.Null(Value(8, 1));
        }

        [Fact]
        public void FitSelectionSizesTheArrayToTheSelection()
        {
            WriteSamplesArray(7);
            Select(1, 1, 3, 1);
            // Three selected rows cut the array down to Blank1.d, Cal1.d and Cal2.d, and B5 is
            // cleared.
            Do(new FitSelection());

            Assert.Equal("Cal2.d", Value(3, 1));
            Assert.Null(Value(4, 1));
        }

        [Fact]
        public void AddCompoundNamesToClipboardCopiesTheNamesNotSelected()
        {
            // Simazine is already in the selected cell, so only the other two compound names are
            // expected on the clipboard.
            Sheet.Cells[1, 1].Value = "Simazine";
            Select(1, 1);

            // The command reports in a message box; a timer closes it.
            using (var timer = new Timer { Interval = 200 })
            {
                // The tick is handled by the message loop that the modal message box runs. ToList
                // copies the open forms first, because closing a form changes
                // Application.OpenForms while it is being enumerated.
                timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                timer.Start();
                new AddCompoundNamesToClipboard().Do(_control);
            }

            Assert.Equal(new[] { "Atrazine", "Atrazine-d5" }, Clipboard.GetText().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Answers the input dialog with Cancel, and records whether Do ran.
        /// </summary>
        private class Cancelled : RibbonCommand
        {
            public bool Done;

            protected override DialogResult InputDialogResult(ReviewSheetControl reviewSheetControl) => DialogResult.Cancel;

            public override void Do(ReviewSheetControl reviewSheetControl) => Done = true;
        }

        private class Failing : RibbonCommand
        {
            /// <summary>
            /// Throws from Do, so Run has an exception to log.
            /// </summary>
            public override void Do(ReviewSheetControl reviewSheetControl) => throw new InvalidOperationException("failed");
        }

        [Fact]
        public void RunAsksForInputFirstAndLogsAnException()
        {
            var cancelled = new Cancelled();
            // Run asks InputDialogResult first, and on Cancel it does not call Do.
            cancelled.Run(_control);
            // The exception does not leave Run: it ends up as a logbook entry with the command's
            // class name as its source and the message as its info.
            new Failing().Run(_control);

            Assert.False(cancelled.Done);
            // The entry for Failing is expected at index 0 of the logbook.
            var entry = Logbook.Items[0];
            Assert.Equal((Severity.Error, "Failing", "failed"), (entry.Severity, entry.Source, entry.Info));
        }

        [Fact]
        public void ACellClickMovesTheHostInUserModeOrWhenDesignModeNavigates()
        {
            Select(0, 0);
            Do(new SampleCompoundTable());
            // The Simazine response of the current sample.
            void Click() => typeof(FarPoint.Win.Spread.FpSpread).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(_control.Spread, new object[] { new FarPoint.Win.Spread.CellClickEventArgs(4, 7) });

            // In design mode with the navigate box unchecked, a click does not move the host, and
            // compound 1 stays current.
            Click();
            Assert.Equal(1, _control.UiState.CurrentCompoundId);

            _control.DesignModeNavigateCheckbox.Checked = true;
            // With the navigate box checked, the click moves the host to Simazine, compound 2.
            Click();
            Assert.Equal(2, _control.UiState.CurrentCompoundId);

            _control.DesignModeNavigateCheckbox.Checked = false;
            _control.UiState.NavigateCompound(1);
            _control.UserMode = true;
            // In user mode the click also navigates: the sample stays 6 and the compound becomes
            // 2.
            Click();
            Assert.Equal((6, 2), (_control.UiState.CurrentSampleId, _control.UiState.CurrentCompoundId));
        }

        [Fact]
        public void OpeningATemplateForgetsTheOldSheetsCellNavigation()
        {
            string path = Path.Combine(Path.GetTempPath(), "ControlTestsEmpty.xlsx");
            // The template is saved while the sheet is still empty, so reopening it leaves a sheet
            // with no formula.
            _control.SaveTemplate(path);
            try
            {
                // Spills the data file names down column A; A3 gets the third sample, Cal2.d, and
                // that cell records its navigation id.
                Sheet.Cells[0, 0].Formula = "=MH.Sample(\"DataFileName\",MH.Samples())";
                _control.Calculate();
                Assert.Equal("Cal2.d", FunctionContext.GetCellId(Sheet.Cells[2, 0]).id);

                _control.OpenTemplate(path);

                // After the template is reopened, the same cell no longer has a navigation id.
                Assert.Null(FunctionContext.GetCellId(Sheet.Cells[2, 0]).id);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void UserModeHidesTheRowsAndColumnsMarkedHide()
        {
            Sheet.Cells[3, 0].Value = "HIDE";
            // A HIDE produced by a formula counts the same as a typed one.
            Sheet.Cells[0, 4].Formula = "=\"HI\"&\"DE\"";
            var sheet = _control.Spread.ActiveSheet;

            _control.UserMode = true;

            Assert.False(sheet.Rows[3].Visible);
            Assert.False(sheet.Columns[4].Visible);
            // The cell's neighbours and the mark row itself stay visible, while the row and column
            // headers are hidden.
            Assert.True(sheet.Rows[2].Visible && sheet.Columns[3].Visible && sheet.Rows[0].Visible);
            Assert.False(sheet.RowHeaderVisible || sheet.ColumnHeaderVisible);

            _control.UserMode = false;

            // Leaving user mode shows the hidden row, column and headers again.
            Assert.True(sheet.Rows[3].Visible && sheet.Columns[4].Visible && sheet.RowHeaderVisible);
        }

        [Fact]
        public void UserModeShowsTheHeadersOfASheetThatAsksForThem()
        {
            // The checkbox together with the command makes this sheet keep its headers in user
            // mode.
            _control.UserModeShowHeadersCheckbox.Checked = true;
            new UserModeShowSheetHeaders().Do(_control);

            _control.UserMode = true;

            Assert.True(_control.Spread.ActiveSheet.RowHeaderVisible);
        }
    }
}
