// Stands in for the host program's main window: tools of add-ins, sample and compound selection, and the plot panes.
using System;
using System.Linq;
using System.Windows.Forms;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.SampleData;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Toolbar;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;

namespace Agilent.MassSpectrometry.DataAnalysis.Gui.Quantitative
{
    public class MainForm : Form
    {
        readonly UIState _uiState;
        readonly ToolStrip _toolStrip;
        readonly ComboBox _samples;
        readonly ComboBox _compounds;
        bool _updating;

        public MainForm(UIState uiState)
        {
            _uiState = uiState;
            Text = "Quantitative Analysis (host stand-in)";
            Size = new System.Drawing.Size(1200, 720);

            _toolStrip = new ToolStrip();
            _samples = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
            _compounds = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
            var navigation = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            navigation.Controls.Add(new Label { Text = "Sample:", AutoSize = true, Margin = new Padding(6, 8, 3, 3) });
            navigation.Controls.Add(_samples);
            navigation.Controls.Add(new Label { Text = "Compound:", AutoSize = true, Margin = new Padding(12, 8, 3, 3) });
            navigation.Controls.Add(_compounds);

            var navigator = (DataNavigator) uiState._DataNavigator;
            var chromSpec = new QuantChromSpecControl();
            chromSpec.SetDataNavigator(navigator);
            var sampleData = new SampleDataControl();
            sampleData.PlotControl.DataNavigator = navigator;
            ChromSpecPane = new PlotPane("Compound", chromSpec);
            CalCurvePane = new PlotPane("Calibration curve", new CalCurvePlot { DataNavigator = navigator });
            SampleDataPane = new PlotPane("Sample", sampleData);

            var panes = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            for (int i = 0; i < 3; i++)
            {
                panes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3f));
            }
            panes.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panes.Controls.Add(SampleDataPane, 0, 0);
            panes.Controls.Add(ChromSpecPane, 1, 0);
            panes.Controls.Add(CalCurvePane, 2, 0);

            // The last added docks first: tools on top, then the navigation, then the panes.
            Controls.Add(panes);
            Controls.Add(navigation);
            Controls.Add(_toolStrip);

            _samples.SelectedIndexChanged += (sender, e) =>
            {
                if (!_updating && _samples.SelectedItem is Choice choice)
                {
                    _uiState.NavigateSample(choice.Id);
                }
            };
            _compounds.SelectedIndexChanged += (sender, e) =>
            {
                if (!_updating && _compounds.SelectedItem is Choice choice)
                {
                    _uiState.NavigateCompound(choice.Id);
                }
            };
            uiState.BatchDataSetChanged += (sender, e) => FillChoices();
            uiState.CurrentSampleChanged += (sender, e) => Select(_samples, _uiState.CurrentSampleId);
            uiState.CurrentCompoundChanged += (sender, e) => Select(_compounds, _uiState.CurrentCompoundId);
        }

        public PlotPane ChromSpecPane { get; }
        public PlotPane CalCurvePane { get; }
        public PlotPane SampleDataPane { get; }

        /// <summary>
        /// Puts a button on the tool strip whose click calls the handler's Execute.
        /// </summary>
        public void AddTool(string caption, IToolHandler handler)
        {
            var state = new ToolState(caption);
            var button = new ToolStripButton(caption);
            button.Click += (sender, e) => handler.Execute(state, _uiState);
            _toolStrip.Items.Add(button);
        }

        void FillChoices()
        {
            var dataSet = _uiState._AppCommandContext.BatchDataSet;
            Text = "Quantitative Analysis (host stand-in) - " + dataSet.Analysis.FirstOrDefault()?.BatchName;
            _updating = true;
            _samples.Items.Clear();
            _samples.Items.AddRange(dataSet.Batch.OrderBy(s => s.AcqDateTime)
                .Select(s => (object) new Choice(s.SampleID, s.DataFileName + "  " + s.SampleName)).ToArray());
            _compounds.Items.Clear();
            _compounds.Items.AddRange(dataSet.TargetCompound.GroupBy(c => c.CompoundID)
                .Select(g => (object) new Choice(g.Key, g.First().CompoundName)).ToArray());
            _updating = false;
            Select(_samples, _uiState.CurrentSampleId);
            Select(_compounds, _uiState.CurrentCompoundId);
            foreach (var pane in new[] { ChromSpecPane, CalCurvePane, SampleDataPane })
            {
                pane.Invalidate(true);
            }
        }

        void Select(ComboBox comboBox, short id)
        {
            _updating = true;
            comboBox.SelectedItem = comboBox.Items.Cast<Choice>().FirstOrDefault(c => c.Id == id);
            _updating = false;
        }

        class Choice
        {
            public Choice(short id, string text)
            {
                Id = id;
                Text = text;
            }

            public short Id { get; }
            public string Text { get; }

            public override string ToString() => Text;
        }
    }

    /// <summary>
    /// A titled pane around one plot.
    /// </summary>
    public class PlotPane : Panel
    {
        public PlotPane(string caption, Control plot)
        {
            Dock = DockStyle.Fill;
            BorderStyle = BorderStyle.FixedSingle;
            plot.Dock = DockStyle.Fill;
            Controls.Add(plot);
            Controls.Add(new Label { Text = caption, Dock = DockStyle.Top, Height = 20 });
        }

        /// <summary>
        /// The stand-in keeps no plot settings, so there is nothing to store.
        /// </summary>
        public void StoreSettings()
        {
        }
    }
}
