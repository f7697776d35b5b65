// Stands in for the host program's UI state: the open batch, the current position and the main window.
using System;
using Agilent.MassHunter.Quantitative.UIModel;
using Agilent.MassSpectrometry.DataAnalysis.Gui.Quantitative;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls
{
    public class UIState
    {
        readonly DataNavigator _navigator;

        public UIState()
        {
            _AppCommandContext = new AppCommandContext();
            _AppCommandContext.BatchDataSetChanged += (sender, e) => BatchDataSetChanged?.Invoke(this, e);
            _navigator = new DataNavigator(new PresentationState(_AppCommandContext));
            _navigator.SampleChanged += (sender, e) => CurrentSampleChanged?.Invoke(this, e);
            _navigator.CompoundChanged += (sender, e) => CurrentCompoundChanged?.Invoke(this, e);
            _MainForm = new MainForm(this);
        }

        public AppCommandContext _AppCommandContext { get; }

        /// <summary>
        /// The host's current position; moving it moves the host.
        /// </summary>
        public IDataNavigator _DataNavigator => _navigator;

        public MainForm _MainForm { get; }

        public bool HasBatch => _AppCommandContext.BatchDataSet != null;
        public short CurrentBatchId => _navigator.BatchId;
        public short CurrentSampleId => _navigator.SampleId;
        public short CurrentCompoundId => _navigator.CompoundId;

        public event EventHandler CurrentSampleChanged;
        public event EventHandler CurrentCompoundChanged;
        public event EventHandler BatchDataSetChanged;

        public void NavigateSample(short sampleId)
        {
            _navigator.NavigateSample(sampleId);
        }

        public void NavigateCompound(short compoundId)
        {
            _navigator.NavigateCompound(_navigator.SampleId, compoundId);
        }

        /// <summary>
        /// Reads the batch file and moves to its first sample and compound.
        /// </summary>
        public void OpenBatch(string batchFilePath)
        {
            _AppCommandContext.BatchDataSet = BatchDataSet.ReadBatch(batchFilePath);
            _navigator.MoveToFirst();
            _AppCommandContext.RaiseBatchDataSetChanged();
            CurrentSampleChanged?.Invoke(this, EventArgs.Empty);
            CurrentCompoundChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The stand-in keeps no plot configuration, so there is nothing to save.
        /// </summary>
        public void SaveConfiguration()
        {
        }
    }
}
