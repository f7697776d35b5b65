using System;
using System.Data;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A qualifier's result in a peak: one row of the PeakQualifier table.
    /// </summary>
    public class MyPeakQualifier : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal MyPeakQualifier(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;
    }
}
