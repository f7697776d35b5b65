// Stands in for the host program's navigation model: where a view is in the batch (sample, compound).
using System;
using System.Linq;
using Agilent.MassHunter.Quantitative.UIModel;

namespace Agilent.MassHunter.Quantitative.UIModel
{
    public interface IDataNavigator
    {
        PresentationState PresentationState { get; }
        short BatchId { get; }
        short SampleId { get; }
        short CompoundId { get; }
        void NavigateSample(short sampleId);
        void NavigateCompound(short sampleId, short compoundId);
    }

    /// <summary>
    /// What the views show: the batch of the application's command context.
    /// </summary>
    public class PresentationState
    {
        public PresentationState(Agilent.MassSpectrometry.DataAnalysis.Quantitative.AppCommandContext context)
        {
            Context = context;
        }

        public Agilent.MassSpectrometry.DataAnalysis.Quantitative.AppCommandContext Context { get; }
    }
}

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// A position in the batch (batch, sample, compound). Each navigator moves on its own; the
    /// main window's navigator is the host's current position.
    /// </summary>
    public class DataNavigator : IDataNavigator
    {
        public DataNavigator(PresentationState presentationState)
        {
            PresentationState = presentationState;
            MoveToFirst();
        }

        public PresentationState PresentationState { get; }
        public short BatchId { get; private set; }
        public short SampleId { get; private set; }
        public short CompoundId { get; private set; }

        public event EventHandler SampleChanged;
        public event EventHandler CompoundChanged;

        public void NavigateSample(short sampleId)
        {
            NavigateCompound(sampleId, CompoundId);
        }

        /// <summary>
        /// A sample the batch does not hold is ignored.
        /// </summary>
        public void NavigateCompound(short sampleId, short compoundId)
        {
            var sample = PresentationState.Context.BatchDataSet?.Batch.FirstOrDefault(s => s.SampleID == sampleId);
            if (sample == null)
            {
                return;
            }
            bool sampleChanged = sampleId != SampleId || sample.BatchID != BatchId;
            bool compoundChanged = compoundId != CompoundId;
            BatchId = sample.BatchID;
            SampleId = sampleId;
            CompoundId = compoundId;
            if (sampleChanged)
            {
                SampleChanged?.Invoke(this, EventArgs.Empty);
            }
            if (compoundChanged)
            {
                CompoundChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves to the batch's first sample and compound without raising events.
        /// </summary>
        internal void MoveToFirst()
        {
            var dataSet = PresentationState.Context.BatchDataSet;
            var sample = dataSet?.Batch.FirstOrDefault();
            BatchId = sample?.BatchID ?? 0;
            SampleId = sample?.SampleID ?? 0;
            CompoundId = dataSet?.TargetCompound.FirstOrDefault()?.CompoundID ?? 0;
        }
    }
}
