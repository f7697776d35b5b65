using System;
using System.Collections.Generic;
using System.Data;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A sample: one row of the Batch table and the compounds measured in it.
    /// </summary>
    public class MySample : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal readonly List<MyCompound> CompoundList = new List<MyCompound>();
        internal readonly Dictionary<string, MyCompound> CompoundsByName = new Dictionary<string, MyCompound>(StringComparer.OrdinalIgnoreCase);

        internal MySample(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;

        public short BatchID => GetShort("BatchID");

        public short SampleID => GetShort("SampleID");

        public string DataFileName => GetString("DataFileName");

        public DateTime AcqDateTime => Get("AcqDateTime") is DateTime time ? time : DateTime.MinValue;

        public string SampleTypeText => GetString("SampleType");

        internal string LevelName => GetString("LevelName");

        public IEnumerable<MyCompound> Compounds => CompoundList;

        public MyCompound GetCompound(string compoundName)
        {
            return compoundName != null && CompoundsByName.TryGetValue(compoundName, out var compound) ? compound : null;
        }

        /// <summary>
        /// The sample named by this sample's CalibrationReferenceSampleID; null when the batch
        /// names none or the named sample is not in the batch.
        /// </summary>
        public MySample CalibrationReferenceSample
        {
            get
            {
                short? id = GetNullableShort("CalibrationReferenceSampleID");
                return id.HasValue && Batch.Samples.TryGetValue((BatchID, id.Value), out var sample) ? sample : null;
            }
        }
    }
}
