/*
 * Drives the calibration table form against the example batch. Each test goes through WithForm,
 * which opens a UI state and lets the test edit its batch data set. WithForm then initializes the
 * add-in, shows the form and passes the one open form and its grid to the test body, closing the
 * form afterwards. Filtering is driven through the toolbar's radio buttons and check box, and the
 * row-count text is read from the toolbar's last label. Clipboard output is produced through the
 * grid's context menu and its key handling.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using TenTec.Windows.iGridLib;
using Xunit;

namespace ReviewSheet.Tests
{
    public class CalibrationTableTests
    {
        [Fact]
        public void ShowForm_ListsTheCalibrationRowsWithCompoundAndDataFileNames()
        {
            WithForm(null, (form, grid) =>
            {
                // With no filter set, the count text gives just the total, without the "N of"
                // prefix.
                Assert.Equal("12 rows", RowCount(form));
                Assert.Equal(12, grid.Rows.Count);
                Assert.Equal(new[] { "CompoundName", "DataFileName", "BatchID" }, Enumerable.Range(0, 3).Select(c => grid.Cols[c].Text));
                // BatchID is expected as a boxed short: a boxed int 1 would not be equal to it.
                Assert.Equal(new object[] { "Atrazine", "Cal3.d", (short)1 }, Enumerable.Range(0, 3).Select(c => grid.Cells[0, c].Value));
                // Row 11 is the last of the twelve rows.
                Assert.Equal("Atrazine-d5", grid.Cells[11, 0].Value);
            });
        }

        /// <summary>
        /// Row 0 is a Method row; rows 1 and 2 are disabled levels.
        /// </summary>
        [Theory]
        [InlineData(false, "All levels", "12 rows")]
        [InlineData(true, "All levels", "11 of 12 rows")]
        [InlineData(false, "Only enabled levels", "10 of 12 rows")]
        [InlineData(true, "Only enabled levels", "9 of 12 rows")]
        [InlineData(false, "Only disabled levels (LevelEnable=false)", "2 of 12 rows")]
        [InlineData(true, "Only disabled levels (LevelEnable=false)", "2 of 12 rows")]
        public void Filters_ShowTheRowCount(bool excludeMethod, string levels, string rowCount)
        {
            // WithForm runs this before the add-in is initialized and the form is shown, so the
            // form loads its rows from the edited data set.
            Action<BatchDataSet> prepare = bds =>
            {
                bds.Calibration[0].CalibrationType = "Method";
                bds.Calibration[1].LevelEnable = false;
                bds.Calibration[2].LevelEnable = false;
            };
            WithForm(prepare, (form, grid) =>
            {
                // Checking a radio button or the check box applies the filter. For example, "Only
                // enabled levels" drops the two disabled rows and excluding Method drops row 0,
                // leaving 9 of 12.
                Toolbar(form).OfType<RadioButton>().Single(r => r.Text == levels).Checked = true;
                // With "Only disabled levels" this makes no difference, because the Method row is
                // not one of the disabled rows.
                Toolbar(form).OfType<CheckBox>().Single().Checked = excludeMethod;

                Assert.Equal(rowCount, RowCount(form));
                // The first word of the count text is the number of visible rows, so "9 of 12
                // rows" must match a grid of 9 rows.
                Assert.Equal(int.Parse(rowCount.Split(' ')[0]), grid.Rows.Count);
            });
        }

        /// <summary>
        /// Selecting (0,0) and (1,3) copies a 2 x 2 block with the unselected cells empty.
        /// </summary>
        [Theory]
        [InlineData("Copy", "Atrazine\t|\t4")]
        [InlineData("Copy with headers", "CompoundName\tSampleID|Atrazine\t|\t4")]
        public void ContextMenu_CopiesTheSelectedBlock(string item, string expected)
        {
            WithForm(null, (form, grid) =>
            {
                // The grid indexer here takes the column first: these select column 0 of row 0 and
                // column 3 (SampleID) of row 1.
                grid.ClearSelection();
                grid[0, 0].Selected = true;
                grid[3, 1].Selected = true;

                // Only the selected rows and columns are copied, so the 2 x 2 block covers
                // CompoundName and SampleID.
                grid.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == item).PerformClick();

                // In the expected text, "|" stands for a line break.
                Assert.Equal(expected.Replace("|", Environment.NewLine), Clipboard.GetText());
            });
        }

        [Fact]
        public void CtrlA_ThenCtrlC_CopiesTheWholeTableWithHeaders()
        {
            WithForm(null, (form, grid) =>
            {
                // OnKeyDown is protected, so it is called through reflection to deliver the key
                // presses without a focused window.
                MethodInfo onKeyDown = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);
                onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(Keys.Control | Keys.A) });
                onKeyDown.Invoke(grid, new object[] { new KeyEventArgs(Keys.Control | Keys.C) });

                string[] lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // One header line plus twelve data lines: 13 parts when split, which also shows
                // that the text has no trailing line break.
                Assert.Equal(13, lines.Length);
                Assert.StartsWith("CompoundName\tDataFileName\tBatchID\tSampleID\tCompoundID\tLevelID\t", lines[0]);
                // The short BatchID is written as plain "1".
                Assert.StartsWith("Atrazine\tCal3.d\t1\t4\t1\t1\t", lines[1]);
            });
        }

        /// <summary>
        /// Runs the optional prepare step on the batch data set before the form exists. The
        /// try/finally closes the form even when an assertion fails, so the next test's Single()
        /// finds exactly one form.
        /// </summary>
        static void WithForm(Action<BatchDataSet> prepare, Action<CalibrationTableForm, iGrid> test)
        {
            UIState uiState = ExampleBatch.OpenUiState();
            prepare?.Invoke(uiState._AppCommandContext.BatchDataSet);
            AddIn.Initialize(uiState);
            CalibrationTableForm.ShowForm();
            CalibrationTableForm form = Application.OpenForms.OfType<CalibrationTableForm>().Single();
            try
            {
                test(form, form.Controls.OfType<iGrid>().Single());
            }
            finally
            {
                form.Close();
            }
        }

        static Control.ControlCollection Toolbar(Form form)
        {
            // The toolbar is the form's one FlowLayoutPanel; the filter controls and the count
            // label are its children.
            return form.Controls.OfType<FlowLayoutPanel>().Single().Controls;
        }

        static string RowCount(Form form)
        {
            // The count label comes after any other labels in the toolbar, so Last() picks it.
            return Toolbar(form).OfType<Label>().Last().Text;
        }
    }
}
