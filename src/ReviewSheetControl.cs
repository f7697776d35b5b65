/*
 * Drives the review workbook from the host's current batch, sample and compound: host events
 * reload the batch data and recalculate, and clicks on cells with ids navigate the host in turn.
 * Every recalculation goes through Calculate, which refreshes the MH names before the workbook is
 * computed so that formulas see the current sample and compound. In user mode, ApplyMode hides the
 * rows and columns marked HIDE, hides headers and the logbook unless their options are on, and
 * hides the full-report menu items. Two timers run on the UI thread. One polls the logbook for
 * changes, and the other merges bursts of repaint requests into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using FarPoint.Excel;
using FarPoint.Win.Spread;
using ReviewSheet.Batch;
using ReviewSheet.Functions;
using ReviewSheet.MassHunter;
using ReviewSheet.Properties;
using ReviewSheet.RibbonCommands;
using ReviewSheet.RibbonCommands.ArrayCommands;
using ReviewSheet.RibbonCommands.InsertCommands;
using ReviewSheet.RibbonCommands.Utilities;
using HideIf = ReviewSheet.RibbonCommands.HideIfCommands;

namespace ReviewSheet
{
    /// <summary>
    /// The review sheet with its ribbon, design and user modes and logbook pane, following the host.
    /// </summary>
    public partial class ReviewSheetControl : UserControl
    {
        /// <summary>
        /// In user mode, a row is hidden when its first-column cell shows exactly this text, and a
        /// column when its first-row cell does.
        /// </summary>
        private const string HideMark = "HIDE";

        private readonly ToolStrip _ribbon = new ToolStrip();
        private readonly ToolStripButton _userModeButton = new ToolStripButton("User mode") { CheckOnClick = true };
        /// <summary>
        /// Holds the separator and the all-samples and all-compounds report items, so that
        /// ApplyMode can hide them as a group in user mode.
        /// </summary>
        private readonly List<ToolStripItem> _fullReportItems = new List<ToolStripItem>();
        private readonly ListView _logbookView = new ListView { Dock = DockStyle.Bottom, Height = 160, View = System.Windows.Forms.View.Details, FullRowSelect = true };
        /// <summary>
        /// Polls every 500 ms. RefreshLogbook rebuilds the list only when Logbook.Version has
        /// moved.
        /// </summary>
        private readonly Timer _logbookTimer = new Timer { Interval = 500 };
        /// <summary>
        /// Used as a debounce by DelayInvalidate. Each call restarts the 100 ms wait, so a burst of
        /// calls ends in a single repaint.
        /// </summary>
        private readonly Timer _invalidateTimer = new Timer { Interval = 100 };
        /// <summary>
        /// Starting at -1 makes the first tick rebuild the list unless the logbook reports that
        /// same version.
        /// </summary>
        private long _logbookVersion = -1;
        private bool _userMode;
        /// <summary>
        /// True only while UpdateMassHunterByFlashingToOtherSample moves the host, so the two
        /// sample changes do not trigger recalculation.
        /// </summary>
        private bool _flashing;

        // When set, GetCurrentDataFileName and GetCurrentCompoundName return these (set by reports).
        internal string CurrentDataFileNameOverride, CurrentCompoundNameOverride;

        public ReviewSheetControl(UIState uiState)
        {
            UiState = uiState;
            Spread = new FpSpread { Dock = DockStyle.Fill };

            // The checkbox items must exist before BuildRibbon, which places them in the Utilities
            // group.
            DesignModeNavigateCheckbox = CheckboxItem(new DesignModeNavigate(), Settings.Default.DesignModeNavigate);
            UserModeCalculate2xCheckbox = CheckboxItem(new UserModeCalculate2x(), Settings.Default.UserModeCalculate2x);
            UserModeShowFullReportMenuCheckbox = CheckboxItem(new UserModeShowFullReportMenu(), Settings.Default.UserModeShowFullReportMenu);
            UserModeShowLogbookCheckbox = CheckboxItem(new UserModeShowLogbook(), Settings.Default.UserModeShowLogbook);
            // The header option is not taken from settings. It follows the active sheet's
            // ShowHeaders name, here and on every sheet change.
            UserModeShowHeadersCheckbox = CheckboxItem(new UserModeShowSheetHeaders(), false);
            BuildRibbon();

            foreach (var column in new[] { "Time", "Severity", "Source", "Info", "Span", "Calc" })
            {
                _logbookView.Columns.Add(column, column == "Info" ? 500 : 90);
            }

            // The filling spread is added first so that it takes only the space the docked logbook
            // and ribbon leave.
            Controls.Add(Spread);
            Controls.Add(_logbookView);
            Controls.Add(_ribbon);

            RegisterFunctions();

            Spread.CellClick += SpreadCellClick;
            Spread.ActiveSheetChanged += (sender, e) => UserModeShowHeadersCheckbox.Checked = ShowsHeaders(Spread.ActiveSheet);
            UiState.BatchDataSetChanged += UiStateBatchDataSetChanged;
            UiState.CurrentSampleChanged += UiStateCurrentChanged;
            UiState.CurrentCompoundChanged += UiStateCurrentChanged;
            _logbookTimer.Tick += (sender, e) => RefreshLogbook();
            _invalidateTimer.Tick += (sender, e) =>
            {
                _invalidateTimer.Stop();
                Spread.Invalidate();
            };

            // The batch is loaded only when the host has one, but the sheet is calculated either
            // way so that the MH names are set.
            if (UiState.HasBatch)
            {
                FunctionContext.LoadBatch(this);
            }
            Calculate();
            _logbookTimer.Start();
        }

        public FpSpread Spread { get; }

        public UIState UiState { get; }

        public MyBatch MyBatch { get; set; }

        /// <summary>
        /// Requires both a loaded MyBatch and a batch in the host, so a host that has closed its
        /// batch gives false even before MyBatch is cleared.
        /// </summary>
        public bool HasBatch => MyBatch != null && UiState.HasBatch;

        /// <summary>
        /// While true, the host's BatchDataSetChanged neither reloads the batch nor recalculates.
        /// </summary>
        public bool SuppressDataSetReload { get; set; }

        public string FileName { get; private set; }

        /// <summary>
        /// Formulas are kept in the invariant (Excel) syntax, whose argument separator is the comma.
        /// </summary>
        public static string ListSeparator => ",";

        public ToolStripMenuItem DesignModeNavigateCheckbox { get; }
        public ToolStripMenuItem UserModeCalculate2xCheckbox { get; }
        public ToolStripMenuItem UserModeShowFullReportMenuCheckbox { get; }
        public ToolStripMenuItem UserModeShowLogbookCheckbox { get; }
        public ToolStripMenuItem UserModeShowHeadersCheckbox { get; }

        internal bool UserMode
        {
            get => _userMode;
            set
            {
                // The setter keeps the ribbon button in step, because UserMode can also be set
                // from code, and it reapplies the visibility at once.
                _userMode = value;
                _userModeButton.Checked = value;
                ApplyMode();
            }
        }

        public string CurrentSheetName => Spread.AsWorkbook().ActiveSheet.Name;

        public string[] SheetNames()
        {
            return Spread.AsWorkbook().Worksheets.Select(w => w.Name).ToArray();
        }

        public string GetCurrentDataFileName()
        {
            // A report sets this override to step through the samples without moving the host;
            // otherwise the host's current sample id is looked up, giving null when it is unknown.
            if (CurrentDataFileNameOverride != null)
            {
                return CurrentDataFileNameOverride;
            }
            return FunctionContext.SampleDictionary.TryGetValue(UiState.CurrentSampleId, out string name) ? name : null;
        }

        public string GetFirstDataFileName()
        {
            return FunctionContext.FirstDataFileName;
        }

        public string GetCurrentCompoundName()
        {
            if (CurrentCompoundNameOverride != null)
            {
                return CurrentCompoundNameOverride;
            }
            return FunctionContext.CompoundDictionary.TryGetValue(UiState.CurrentCompoundId, out string name) ? name : null;
        }

        public void Calculate()
        {
            // MH names are updated first because formulas read the current data file and compound
            // through them.
            MH.UpdateNames(this);
            Spread.AsWorkbook().Calculate();
            // In user mode, visibility is reapplied after each calculation because a HIDE mark or
            // the ShowHeaders value may be a formula result that just changed.
            if (UserMode)
            {
                ApplyMode();
            }
            Spread.Invalidate();
        }

        public void DelayInvalidate()
        {
            _invalidateTimer.Stop();
            _invalidateTimer.Start();
        }

        // The sheet is not recalculated for the two moves.
        public void UpdateMassHunterByFlashingToOtherSample()
        {
            var current = UiState.CurrentSampleId;
            // The cast to short? makes FirstOrDefault give null when no other sample exists, where
            // a plain short would give 0, which could be a real sample id. A null MyBatch also
            // gives null.
            var other = MyBatch?.Samples.Keys.Select(k => (short?)k.SampleID).FirstOrDefault(id => id != current);
            if (other == null)
            {
                return;
            }

            _flashing = true;
            try
            {
                // Moving away and back makes the host raise its sample-change handling again for
                // the same sample.
                UiState.NavigateSample(other.Value);
                UiState.NavigateSample(current);
            }
            finally
            {
                _flashing = false;
            }
        }

        internal void OpenTemplate(string fileName)
        {
            Spread.OpenExcel(fileName);
            FileName = fileName;
            UserModeShowHeadersCheckbox.Checked = ShowsHeaders(Spread.ActiveSheet);
            // Cell positions kept from the previous workbook no longer apply to the newly opened
            // one.
            FunctionContext.ClearBatchCoordinates();
            Calculate();
            // Needed for design mode too, where ApplyMode makes every row, column and header
            // visible again.
            ApplyMode();
        }

        internal void SaveTemplate(string fileName)
        {
            // Saved as OOXML to match the .xlsx filter of the file dialogs.
            Spread.SaveExcel(fileName, ExcelSaveFlags.UseOOXMLFormat);
            FileName = fileName;
        }

        private void UiStateBatchDataSetChanged(object sender, EventArgs e)
        {
            if (SuppressDataSetReload)
            {
                return;
            }
            FunctionContext.LoadBatch(this);
            Calculate();
        }

        private void UiStateCurrentChanged(object sender, EventArgs e)
        {
            if (_flashing)
            {
                return;
            }
            Calculate();
            if (UserMode && UserModeCalculate2xCheckbox.Checked)
            {
                Calculate();
            }
        }

        private void SpreadCellClick(object sender, CellClickEventArgs e)
        {
            // Clicks navigate the host only in user mode, or in design mode when the navigate
            // option is checked.
            if (!UserMode && !DesignModeNavigateCheckbox.Checked)
            {
                return;
            }

            var ids = FunctionContext.GetCellId(Spread.AsWorkbook().ActiveSheet.Cells[e.Row, e.Column]);
            // Navigates when the clicked cell yields an id, a name or both. Cells with neither are
            // ignored.
            if (ids.id != null || ids.name != null)
            {
                UiState.NavigateAny(ids.id, ids.name);
            }
        }

        private void ApplyMode()
        {
            for (var i = 0; i < Spread.Sheets.Count; i++)
            {
                var sheet = Spread.Sheets[i];
                for (var row = 0; row < sheet.RowCount; row++)
                {
                    // Example: in user mode, "HIDE" in A5 hides row 5 and "HIDE" in C1 hides
                    // column C, while "HIDE" in A1 hides both row 1 and column A. In design mode
                    // everything is shown.
                    sheet.Rows[row].Visible = !UserMode || sheet.Cells[row, 0].Text != HideMark;
                }
                for (var column = 0; column < sheet.ColumnCount; column++)
                {
                    sheet.Columns[column].Visible = !UserMode || sheet.Cells[0, column].Text != HideMark;
                }
                var showHeaders = !UserMode || ShowsHeaders(sheet);
                sheet.RowHeaderVisible = showHeaders;
                sheet.ColumnHeaderVisible = showHeaders;
            }

            _logbookView.Visible = !UserMode || UserModeShowLogbookCheckbox.Checked;
            foreach (var item in _fullReportItems)
            {
                item.Visible = !UserMode || UserModeShowFullReportMenuCheckbox.Checked;
            }
        }

        private static bool ShowsHeaders(SheetView sheet)
        {
            // The defined name must be exactly 1 after any leading '=' is removed. "=1" shows
            // headers, while "=TRUE", "=2" or a missing name hide them.
            return sheet.GetCustomName("ShowHeaders")?.TrimStart('=') == "1";
        }

        private void RefreshLogbook()
        {
            if (_logbookVersion == Logbook.Version)
            {
                return;
            }
            _logbookVersion = Logbook.Version;

            // The list is rebuilt from the start each time. BeginUpdate and EndUpdate keep it from
            // repainting once per added entry.
            _logbookView.BeginUpdate();
            _logbookView.Items.Clear();
            foreach (var entry in Logbook.Items)
            {
                _logbookView.Items.Add(new ListViewItem(new[]
                {
                    entry.Time.ToString("HH:mm:ss"), $"{entry.Severity}", entry.Source, entry.Info, $"{entry.Span}", $"{entry.Calc}"
                }));
            }
            _logbookView.EndUpdate();
        }

        private void BuildRibbon()
        {
            var file = new ToolStripDropDownButton("Template");
            file.DropDownItems.Add("Open...", null, (sender, e) => RunAction("OpenTemplate", () => AskFileName(new OpenFileDialog(), OpenTemplate)));
            file.DropDownItems.Add("Save", null, (sender, e) => RunAction("SaveTemplate", () =>
            {
                // Save acts as Save as until the control has a file name, from opening or from
                // saving once.
                if (FileName == null)
                {
                    AskFileName(new SaveFileDialog(), SaveTemplate);
                }
                else
                {
                    SaveTemplate(FileName);
                }
            }));
            file.DropDownItems.Add("Save as...", null, (sender, e) => RunAction("SaveTemplate", () => AskFileName(new SaveFileDialog(), SaveTemplate)));
            _ribbon.Items.Add(file);

            _userModeButton.Click += (sender, e) => UserMode = _userModeButton.Checked;
            _ribbon.Items.Add(_userModeButton);

            AddGroup("Insert", new BatchHeader(), new SampleHeader(), new CompoundHeader(), new SampleCompoundTable(),
                new CompoundSampleTable(), new SampleCalibrationGraphics(), new CompoundPeakGraphics());
            AddGroup("Hide If", new HideIf.HideIfBlank(), new HideIf.HideIfError(), new HideIf.ShowIfTrue(), new HideIf.HideIfFalse());
            AddGroup("Array", new SelectArray(), new ClearArray(), new FitData(), new FitSelection());

            var report = AddGroup("Report", new ReportPdfCurrentSheet(), new ReportExcelCurrentSheet(), new ReportPdf(), new ReportExcel());
            // The extra items are appended below the four report commands of the group, after a
            // separator.
            _fullReportItems.Add(new ToolStripSeparator());
            foreach (var command in new RibbonCommand[]
                     {
                         new ReportPdfAllSamplesCurrentSheet(), new ReportExcelAllSamplesCurrentSheet(), new ReportPdfAllSamples(),
                         new ReportExcelAllSamples(), new ReportPdfAllCompoundsCurrentSheet(), new ReportExcelAllCompoundsCurrentSheet(),
                         new ReportPdfAllCompounds(), new ReportExcelAllCompounds()
                     })
            {
                _fullReportItems.Add(CommandItem(command));
            }
            report.DropDownItems.AddRange(_fullReportItems.ToArray());

            AddGroup("Define", new CreateDefinedExport(), new CreateDefinedImport(), new CreateDefinedReport(),
                new EditDefinedExport(), new EditDefinedImport(), new EditDefinedReport());

            var utilities = AddGroup("Utilities", new FastAnalyze(), new UpdateGraphics(), new AddCompoundNamesToClipboard());
            utilities.DropDownItems.Add(new ToolStripSeparator());
            utilities.DropDownItems.AddRange(new ToolStripItem[]
            {
                DesignModeNavigateCheckbox, UserModeCalculate2xCheckbox, UserModeShowFullReportMenuCheckbox,
                UserModeShowLogbookCheckbox, UserModeShowHeadersCheckbox
            });

            AddGroup("Help", new HelpAboutCommand(), new HelpLicenseCommand());
        }

        private void AskFileName(FileDialog dialog, Action<string> action)
        {
            using (dialog)
            {
                dialog.Filter = "Review sheet (*.xlsx)|*.xlsx";
                // The action runs only on OK. The dialog is disposed either way by the using
                // block.
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    action(dialog.FileName);
                }
            }
        }

        private ToolStripDropDownButton AddGroup(string text, params RibbonCommand[] commands)
        {
            var group = new ToolStripDropDownButton(text);
            group.DropDownItems.AddRange(commands.Select(CommandItem).ToArray());
            _ribbon.Items.Add(group);
            return group;
        }

        private ToolStripMenuItem CommandItem(RibbonCommand command)
        {
            // Every ribbon item runs its command through Run, so input dialogs, the wait cursor
            // and exception logging apply.
            return new ToolStripMenuItem(Caption(command), null, (sender, e) => command.Run(this));
        }

        private ToolStripMenuItem CheckboxItem(RibbonCommand command, bool isChecked)
        {
            // With CheckOnClick, Checked has already flipped when Click runs, so the command sees
            // the new state.
            var item = new ToolStripMenuItem(Caption(command)) { CheckOnClick = true, Checked = isChecked };
            item.Click += (sender, e) =>
            {
                command.Run(this);
                // Settings are saved after the command runs, and ApplyMode shows the changed
                // option at once.
                Settings.Default.Save();
                ApplyMode();
            };
            return item;
        }

        private static string Caption(RibbonCommand command)
        {
            // The type name is stripped of a trailing "Command" and split before each capital that
            // follows a lowercase letter or digit. "HelpAboutCommand" gives "Help About", and
            // "UserModeCalculate2x" gives "User Mode Calculate2x".
            var name = Regex.Replace(command.GetType().Name, "Command$", string.Empty);
            return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
        }

        private void RunAction(string source, Action action)
        {
            try
            {
                // Exceptions from template file actions go to the logbook under the given source
                // instead of leaving the click handler.
                action();
            }
            catch (Exception ex)
            {
                Logbook.Exception(source, ex);
            }
        }
    }
}
