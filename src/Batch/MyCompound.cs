using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A compound in one sample: one row of the TargetCompound table, with its ISTD, qualifiers,
    /// peak and calibration levels.
    /// </summary>
    public class MyCompound : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal readonly List<MyQualifier> Qualifiers = new List<MyQualifier>();
        internal readonly List<MyLevel> LevelList = new List<MyLevel>();
        internal MyPeak PeakItem;

        internal MyCompound(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;

        public QuantitationDataSet.TargetCompoundRow Row => (QuantitationDataSet.TargetCompoundRow)DataRow;

        public short BatchID => GetShort("BatchID");

        public short SampleID => GetShort("SampleID");

        public short CompoundID => GetShort("CompoundID");

        public string CompoundName => GetString("CompoundName");

        public MySample Sample => Batch.Samples.TryGetValue((BatchID, SampleID), out var sample) ? sample : null;

        /// <summary>
        /// The compound of the same sample named by ISTDCompoundID; null for none or itself.
        /// </summary>
        public MyCompound Istd
        {
            get
            {
                short? id = GetNullableShort("ISTDCompoundID");
                if (!id.HasValue || id.Value == CompoundID)
                {
                    return null;
                }
                return Batch.Compounds.TryGetValue((BatchID, SampleID, id.Value), out var istd) ? istd : null;
            }
        }

        /// <summary>
        /// The calibration rows of this compound in this sample (a calibration reference sample
        /// holds them).
        /// </summary>
        public IEnumerable<MyLevel> Levels => LevelList;

        /// <summary>
        /// The calibration level this sample stands for: among the calibration reference
        /// compound's levels, the one whose CalibrationSTDPathName file is this sample's data file,
        /// else the one whose LevelName is this sample's LevelName.
        /// </summary>
        public MyLevel Level
        {
            get
            {
                var levels = CalibrationReferenceCompound?.LevelList;
                var sample = Sample;
                if (levels == null || sample == null)
                {
                    return null;
                }
                return levels.FirstOrDefault(l => !string.IsNullOrEmpty(l.CalibrationSTDPathName) && string.Equals(MyBatch.FileNameOf(l.CalibrationSTDPathName), sample.DataFileName, StringComparison.OrdinalIgnoreCase))
                    ?? (string.IsNullOrEmpty(sample.LevelName) ? null : levels.FirstOrDefault(l => string.Equals(l.LevelName, sample.LevelName, StringComparison.OrdinalIgnoreCase)));
            }
        }

        /// <summary>
        /// The qualifier at a zero-based position in QualifierID order; null when out of range.
        /// </summary>
        public MyQualifier GetQualifier(int index)
        {
            return index >= 0 && index < Qualifiers.Count ? Qualifiers[index] : null;
        }

        public MyPeak Peak => PeakItem;

        /// <summary>
        /// The same compound (by CompoundID) in this sample's calibration reference sample.
        /// </summary>
        public MyCompound CalibrationReferenceCompound
        {
            get
            {
                var reference = Sample?.CalibrationReferenceSample;
                return reference != null && Batch.Compounds.TryGetValue((reference.BatchID, reference.SampleID, CompoundID), out var compound) ? compound : null;
            }
        }

        /// <summary>
        /// Own field set by FastAnalyze: the largest residual concentration of the enabled
        /// calibration levels.
        /// </summary>
        public double? MaximumResidualConcentration
        {
            get => GetDouble(nameof(MaximumResidualConcentration));
            set => Set(nameof(MaximumResidualConcentration), value);
        }
    }
}
