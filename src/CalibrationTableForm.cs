/*
 * Shows the Calibration table of the open batch in a read-only grid, with two added columns for
 * compound name and data file name in front. Those names come first from the review sheet's batch
 * model and then from the dataset's TargetCompound and Batch tables. ShowForm creates or reuses
 * one shared window and refreshes it, and each later activation refreshes it again without message
 * boxes. A refresh runs RefreshFromBatch, then FillGrid, then FillGridCore, which loads
 * calibration rows if none are present, applies the toolbar filters and rebuilds every column and
 * row. The _filling flag stops a second rebuild from starting while one is running. Selected cells
 * can be copied to the clipboard as tab-separated text.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using ReviewSheet.Batch;
using ReviewSheet.Functions;
using TenTec.Windows.iGridLib;
using CalType = ReviewSheet.Batch.CalibrationType;

#endregion

namespace ReviewSheet
{
    /// <summary>
    /// Only one window is kept, in _instance. ShowForm reuses it until it is disposed, and
    /// FormClosed clears the reference.
    /// </summary>
    public class CalibrationTableForm : Form
    {
        /// <summary>
        /// Keys of the two added name columns. ColumnKey renames any calibration column with one of
        /// these names, so grid keys never collide.
        /// </summary>
        private const string CompoundNameKey = "_CompoundName";
        private const string DataFileNameKey = "_DataFileName";

        /// <summary>
        /// The shared window. It is set back to null only by the FormClosed handler of the form it
        /// still points to.
        /// </summary>
        private static CalibrationTableForm _instance;

        private readonly iGrid _grid;
        private readonly CheckBox _excludeMethod;
        private readonly RadioButton _levelAll;
        private readonly RadioButton _levelEnabled;
        private readonly RadioButton _levelDisabled;
        private readonly Label _rowCount;
        /// <summary>
        /// Review sheet batch model, resolved again on each refresh. It may be null, and then names
        /// come only from the dataset tables.
        /// </summary>
        private Batch.MyBatch _batch;
        /// <summary>
        /// Re-entry guard, true while FillGrid or ClearGrid runs. Events raised during a rebuild,
        /// such as Activated firing after an error message box closes, return early instead of
        /// nesting a second rebuild.
        /// </summary>
        private bool _filling;

        public CalibrationTableForm()
        {
            Text = "Calibration table";
            StartPosition = FormStartPosition.CenterScreen;
            Size = new System.Drawing.Size(1200, 700);
            MinimumSize = new System.Drawing.Size(640, 400);
            ShowInTaskbar = true;

            FlowLayoutPanel toolbar = new FlowLayoutPanel();
            toolbar.Dock = DockStyle.Top;
            toolbar.AutoSize = true;
            toolbar.WrapContents = true;
            toolbar.Padding = new Padding(8, 8, 8, 4);

            _excludeMethod = new CheckBox();
            _excludeMethod.AutoSize = true;
            _excludeMethod.Text = "Exclude CalibrationType = Method";
            _excludeMethod.Margin = new Padding(0, 4, 16, 4);
            // The checkbox rebuilds at once, and FillGrid's default shows a message box on error.
            _excludeMethod.CheckedChanged += delegate { FillGrid(); };

            Label levelLabel = new Label();
            levelLabel.AutoSize = true;
            levelLabel.Text = "LevelEnable:";
            levelLabel.Margin = new Padding(0, 8, 4, 4);

            _levelAll = new RadioButton();
            _levelAll.AutoSize = true;
            _levelAll.Text = "All levels";
            _levelAll.Checked = true;
            _levelAll.Margin = new Padding(0, 4, 12, 4);
            // All three radio buttons share one handler. A switch raises CheckedChanged on both
            // the cleared and the newly checked button, and the handler acts only on the checked
            // one, so each switch rebuilds once.
            _levelAll.CheckedChanged += LevelFilterChanged;

            _levelEnabled = new RadioButton();
            _levelEnabled.AutoSize = true;
            _levelEnabled.Text = "Only enabled levels";
            _levelEnabled.Margin = new Padding(0, 4, 12, 4);
            _levelEnabled.CheckedChanged += LevelFilterChanged;

            _levelDisabled = new RadioButton();
            _levelDisabled.AutoSize = true;
            _levelDisabled.Text = "Only disabled levels (LevelEnable=false)";
            _levelDisabled.Margin = new Padding(0, 4, 16, 4);
            _levelDisabled.CheckedChanged += LevelFilterChanged;

            _rowCount = new Label();
            _rowCount.AutoSize = true;
            _rowCount.Text = "";
            _rowCount.Margin = new Padding(0, 8, 0, 4);

            toolbar.Controls.Add(_excludeMethod);
            toolbar.Controls.Add(levelLabel);
            toolbar.Controls.Add(_levelAll);
            toolbar.Controls.Add(_levelEnabled);
            toolbar.Controls.Add(_levelDisabled);
            toolbar.Controls.Add(_rowCount);

            _grid = new iGrid();
            _grid.Dock = DockStyle.Fill;
            _grid.ReadOnly = true;
            _grid.RowMode = false;
            _grid.SelectionMode = iGSelectionMode.MultiExtended;
            _grid.HighlightSelCells = true;
            // Row height follows the current font and is applied again in OnFontChanged and at the
            // start of each fill.
            ApplyRowHeight();
            _grid.KeyDown += GridOnKeyDown;

            // Both menu items and the Ctrl+C keys lead to CopySelection. Only "Copy with headers"
            // forces the header line.
            ToolStripMenuItem copyItem = new ToolStripMenuItem("Copy", null, delegate { CopySelection(false); });
            copyItem.ShortcutKeyDisplayString = "Ctrl+C";
            ToolStripMenuItem copyHeadersItem = new ToolStripMenuItem("Copy with headers", null, delegate { CopySelection(true); });
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            contextMenu.Items.Add(copyItem);
            contextMenu.Items.Add(copyHeadersItem);
            // Both items are disabled when no cell is selected, so the menu never offers a copy
            // that would do nothing.
            contextMenu.Opening += delegate(object sender, CancelEventArgs e)
                {
                    bool hasSelection = _grid.SelectedCells != null && _grid.SelectedCells.Count > 0;
                    copyItem.Enabled = hasSelection;
                    copyHeadersItem.Enabled = hasSelection;
                };
            _grid.ContextMenuStrip = contextMenu;

            // The Fill grid is added before the Top toolbar. This lets the toolbar take its strip
            // at the top and the grid take the rest; in the other order the grid would lie under
            // the toolbar.
            Controls.Add(_grid);
            Controls.Add(toolbar);

            // Returning to this window picks up changes made to the batch elsewhere. Errors appear
            // only in the status label here.
            Activated += delegate(object sender, EventArgs e)
                {
                    RefreshFromBatch(false);
                };
            FormClosed += delegate(object sender, FormClosedEventArgs e)
                {
                    if (ReferenceEquals(_instance, this))
                    {
                        _instance = null;
                    }
                };
        }

        /// <summary>
        /// With no batch open it shows a warning and empties any open window instead of opening
        /// one. Otherwise it creates the window if needed and shows it owned by the main form when
        /// it is hidden. It then refreshes with errors shown and brings the window forward.
        /// Activate can raise Activated, which runs one more quiet refresh after this one has
        /// finished.
        /// </summary>
        public static void ShowForm()
        {
            Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls.UIState uiState = AddIn.UiState;
            if (uiState == null || !uiState.HasBatch)
            {
                MessageBox.Show(
                    "No batch open",
                    AddIn.ProductName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                if (_instance != null && !_instance.IsDisposed)
                {
                    _instance.ClearGrid("No batch open");
                }
                return;
            }

            if (_instance == null || _instance.IsDisposed)
            {
                _instance = new CalibrationTableForm();
            }

            if (!_instance.Visible)
            {
                if (uiState._MainForm != null)
                {
                    _instance.Show(uiState._MainForm);
                }
                else
                {
                    _instance.Show();
                }
            }
            else
            {
                _instance.Show();
            }
            _instance.RefreshFromBatch(true);
            _instance.BringToFront();
            _instance.Activate();
        }

        private void ApplyRowHeight()
        {
            // Font height plus 8 px, never less than 24: a 15 px font gives 23, raised to 24, and
            // a 20 px font gives 28.
            int rowHeight = Math.Max(24, Font.Height + 8);
            _grid.DefaultRow.Height = rowHeight;
            _grid.DefaultRow.NormalCellHeight = rowHeight;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            ApplyRowHeight();
        }

        private static BatchDataSet GetBatchDataSet()
        {
            // Returns null when the UI state or its command context is missing, and callers treat
            // that as no batch.
            return AddIn.UiState?._AppCommandContext?.BatchDataSet;
        }

        /// <summary>
        /// Prefers the review sheet control's batch and refreshes its snapshots first. If there is
        /// none, it builds a batch from the dataset and the current batch file path and stores it
        /// on the control for later calls. Any exception gives null, and the fill then takes names
        /// from the dataset tables only.
        /// </summary>
        private static Batch.MyBatch TryResolveBatch()
        {
            try
            {
                ReviewSheetControl reviewSheetControl = AddIn.ReviewSheetControl;
                if (reviewSheetControl?.MyBatch != null)
                {
                    FunctionContext.TryRefreshBatchSnapshots(reviewSheetControl);
                    return reviewSheetControl.MyBatch;
                }

                Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls.UIState uiState = AddIn.UiState;
                BatchDataSet bds = GetBatchDataSet();
                if (bds == null || uiState == null)
                {
                    return null;
                }

                Batch.MyBatch batch = new Batch.MyBatch(bds, bds.GetFullBatchFilePath(uiState.CurrentBatchId));
                if (reviewSheetControl != null)
                {
                    reviewSheetControl.MyBatch = batch;
                }
                return batch;
            }
            catch
            {
                return null;
            }
        }

        private void LevelFilterChanged(object sender, EventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            if (radio != null && radio.Checked)
            {
                FillGrid();
            }
        }

        /// <summary>
        /// showError only chooses between a message box and status text. The call is skipped while
        /// a fill is running, and a batch that cannot be resolved still leads to a fill.
        /// </summary>
        private void RefreshFromBatch(bool showError)
        {
            if (_filling)
            {
                return;
            }

            try
            {
                Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls.UIState uiState = AddIn.UiState;
                if (uiState == null || !uiState.HasBatch)
                {
                    _batch = null;
                    ClearGrid("No batch open");
                    return;
                }

                _batch = TryResolveBatch();
                FillGrid(showError);
            }
            catch (Exception ex)
            {
                SetStatusError(ex);
                if (showError)
                {
                    MessageBox.Show(
                        "The calibration table could not be refreshed.\n\n" + ex.Message,
                        AddIn.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Called from inside FillGrid while _filling is true, so it must use ClearGridUnlocked;
        /// ClearGrid would return at once. With no columns it clears the grid so only the message
        /// shows. Otherwise the last rows stay visible and only the count label changes.
        /// </summary>
        private void SetStatusError(Exception ex)
        {
            string message = "Error: " + (ex?.Message ?? "unknown error");
            try
            {
                if (_grid.Cols.Count == 0)
                {
                    ClearGridUnlocked(message);
                }
                else
                {
                    _rowCount.Text = message;
                }
            }
            catch
            {
                _rowCount.Text = message;
            }
        }

        /// <summary>
        /// Does nothing while a fill is running. If clearing throws, the status text is still
        /// shown.
        /// </summary>
        private void ClearGrid(string status)
        {
            if (_filling)
            {
                return;
            }

            _filling = true;
            try
            {
                ClearGridUnlocked(status);
            }
            catch
            {
                _rowCount.Text = status ?? "";
            }
            finally
            {
                _filling = false;
            }
        }

        private static bool IsUsableRow(DataRow row)
        {
            return row != null && row.IsValid();
        }

        /// <summary>
        /// Errors never leave _filling set, because the finally block always resets it.
        /// </summary>
        private void FillGrid(bool showError = true)
        {
            if (_filling)
            {
                return;
            }

            _filling = true;
            try
            {
                FillGridCore();
            }
            catch (Exception ex)
            {
                SetStatusError(ex);
                if (showError)
                {
                    MessageBox.Show(
                        "The calibration table could not be refreshed.\n\n" + ex.Message,
                        AddIn.ProductName,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                }
            }
            finally
            {
                _filling = false;
            }
        }

        /// <summary>
        /// Must run with _filling already set by FillGrid. Each step replaces the whole grid, so an
        /// exception partway is shown by SetStatusError, and any rows already in the grid stay
        /// until the next fill.
        /// </summary>
        private void FillGridCore()
        {
            ApplyRowHeight();
            BatchDataSet bds = GetBatchDataSet();
            if (bds == null)
            {
                ClearGridUnlocked("No batch open");
                return;
            }

            // Runs before reading bds.Calibration, so a batch whose calibration rows were never
            // loaded does not show as empty.
            EnsureCalibrationLoaded(bds);
            QuantitationDataSet.CalibrationDataTable calibrationTable = bds.Calibration;
            if (calibrationTable == null)
            {
                ClearGridUnlocked("Error: Calibration table is not available on the current batch dataset");
                return;
            }

            // Both name maps are rebuilt on every fill, so renamed compounds or samples show on
            // the next refresh.
            Dictionary<(short, short, short), string> compoundNames = BuildCompoundNames(bds, _batch);
            Dictionary<(short, short, short), string> dataFileNames = BuildDataFileNames(bds, _batch);

            // allRows keeps the count before filtering for the "x of y rows" label.
            List<DataRow> allRows = calibrationTable.Rows.Cast<DataRow>().Where(IsUsableRow).ToList();
            IEnumerable<DataRow> filtered = allRows;
            // Filters are chained lazily. Only one level filter can apply because the radio
            // buttons exclude each other, and "All levels" adds none.
            if (_excludeMethod.Checked)
            {
                filtered = filtered.Where(r => !IsCalibrationTypeMethod(r));
            }
            if (_levelEnabled.Checked)
            {
                filtered = filtered.Where(IsLevelEnabled);
            }
            else if (_levelDisabled.Checked)
            {
                filtered = filtered.Where(r => !IsLevelEnabled(r));
            }

            List<DataRow> levelRows = filtered.ToList();

            _grid.BeginUpdate();
            try
            {
                // Columns are rebuilt from scratch each time, so schema changes in the calibration
                // table appear without reopening the window.
                _grid.Rows.Count = 0;
                _grid.Cols.Count = 0;
                _grid.Cols.Add(CompoundNameKey, "CompoundName");
                _grid.Cols.Add(DataFileNameKey, "DataFileName");
                foreach (DataColumn column in calibrationTable.Columns)
                {
                    _grid.Cols.Add(ColumnKey(column.ColumnName), column.ColumnName);
                }

                foreach (DataRow row in levelRows)
                {
                    object[] values;
                    try
                    {
                        // Reading ItemArray throws for a row removed from its table or deleted
                        // after filtering. Such rows are skipped before a grid row is added, so no
                        // blank rows appear.
                        values = (object[])row.ItemArray.Clone();
                    }
                    catch (RowNotInTableException)
                    {
                        continue;
                    }
                    catch (DeletedRowInaccessibleException)
                    {
                        continue;
                    }

                    iGRow gridRow = _grid.Rows.Add();
                    // A missing ID column or an unconvertible value reads as 0 (see GetInt16).
                    short batchId = GetInt16(row, "BatchID");
                    short sampleId = GetInt16(row, "SampleID");
                    short compoundId = GetInt16(row, "CompoundID");
                    gridRow.Cells[CompoundNameKey].Value = LookupName(compoundNames, batchId, sampleId, compoundId);
                    // Data file names are keyed with -1 in place of a compound ID, matching
                    // BuildDataFileNames.
                    gridRow.Cells[DataFileNameKey].Value = LookupName(dataFileNames, batchId, sampleId, -1);

                    // Values are matched to columns by index. The bound on both lengths guards
                    // against an array shorter than the column list, and DBNull shows as an empty
                    // cell.
                    for (int i = 0; i < calibrationTable.Columns.Count && i < values.Length; i++)
                    {
                        object value = values[i];
                        gridRow.Cells[ColumnKey(calibrationTable.Columns[i].ColumnName)].Value =
                            value == DBNull.Value ? null : value;
                    }
                }

                // Widths are fitted after all rows are in, so they cover the content.
                _grid.Cols.AutoWidth();
            }
            finally
            {
                _grid.EndUpdate();
            }

            // With 10 usable rows: if all 10 pass, the label reads "10 rows"; if 4 pass, "4 of 10
            // rows". With 0 rows, 0 equals 0 and the empty-table text is shown.
            int totalRows = allRows.Count;
            if (levelRows.Count == totalRows)
            {
                _rowCount.Text = totalRows == 0
                    ? "0 rows (Calibration table is empty)"
                    : string.Format("{0} rows", levelRows.Count);
            }
            else
            {
                _rowCount.Text = string.Format("{0} of {1} rows", levelRows.Count, totalRows);
            }
        }

        /// <summary>
        /// Returns at once if rows are already present. Otherwise it tries a whole-batch load, and
        /// if the table is still empty it loads per compound for each usable TargetCompound row.
        /// Failures at each stage are swallowed, and FillGridCore shows whatever rows exist.
        /// </summary>
        private static void EnsureCalibrationLoaded(BatchDataSet bds)
        {
            if (bds?.Calibration != null && bds.Calibration.Rows.Count > 0)
            {
                return;
            }

            QuantitationDataSet dataSet = bds;
            if (dataSet == null)
            {
                return;
            }

            try
            {
                dataSet.GetCalibrationRows();
            }
            catch
            {
            }

            if (dataSet.Calibration != null && dataSet.Calibration.Rows.Count > 0)
            {
                return;
            }

            try
            {
                if (dataSet.TargetCompound == null)
                {
                    return;
                }

                foreach (QuantitationDataSet.TargetCompoundRow targetRow in dataSet.TargetCompound)
                {
                    if (IsUsableRow(targetRow))
                    {
                        dataSet.GetCalibrationRowsForCompound(targetRow);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Names from the batch model win. TargetCompound rows fill only keys not yet present, and
        /// blank names are ignored. A row that throws while being read is skipped, so one bad row
        /// does not stop the others.
        /// </summary>
        private static Dictionary<(short, short, short), string> BuildCompoundNames(BatchDataSet bds, Batch.MyBatch batch)
        {
            Dictionary<(short, short, short), string> names = new Dictionary<(short, short, short), string>();
            if (batch != null)
            {
                foreach (Batch.MyCompound compound in batch.Compounds.Values)
                {
                    if (!string.IsNullOrWhiteSpace(compound?.CompoundName))
                    {
                        names[(compound.BatchID, compound.SampleID, compound.CompoundID)] = compound.CompoundName;
                    }
                }
            }

            if (bds?.TargetCompound == null)
            {
                return names;
            }

            foreach (QuantitationDataSet.TargetCompoundRow row in bds.TargetCompound)
            {
                if (!IsUsableRow(row))
                {
                    continue;
                }

                try
                {
                    (short, short, short) key = (row.BatchID, row.SampleID, row.CompoundID);
                    if (!names.ContainsKey(key) && !row.IsNull("CompoundName") && !string.IsNullOrWhiteSpace(row.CompoundName))
                    {
                        names[key] = row.CompoundName;
                    }
                }
                catch
                {
                }
            }

            return names;
        }

        /// <summary>
        /// Same precedence as BuildCompoundNames. The key is (batch, sample, -1) because a data
        /// file belongs to a sample, not a compound.
        /// </summary>
        private static Dictionary<(short, short, short), string> BuildDataFileNames(BatchDataSet bds, Batch.MyBatch batch)
        {
            Dictionary<(short, short, short), string> names = new Dictionary<(short, short, short), string>();
            if (batch != null)
            {
                foreach (Batch.MySample sample in batch.Samples.Values)
                {
                    if (!string.IsNullOrWhiteSpace(sample?.DataFileName))
                    {
                        names[(sample.BatchID, sample.SampleID, -1)] = sample.DataFileName;
                    }
                }
            }

            if (bds?.Batch == null)
            {
                return names;
            }

            foreach (QuantitationDataSet.BatchRow row in bds.Batch)
            {
                if (!IsUsableRow(row))
                {
                    continue;
                }

                try
                {
                    (short, short, short) key = (row.BatchID, row.SampleID, -1);
                    if (!names.ContainsKey(key) && !row.IsNull("DataFileName") && !string.IsNullOrWhiteSpace(row.DataFileName))
                    {
                        names[key] = row.DataFileName;
                    }
                }
                catch
                {
                }
            }

            return names;
        }

        /// <summary>
        /// Tries the exact key first. If that fails and compoundId is 0 or more, it returns the
        /// first entry met while enumerating that has the same batch and compound from any sample.
        /// For example, (1,3,7) missing but (1,2,7) present gives that entry's name. Data file
        /// lookups pass -1, so they never fall back.
        /// </summary>
        private static string LookupName(Dictionary<(short, short, short), string> map, short batchId, short sampleId, short compoundId)
        {
            if (map == null)
            {
                return null;
            }

            (short, short, short) exact = (batchId, sampleId, compoundId);
            if (map.TryGetValue(exact, out string value))
            {
                return value;
            }

            if (compoundId >= 0)
            {
                foreach (KeyValuePair<(short, short, short), string> kvp in map)
                {
                    if (kvp.Key.Item1 == batchId && kvp.Key.Item3 == compoundId)
                    {
                        return kvp.Value;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns 0 for a null row, a missing column, DBNull or a failed conversion. For example,
        /// 40000 overflows a short, Convert.ToInt16 throws, and the result is 0.
        /// </summary>
        private static short GetInt16(DataRow row, string column)
        {
            if (row == null || row.Table?.Columns.Contains(column) != true)
            {
                return 0;
            }

            try
            {
                object value = row[column];
                if (value == null || value == DBNull.Value)
                {
                    return 0;
                }

                return Convert.ToInt16(value);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Missing column, unreadable value, null or blank text all count as not Method. The text
        /// is trimmed and compared to "Method" ignoring case before the value is checked as the
        /// enum.
        /// </summary>
        private static bool IsCalibrationTypeMethod(DataRow row)
        {
            if (row == null || row.Table?.Columns.Contains("CalibrationType") != true)
            {
                return false;
            }

            object value;
            try
            {
                value = row["CalibrationType"];
            }
            catch
            {
                return false;
            }

            if (value == null || value == DBNull.Value)
            {
                return false;
            }

            string text = Convert.ToString(value)?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            if (string.Equals(text, "Method", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (value is CalType calType)
            {
                return calType == CalType.Method;
            }

            return false;
        }

        /// <summary>
        /// A missing column, DBNull or an unconvertible value gives false, so those rows appear
        /// under "Only disabled levels". Strings convert as "True"/"False" and numbers as nonzero;
        /// "yes" throws FormatException and gives false.
        /// </summary>
        private static bool IsLevelEnabled(DataRow row)
        {
            if (row == null || row.Table?.Columns.Contains("LevelEnable") != true)
            {
                return false;
            }

            try
            {
                object value = row["LevelEnable"];
                if (value == null || value == DBNull.Value)
                {
                    return false;
                }

                return value is bool enabled ? enabled : Convert.ToBoolean(value);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does not touch _filling; callers must hold or own the guard themselves.
        /// </summary>
        private void ClearGridUnlocked(string status)
        {
            _grid.BeginUpdate();
            try
            {
                _grid.Rows.Count = 0;
                _grid.Cols.Count = 0;
            }
            finally
            {
                _grid.EndUpdate();
            }

            _rowCount.Text = status ?? "";
        }

        /// <summary>
        /// Handles Ctrl+C, Ctrl+Insert and Ctrl+A on the grid. SuppressKeyPress keeps the grid from
        /// also handling the keys itself.
        /// </summary>
        private void GridOnKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Control && e.KeyCode == Keys.C) || (e.Control && e.KeyCode == Keys.Insert))
            {
                CopySelection(false);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if (e.Control && e.KeyCode == Keys.A)
            {
                _grid.PerformAction(iGActions.SelectAllCells);
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Runs at form level for whichever control has focus, so Ctrl+C copies the grid selection
        /// even from the toolbar. Ctrl+A is taken only when the grid has focus, so other controls
        /// keep their own select-all.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.C) || keyData == (Keys.Control | Keys.Insert))
            {
                CopySelection(false);
                return true;
            }

            if (keyData == (Keys.Control | Keys.A) && _grid.Focused)
            {
                _grid.PerformAction(iGActions.SelectAllCells);
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Builds a rectangle over the sorted selected rows and columns. A cell inside that
        /// rectangle but not selected leaves an empty field, so columns stay aligned. For example,
        /// selecting (0,1)="a" and (2,3)="b" gives "a\t", a newline, then "\tb".
        /// </summary>
        private void CopySelection(bool includeHeaders)
        {
            iGSelectedCellsCollection selected = _grid.SelectedCells;
            if (selected == null || selected.Count == 0)
            {
                return;
            }

            SortedSet<int> rowIndexes = new SortedSet<int>();
            SortedSet<int> colIndexes = new SortedSet<int>();
            HashSet<(int, int)> selectedKeys = new HashSet<(int, int)>();
            foreach (iGCell cell in selected)
            {
                rowIndexes.Add(cell.RowIndex);
                colIndexes.Add(cell.ColIndex);
                selectedKeys.Add((cell.RowIndex, cell.ColIndex));
            }

            if (rowIndexes.Count == 0 || colIndexes.Count == 0)
            {
                return;
            }

            // A plain copy still adds headers when each selected column is selected in every row.
            if (!includeHeaders)
            {
                includeHeaders = IsWholeColumnOrGridSelection(rowIndexes, colIndexes, selectedKeys);
            }

            StringBuilder sb = new StringBuilder();
            if (includeHeaders)
            {
                bool first = true;
                foreach (int colIndex in colIndexes)
                {
                    if (!first)
                    {
                        sb.Append('\t');
                    }
                    first = false;
                    sb.Append(EscapeTsv(_grid.Cols[colIndex].Text?.ToString() ?? ""));
                }
                sb.Append(Environment.NewLine);
            }

            // The highest row index is tracked so the text gets no trailing newline.
            int lastRow = rowIndexes.Max();
            foreach (int rowIndex in rowIndexes)
            {
                bool first = true;
                foreach (int colIndex in colIndexes)
                {
                    if (!first)
                    {
                        sb.Append('\t');
                    }
                    first = false;

                    if (!selectedKeys.Contains((rowIndex, colIndex)))
                    {
                        continue;
                    }

                    sb.Append(EscapeTsv(CellText(_grid.Cells[rowIndex, colIndex])));
                }

                if (rowIndex != lastRow)
                {
                    sb.Append(Environment.NewLine);
                }
            }

            // A single selected cell with empty text gives no output, and the clipboard is left
            // unchanged.
            if (sb.Length == 0)
            {
                return;
            }

            Clipboard.SetText(sb.ToString());
        }

        /// <summary>
        /// True only when the selection spans every grid row and each selected column is fully
        /// selected. A single partial column makes it false.
        /// </summary>
        private bool IsWholeColumnOrGridSelection(
            SortedSet<int> rowIndexes,
            SortedSet<int> colIndexes,
            HashSet<(int, int)> selectedKeys)
        {
            if (_grid.Rows.Count == 0 || _grid.Cols.Count == 0)
            {
                return false;
            }

            if (rowIndexes.Count != _grid.Rows.Count)
            {
                return false;
            }

            foreach (int colIndex in colIndexes)
            {
                for (int row = 0; row < _grid.Rows.Count; row++)
                {
                    if (!selectedKeys.Contains((row, colIndex)))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The displayed text is preferred; the raw value's ToString is used only when the text is
        /// empty.
        /// </summary>
        private static string CellText(iGCell cell)
        {
            if (cell == null)
            {
                return "";
            }

            if (!string.IsNullOrEmpty(cell.Text))
            {
                return cell.Text;
            }

            return cell.Value?.ToString() ?? "";
        }

        /// <summary>
        /// Fields with a tab, CR, LF or quote are wrapped in quotes with inner quotes doubled: a"b
        /// becomes "a""b". Other text is returned unchanged.
        /// </summary>
        private static string EscapeTsv(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            if (text.IndexOfAny(new[] { '\t', '\r', '\n', '"' }) < 0)
            {
                return text;
            }

            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// A calibration column literally named "_CompoundName" gets the key
        /// "Calibration._CompoundName", while its header keeps the raw name.
        /// </summary>
        private static string ColumnKey(string columnName)
        {
            if (columnName == CompoundNameKey || columnName == DataFileNameKey)
            {
                return "Calibration." + columnName;
            }

            return columnName;
        }
    }
}
