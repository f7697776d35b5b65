// Stands in for the host program's typed batch dataset (QuantitationDataSet): hand-written typed tables and rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// A typed table: enumerable as its typed rows, rows created as TRow.
    /// </summary>
    public abstract class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
    {
        protected TypedTable(string tableName, string[] keyColumns, params (string name, Type type)[] columns)
            : base(tableName)
        {
            // One XML element per row, its columns as attributes: the batch file stays a readable table.
            foreach (var (name, type) in columns)
            {
                DataColumn column = Columns.Add(name, type);
                column.ColumnMapping = MappingType.Attribute;
                if (type == typeof(DateTime))
                {
                    column.DateTimeMode = DataSetDateTime.Unspecified;
                }
            }
            PrimaryKey = keyColumns.Select(k => Columns[k]).ToArray();
        }

        public int Count => Rows.Count;

        public TRow this[int index] => (TRow) Rows[index];

        public new TRow NewRow()
        {
            return (TRow) base.NewRow();
        }

        protected TRow FindByKey(params object[] key)
        {
            return (TRow) Rows.Find(key);
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        public IEnumerator<TRow> GetEnumerator()
        {
            return Rows.Cast<TRow>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A typed row: value-type columns throw StrongTypingException when null (ask Is...Null first),
    /// string columns read null.
    /// </summary>
    public abstract class TypedRow : DataRow
    {
        protected TypedRow(DataRowBuilder builder) : base(builder)
        {
        }

        protected T Get<T>(string column) where T : struct
        {
            object value = this[column];
            if (value == DBNull.Value)
            {
                throw new StrongTypingException("The value for column '" + column + "' in table '" + Table.TableName + "' is DBNull.", null);
            }
            return (T) value;
        }

        protected string GetString(string column)
        {
            return this[column] as string;
        }

        protected void Set(string column, object value)
        {
            this[column] = value ?? DBNull.Value;
        }
    }

    public class QuantitationDataSet : DataSet
    {
        public QuantitationDataSet()
        {
            DataSetName = "QuantitationDataSet";
            Tables.Add(new BatchDataTable());
            Tables.Add(new AnalysisDataTable());
            Tables.Add(new TargetCompoundDataTable());
            Tables.Add(new TargetQualifierDataTable());
            Tables.Add(new PeakDataTable());
            Tables.Add(new PeakQualifierDataTable());
            Tables.Add(new CalibrationDataTable());
        }

        public BatchDataTable Batch => (BatchDataTable) Tables["Batch"];
        public AnalysisDataTable Analysis => (AnalysisDataTable) Tables["Analysis"];
        public TargetCompoundDataTable TargetCompound => (TargetCompoundDataTable) Tables["TargetCompound"];
        public TargetQualifierDataTable TargetQualifier => (TargetQualifierDataTable) Tables["TargetQualifier"];
        public PeakDataTable Peak => (PeakDataTable) Tables["Peak"];
        public PeakQualifierDataTable PeakQualifier => (PeakQualifierDataTable) Tables["PeakQualifier"];
        public CalibrationDataTable Calibration => (CalibrationDataTable) Tables["Calibration"];

        /// <summary>
        /// All calibration rows of the batch.
        /// </summary>
        public CalibrationRow[] GetCalibrationRows()
        {
            return Calibration.ToArray();
        }

        /// <summary>
        /// The calibration rows the compound's sample uses: those of the compound in the sample's
        /// calibration reference sample (the sample itself when it names none).
        /// </summary>
        public CalibrationRow[] GetCalibrationRowsForCompound(TargetCompoundRow compound)
        {
            short calRefSampleId = compound.SampleID;
            BatchRow sample = Batch.FindByBatchIDSampleID(compound.BatchID, compound.SampleID);
            if (sample != null && !sample.IsCalibrationReferenceSampleIDNull())
            {
                calRefSampleId = sample.CalibrationReferenceSampleID;
            }
            return Calibration
                .Where(c => c.BatchID == compound.BatchID && c.SampleID == calRefSampleId && c.CompoundID == compound.CompoundID)
                .OrderBy(c => c.LevelID)
                .ToArray();
        }

        public class BatchDataTable : TypedTable<BatchRow>
        {
            public BatchDataTable()
                : base("Batch", new[] { "BatchID", "SampleID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("DataFileName", typeof(string)),
                    ("DataPathName", typeof(string)), ("SampleName", typeof(string)), ("SampleType", typeof(string)),
                    ("SampleInformation", typeof(string)), ("AcqDateTime", typeof(DateTime)),
                    ("AcqMethodFileName", typeof(string)), ("LevelName", typeof(string)),
                    ("CalibrationReferenceSampleID", typeof(short)))
            {
            }

            public BatchRow FindByBatchIDSampleID(short batchID, short sampleID) => FindByKey(batchID, sampleID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new BatchRow(builder);
        }

        public class BatchRow : TypedRow
        {
            internal BatchRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public string DataFileName { get => GetString("DataFileName"); set => Set("DataFileName", value); }
            public string DataPathName { get => GetString("DataPathName"); set => Set("DataPathName", value); }
            public string SampleName { get => GetString("SampleName"); set => Set("SampleName", value); }
            public string SampleType { get => GetString("SampleType"); set => Set("SampleType", value); }
            public string SampleInformation { get => GetString("SampleInformation"); set => Set("SampleInformation", value); }
            public DateTime AcqDateTime { get => Get<DateTime>("AcqDateTime"); set => Set("AcqDateTime", value); }
            public string AcqMethodFileName { get => GetString("AcqMethodFileName"); set => Set("AcqMethodFileName", value); }
            public string LevelName { get => GetString("LevelName"); set => Set("LevelName", value); }
            public short CalibrationReferenceSampleID { get => Get<short>("CalibrationReferenceSampleID"); set => Set("CalibrationReferenceSampleID", value); }

            public bool IsLevelNameNull() => IsNull("LevelName");
            public bool IsCalibrationReferenceSampleIDNull() => IsNull("CalibrationReferenceSampleID");
        }

        public class AnalysisDataTable : TypedTable<AnalysisRow>
        {
            public AnalysisDataTable()
                : base("Analysis", new[] { "BatchID" },
                    ("BatchID", typeof(short)), ("BatchName", typeof(string)), ("BatchDataPathFileName", typeof(string)),
                    ("AnalysisTimeStamp", typeof(DateTime)), ("AnalystName", typeof(string)))
            {
            }

            public AnalysisRow FindByBatchID(short batchID) => FindByKey(batchID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new AnalysisRow(builder);
        }

        public class AnalysisRow : TypedRow
        {
            internal AnalysisRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public string BatchName { get => GetString("BatchName"); set => Set("BatchName", value); }
            public string BatchDataPathFileName { get => GetString("BatchDataPathFileName"); set => Set("BatchDataPathFileName", value); }
            public DateTime AnalysisTimeStamp { get => Get<DateTime>("AnalysisTimeStamp"); set => Set("AnalysisTimeStamp", value); }
            public string AnalystName { get => GetString("AnalystName"); set => Set("AnalystName", value); }
        }

        public class TargetCompoundDataTable : TypedTable<TargetCompoundRow>
        {
            public TargetCompoundDataTable()
                : base("TargetCompound", new[] { "BatchID", "SampleID", "CompoundID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("CompoundID", typeof(short)),
                    ("CompoundName", typeof(string)), ("CompoundType", typeof(string)), ("ISTDCompoundID", typeof(short)),
                    ("RetentionTime", typeof(double)), ("CurveFitFormula", typeof(string)), ("CurveFitR2", typeof(double)),
                    ("CurveFitType", typeof(string)), ("CurveFitOrigin", typeof(string)), ("CurveFitWeight", typeof(string)),
                    ("Multiplier", typeof(double)), ("ISTDConcentration", typeof(double)))
            {
            }

            public TargetCompoundRow FindByBatchIDSampleIDCompoundID(short batchID, short sampleID, short compoundID)
                => FindByKey(batchID, sampleID, compoundID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TargetCompoundRow(builder);
        }

        public class TargetCompoundRow : TypedRow
        {
            internal TargetCompoundRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public short CompoundID { get => Get<short>("CompoundID"); set => Set("CompoundID", value); }
            public string CompoundName { get => GetString("CompoundName"); set => Set("CompoundName", value); }
            public string CompoundType { get => GetString("CompoundType"); set => Set("CompoundType", value); }
            public short ISTDCompoundID { get => Get<short>("ISTDCompoundID"); set => Set("ISTDCompoundID", value); }
            public double RetentionTime { get => Get<double>("RetentionTime"); set => Set("RetentionTime", value); }
            public string CurveFitFormula { get => GetString("CurveFitFormula"); set => Set("CurveFitFormula", value); }
            public double CurveFitR2 { get => Get<double>("CurveFitR2"); set => Set("CurveFitR2", value); }
            public string CurveFitType { get => GetString("CurveFitType"); set => Set("CurveFitType", value); }
            public string CurveFitOrigin { get => GetString("CurveFitOrigin"); set => Set("CurveFitOrigin", value); }
            public string CurveFitWeight { get => GetString("CurveFitWeight"); set => Set("CurveFitWeight", value); }
            public double Multiplier { get => Get<double>("Multiplier"); set => Set("Multiplier", value); }
            public double ISTDConcentration { get => Get<double>("ISTDConcentration"); set => Set("ISTDConcentration", value); }

            public bool IsISTDCompoundIDNull() => IsNull("ISTDCompoundID");
            public bool IsRetentionTimeNull() => IsNull("RetentionTime");
            public bool IsCurveFitR2Null() => IsNull("CurveFitR2");
            public void SetCurveFitR2Null() => Set("CurveFitR2", DBNull.Value);
            public bool IsMultiplierNull() => IsNull("Multiplier");
            public bool IsISTDConcentrationNull() => IsNull("ISTDConcentration");
        }

        public class TargetQualifierDataTable : TypedTable<TargetQualifierRow>
        {
            public TargetQualifierDataTable()
                : base("TargetQualifier", new[] { "BatchID", "SampleID", "CompoundID", "QualifierID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("CompoundID", typeof(short)),
                    ("QualifierID", typeof(short)), ("QualifierName", typeof(string)), ("SelectedMZ", typeof(double)),
                    ("RelativeResponse", typeof(double)), ("OutlierPeakNotFound", typeof(string)))
            {
            }

            public TargetQualifierRow FindByBatchIDSampleIDCompoundIDQualifierID(short batchID, short sampleID, short compoundID, short qualifierID)
                => FindByKey(batchID, sampleID, compoundID, qualifierID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new TargetQualifierRow(builder);
        }

        public class TargetQualifierRow : TypedRow
        {
            internal TargetQualifierRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public short CompoundID { get => Get<short>("CompoundID"); set => Set("CompoundID", value); }
            public short QualifierID { get => Get<short>("QualifierID"); set => Set("QualifierID", value); }
            public string QualifierName { get => GetString("QualifierName"); set => Set("QualifierName", value); }
            public double SelectedMZ { get => Get<double>("SelectedMZ"); set => Set("SelectedMZ", value); }
            public double RelativeResponse { get => Get<double>("RelativeResponse"); set => Set("RelativeResponse", value); }
            public string OutlierPeakNotFound { get => GetString("OutlierPeakNotFound"); set => Set("OutlierPeakNotFound", value); }
        }

        public class PeakDataTable : TypedTable<PeakRow>
        {
            public PeakDataTable()
                : base("Peak", new[] { "BatchID", "SampleID", "CompoundID", "PeakID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("CompoundID", typeof(short)),
                    ("PeakID", typeof(short)), ("RetentionTime", typeof(double)), ("TargetResponse", typeof(double)),
                    ("CalculatedConcentration", typeof(double)), ("FinalConcentration", typeof(double)),
                    ("Accuracy", typeof(double)))
            {
            }

            public PeakRow FindByBatchIDSampleIDCompoundIDPeakID(short batchID, short sampleID, short compoundID, short peakID)
                => FindByKey(batchID, sampleID, compoundID, peakID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PeakRow(builder);
        }

        public class PeakRow : TypedRow
        {
            internal PeakRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public short CompoundID { get => Get<short>("CompoundID"); set => Set("CompoundID", value); }
            public short PeakID { get => Get<short>("PeakID"); set => Set("PeakID", value); }
            public double RetentionTime { get => Get<double>("RetentionTime"); set => Set("RetentionTime", value); }
            public double TargetResponse { get => Get<double>("TargetResponse"); set => Set("TargetResponse", value); }
            public double CalculatedConcentration { get => Get<double>("CalculatedConcentration"); set => Set("CalculatedConcentration", value); }
            public double FinalConcentration { get => Get<double>("FinalConcentration"); set => Set("FinalConcentration", value); }
            public double Accuracy { get => Get<double>("Accuracy"); set => Set("Accuracy", value); }

            public bool IsRetentionTimeNull() => IsNull("RetentionTime");
            public bool IsTargetResponseNull() => IsNull("TargetResponse");
            public bool IsCalculatedConcentrationNull() => IsNull("CalculatedConcentration");
            public void SetCalculatedConcentrationNull() => Set("CalculatedConcentration", DBNull.Value);
            public void SetFinalConcentrationNull() => Set("FinalConcentration", DBNull.Value);
            public void SetAccuracyNull() => Set("Accuracy", DBNull.Value);
        }

        public class PeakQualifierDataTable : TypedTable<PeakQualifierRow>
        {
            public PeakQualifierDataTable()
                : base("PeakQualifier", new[] { "BatchID", "SampleID", "CompoundID", "QualifierID", "PeakID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("CompoundID", typeof(short)),
                    ("QualifierID", typeof(short)), ("PeakID", typeof(short)), ("QualifierResponseRatio", typeof(double)),
                    ("RetentionTime", typeof(double)), ("OutlierQualifierOutOfLimits", typeof(string)))
            {
            }

            public PeakQualifierRow FindByBatchIDSampleIDCompoundIDQualifierIDPeakID(short batchID, short sampleID, short compoundID, short qualifierID, short peakID)
                => FindByKey(batchID, sampleID, compoundID, qualifierID, peakID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PeakQualifierRow(builder);
        }

        public class PeakQualifierRow : TypedRow
        {
            internal PeakQualifierRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public short CompoundID { get => Get<short>("CompoundID"); set => Set("CompoundID", value); }
            public short QualifierID { get => Get<short>("QualifierID"); set => Set("QualifierID", value); }
            public short PeakID { get => Get<short>("PeakID"); set => Set("PeakID", value); }
            public double QualifierResponseRatio { get => Get<double>("QualifierResponseRatio"); set => Set("QualifierResponseRatio", value); }
            public double RetentionTime { get => Get<double>("RetentionTime"); set => Set("RetentionTime", value); }
            public string OutlierQualifierOutOfLimits { get => GetString("OutlierQualifierOutOfLimits"); set => Set("OutlierQualifierOutOfLimits", value); }

            public bool IsQualifierResponseRatioNull() => IsNull("QualifierResponseRatio");
            public bool IsRetentionTimeNull() => IsNull("RetentionTime");
        }

        public class CalibrationDataTable : TypedTable<CalibrationRow>
        {
            public CalibrationDataTable()
                : base("Calibration", new[] { "BatchID", "SampleID", "CompoundID", "LevelID" },
                    ("BatchID", typeof(short)), ("SampleID", typeof(short)), ("CompoundID", typeof(short)),
                    ("LevelID", typeof(short)), ("LevelName", typeof(string)), ("LevelConcentration", typeof(double)),
                    ("LevelEnable", typeof(bool)), ("LevelResponse", typeof(double)), ("CalibrationType", typeof(string)),
                    ("CalibrationSTDPathName", typeof(string)))
            {
            }

            public CalibrationRow FindByBatchIDSampleIDCompoundIDLevelID(short batchID, short sampleID, short compoundID, short levelID)
                => FindByKey(batchID, sampleID, compoundID, levelID);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new CalibrationRow(builder);
        }

        public class CalibrationRow : TypedRow
        {
            internal CalibrationRow(DataRowBuilder builder) : base(builder)
            {
            }

            public short BatchID { get => Get<short>("BatchID"); set => Set("BatchID", value); }
            public short SampleID { get => Get<short>("SampleID"); set => Set("SampleID", value); }
            public short CompoundID { get => Get<short>("CompoundID"); set => Set("CompoundID", value); }
            public short LevelID { get => Get<short>("LevelID"); set => Set("LevelID", value); }
            public string LevelName { get => GetString("LevelName"); set => Set("LevelName", value); }
            public double LevelConcentration { get => Get<double>("LevelConcentration"); set => Set("LevelConcentration", value); }
            public bool LevelEnable { get => Get<bool>("LevelEnable"); set => Set("LevelEnable", value); }
            public double LevelResponse { get => Get<double>("LevelResponse"); set => Set("LevelResponse", value); }
            public string CalibrationType { get => GetString("CalibrationType"); set => Set("CalibrationType", value); }
            public string CalibrationSTDPathName { get => GetString("CalibrationSTDPathName"); set => Set("CalibrationSTDPathName", value); }

            public bool IsLevelConcentrationNull() => IsNull("LevelConcentration");
            public bool IsLevelEnableNull() => IsNull("LevelEnable");
            public bool IsLevelResponseNull() => IsNull("LevelResponse");
            public bool IsCalibrationSTDPathNameNull() => IsNull("CalibrationSTDPathName");
        }
    }
}
