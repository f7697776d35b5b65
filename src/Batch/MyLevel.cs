using System;
using System.Data;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// A calibration level: one row of the Calibration table, owned by a compound of the
    /// calibration reference sample.
    /// </summary>
    public class MyLevel : Item
    {
        public static readonly MyDictionary Names = new MyDictionary();
        public static Type[] ValueTypes = Array.Empty<Type>();

        internal MyLevel(MyBatch batch, DataRow row) : base(batch, row)
        {
        }

        protected override MyDictionary NameDictionary => Names;

        protected override Type[] Types => ValueTypes;

        public short BatchID => GetShort("BatchID");

        public short SampleID => GetShort("SampleID");

        public short CompoundID => GetShort("CompoundID");

        public short LevelID => GetShort("LevelID");

        public string LevelName => GetString("LevelName");

        public double? LevelConcentration => GetDouble("LevelConcentration");

        public double? LevelResponse => GetDouble("LevelResponse");

        public bool LevelEnable => Get("LevelEnable") is bool enable && enable;

        public string CalibrationTypeText => GetString("CalibrationType");

        /// <summary>
        /// The row's CalibrationType text parsed ignoring case; unknown text reads as Method.
        /// </summary>
        public CalibrationType CalibrationType => Enum.TryParse(CalibrationTypeText, true, out CalibrationType type) ? type : CalibrationType.Method;

        public string CalibrationSTDPathName => GetString("CalibrationSTDPathName");

        public MyCompound Compound => Batch.Compounds.TryGetValue((BatchID, SampleID, CompoundID), out var compound) ? compound : null;

        public MySample Sample => Batch.Samples.TryGetValue((BatchID, SampleID), out var sample) ? sample : null;

        /// <summary>
        /// Own field set by Calculator.CalculateAccuracy.
        /// </summary>
        public double? ResidualConcentration
        {
            get => GetDouble(nameof(ResidualConcentration));
            set => Set(nameof(ResidualConcentration), value);
        }

        public int GetNameIndex(string name)
        {
            return Names.TryGetValue(name, out int index) ? index : -1;
        }
    }
}
