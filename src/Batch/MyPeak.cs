using System;
using System.Data;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A compound's peak: one row of the Peak table, followed by the own fields FastAnalyze sets.
    /// </summary>
    public class MyPeak : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal MyPeak(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;

        public QuantitationDataSet.PeakRow Row => (QuantitationDataSet.PeakRow)DataRow;

        internal short BatchID => GetShort("BatchID");

        internal short SampleID => GetShort("SampleID");

        internal short CompoundID => GetShort("CompoundID");

        internal short PeakID => GetShort("PeakID");

        /// <summary>
        /// One-point estimate from the highest enabled calibration level.
        /// </summary>
        public double? CalculatedConcentrationByHighestLevel
        {
            get => GetDouble(nameof(CalculatedConcentrationByHighestLevel));
            set => Set(nameof(CalculatedConcentrationByHighestLevel), value);
        }

        /// <summary>
        /// True when there is an estimate but the regular calculated concentration is missing or
        /// not positive.
        /// </summary>
        public bool? AboveCurve
        {
            get => Get(nameof(AboveCurve)) as bool?;
            set => Set(nameof(AboveCurve), value);
        }

        public double? FinalConcentrationByHighestLevel
        {
            get => GetDouble(nameof(FinalConcentrationByHighestLevel));
            set => Set(nameof(FinalConcentrationByHighestLevel), value);
        }
    }
}
