using System;
using System.Data;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A qualifier ion of a compound: one row of the TargetQualifier table.
    /// </summary>
    public class MyQualifier : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal MyQualifier(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;

        internal short QualifierID => GetShort("QualifierID");

        internal MyCompound Compound => Batch.Compounds.TryGetValue((GetShort("BatchID"), GetShort("SampleID"), GetShort("CompoundID")), out var compound) ? compound : null;

        /// <summary>
        /// This qualifier's row in the PeakQualifier table for the compound's peak.
        /// </summary>
        public MyPeakQualifier PeakQualifier
        {
            get
            {
                var peak = Compound?.Peak;
                return peak != null && Batch.PeakQualifiers.TryGetValue((peak.BatchID, peak.SampleID, peak.CompoundID, QualifierID, peak.PeakID), out var peakQualifier) ? peakQualifier : null;
            }
        }
    }
}
