/*
 * Builds a snapshot of the host's batch dataset and answers lookups on it. The constructor first
 * calls Item.Describe for each item type, which fills that type's static Names and ValueTypes;
 * these are shared, so every new MyBatch replaces them for all items. It then builds items table
 * by table. The order matters: compounds find their sample in Samples, and levels and qualifiers
 * find their compound in Compounds, so each table's parents must already be loaded. Lookups go
 * from data file name to sample, compound and calibration level. TryRefreshFromLiveRows later
 * re-reads values into the same items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// Snapshot of the host's batch dataset as items, with the batch-level fields.
    /// </summary>
    public class MyBatch
    {
        /// <summary>
        /// The batch-level field names: the Analysis columns and BatchFilePath.
        /// </summary>
        public static List<string> Names = new List<string>();

        public static Dictionary<string, object[]> CachedNames = new Dictionary<string, object[]>();

        /// <summary>
        /// ReadBatchFields writes this key after the Analysis columns, so it replaces an Analysis
        /// column of the same name, ignoring case.
        /// </summary>
        const string BatchFilePathField = "BatchFilePath";

        readonly string _batchFilePath;
        readonly DataRow _analysisRow;
        readonly Dictionary<string, object> _batchFields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds only the first sample read for each data file name, compared ignoring case; later
        /// samples with the same file are reachable only through Samples.
        /// </summary>
        readonly Dictionary<string, MySample> _samplesByFile = new Dictionary<string, MySample>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds the qualifiers, peaks and peak qualifiers, which have no ID dictionary of their
        /// own here, so that a refresh reaches them too. This includes peaks that lost the PeakItem
        /// slot to a lower PeakID.
        /// </summary>
        readonly List<Item> _otherItems = new List<Item>();

        public Dictionary<(short BatchID, short SampleID), MySample> Samples { get; } = new Dictionary<(short, short), MySample>();

        public Dictionary<(short BatchID, short SampleID, short CompoundID), MyCompound> Compounds { get; } = new Dictionary<(short, short, short), MyCompound>();

        public Dictionary<(short BatchID, short SampleID, short CompoundID, short LevelID), MyLevel> Levels { get; } = new Dictionary<(short, short, short, short), MyLevel>();

        internal Dictionary<(short BatchID, short SampleID, short CompoundID, short QualifierID, short PeakID), MyPeakQualifier> PeakQualifiers { get; } = new Dictionary<(short, short, short, short, short), MyPeakQualifier>();

        public MyBatch(BatchDataSet dataSet, string batchFilePath)
        {
            _batchFilePath = batchFilePath;

            DataTable samples = dataSet.Tables["Batch"];
            DataTable compounds = dataSet.Tables["TargetCompound"];
            DataTable levels = dataSet.Tables["Calibration"];
            DataTable qualifiers = dataSet.Tables["TargetQualifier"];
            DataTable peaks = dataSet.Tables["Peak"];
            DataTable peakQualifiers = dataSet.Tables["PeakQualifier"];
            DataTable analysis = dataSet.Tables["Analysis"];

            // Must run before any item is built, because the Item constructor sizes Values from
            // ValueTypes. For example, a Peak table with 10 columns puts
            // CalculatedConcentrationByHighestLevel at index 10, AboveCurve at 11 and
            // FinalConcentrationByHighestLevel at 12.
            MySample.ValueTypes = Item.Describe(MySample.Names, samples);
            MyCompound.ValueTypes = Item.Describe(MyCompound.Names, compounds, (nameof(MyCompound.MaximumResidualConcentration), typeof(double)));
            MyLevel.ValueTypes = Item.Describe(MyLevel.Names, levels, (nameof(MyLevel.ResidualConcentration), typeof(double)));
            MyQualifier.ValueTypes = Item.Describe(MyQualifier.Names, qualifiers);
            MyPeak.ValueTypes = Item.Describe(MyPeak.Names, peaks,
                (nameof(MyPeak.CalculatedConcentrationByHighestLevel), typeof(double)),
                (nameof(MyPeak.AboveCurve), typeof(bool)),
                (nameof(MyPeak.FinalConcentrationByHighestLevel), typeof(double)));
            MyPeakQualifier.ValueTypes = Item.Describe(MyPeakQualifier.Names, peakQualifiers);

            foreach (DataRow row in Rows(samples))
            {
                var sample = new MySample(this, row);
                // A later row with the same BatchID and SampleID replaces the earlier one in this
                // dictionary.
                Samples[(sample.BatchID, sample.SampleID)] = sample;
                if (sample.DataFileName != null && !_samplesByFile.ContainsKey(sample.DataFileName))
                {
                    _samplesByFile[sample.DataFileName] = sample;
                }
            }

            foreach (DataRow row in Rows(compounds))
            {
                var compound = new MyCompound(this, row);
                Compounds[(compound.BatchID, compound.SampleID, compound.CompoundID)] = compound;
                // A compound whose sample is not in Samples still goes into Compounds but joins no
                // sample's list. When names repeat, the first compound read keeps the name slot.
                if (Samples.TryGetValue((compound.BatchID, compound.SampleID), out var sample))
                {
                    sample.CompoundList.Add(compound);
                    if (compound.CompoundName != null && !sample.CompoundsByName.ContainsKey(compound.CompoundName))
                    {
                        sample.CompoundsByName[compound.CompoundName] = compound;
                    }
                }
            }

            foreach (DataRow row in Rows(levels))
            {
                var level = new MyLevel(this, row);
                Levels[(level.BatchID, level.SampleID, level.CompoundID, level.LevelID)] = level;
                level.Compound?.LevelList.Add(level);
            }

            // Sorting by QualifierID makes each compound's Qualifiers list, and so GetQualifier's
            // zero-based index, follow QualifierID order.
            foreach (DataRow row in Rows(qualifiers).OrderBy(r => Convert.ToInt16(r["QualifierID"], CultureInfo.InvariantCulture)))
            {
                var qualifier = new MyQualifier(this, row);
                _otherItems.Add(qualifier);
                qualifier.Compound?.Qualifiers.Add(qualifier);
            }

            // A compound's peak is its peak with the lowest PeakID.
            foreach (DataRow row in Rows(peaks).OrderByDescending(r => Convert.ToInt16(r["PeakID"], CultureInfo.InvariantCulture)))
            {
                var peak = new MyPeak(this, row);
                _otherItems.Add(peak);
                if (Compounds.TryGetValue((peak.BatchID, peak.SampleID, peak.CompoundID), out var compound))
                {
                    // Rows arrive with PeakIDs 3, 2, 1, so each assignment replaces the last one
                    // and PeakItem ends on PeakID 1.
                    compound.PeakItem = peak;
                }
            }

            foreach (DataRow row in Rows(peakQualifiers))
            {
                var peakQualifier = new MyPeakQualifier(this, row);
                _otherItems.Add(peakQualifier);
                // The key is read from the row directly; a duplicate key keeps the last row.
                PeakQualifiers[(Id(row, "BatchID"), Id(row, "SampleID"), Id(row, "CompoundID"), Id(row, "QualifierID"), Id(row, "PeakID"))] = peakQualifier;
            }

            Names = new List<string>();
            if (analysis != null)
            {
                Names.AddRange(analysis.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                // Only the first Analysis row that passes IsValid supplies batch fields; any
                // further rows are ignored.
                _analysisRow = Rows(analysis).FirstOrDefault();
            }
            Names.Add(BatchFilePathField);
            ReadBatchFields();
        }

        /// <summary>
        /// Null for an unknown field.
        /// </summary>
        public object this[string field] => field != null && _batchFields.TryGetValue(field, out var value) ? value : null;

        public MySample GetSample(string dataFileName)
        {
            return dataFileName != null && _samplesByFile.TryGetValue(dataFileName, out var sample) ? sample : null;
        }

        public MyCompound GetCompound(string dataFileName, string compoundName)
        {
            return GetSample(dataFileName)?.GetCompound(compoundName);
        }

        /// <summary>
        /// Among the calibration reference compound's levels: without levelIdOrCalibrationFile, the
        /// one whose CalibrationSTDPathName file is the data file (else any in the batch); with it,
        /// LevelID as text, then as an integer ("1.0000" is 1), then the CalibrationSTDPathName file.
        /// </summary>
        public MyLevel ResolveLevel(string dataFileName, string compoundName, string levelIdOrCalibrationFile, bool enabledCalibrationOnly)
        {
            // Each step (sample by file, compound by name, calibration reference compound) can be
            // null, and any null yields no candidates.
            IEnumerable<MyLevel> candidates = GetCompound(dataFileName, compoundName)?.CalibrationReferenceCompound?.Levels ?? Enumerable.Empty<MyLevel>();
            if (enabledCalibrationOnly)
            {
                candidates = candidates.Where(IsEnabledCalibration);
            }

            if (levelIdOrCalibrationFile == null)
            {
                // The fallback searches every level in the batch, from any sample, whose compound
                // name matches ignoring case, under the same enabled filter.
                return candidates.FirstOrDefault(l => IsCalibrationFile(l, dataFileName))
                    ?? Levels.Values.FirstOrDefault(l => (!enabledCalibrationOnly || IsEnabledCalibration(l)) && IsCalibrationFile(l, dataFileName)
                        && string.Equals(l.Compound?.CompoundName, compoundName, StringComparison.OrdinalIgnoreCase));
            }

            string levelIdOrFile = levelIdOrCalibrationFile.Trim();
            var levels = candidates.ToList();
            // LevelID is printed with the invariant culture, so "1" matches here. "1.0000" and
            // "01" do not, and they go on to TryNormalizeLevelId.
            var level = levels.FirstOrDefault(l => l.LevelID.ToString(CultureInfo.InvariantCulture) == levelIdOrFile);
            if (level == null && TryNormalizeLevelId(levelIdOrFile, out short levelId))
            {
                level = levels.FirstOrDefault(l => l.LevelID == levelId);
            }
            // If the text is neither a LevelID, for example "Cal1.d", it is compared as a
            // calibration file name.
            return level ?? levels.FirstOrDefault(l => IsCalibrationFile(l, levelIdOrFile));
        }

        /// <summary>
        /// Re-reads the rows' columns (own fields stay); false when a row is gone.
        /// </summary>
        public bool TryRefreshFromLiveRows()
        {
            try
            {
                var items = Samples.Values.Cast<Item>().Concat(Compounds.Values).Concat(Levels.Values).Concat(_otherItems).ToList();
                // Every row is checked before any is read, so a vanished row leaves all items
                // untouched rather than half refreshed. The catches cover rows that fail while
                // being read. Only values are re-read: the dictionaries and links stay keyed by
                // the IDs read in the constructor.
                if (items.Any(i => !i.DataRow.IsValid()) || (_analysisRow != null && !_analysisRow.IsValid()))
                {
                    return false;
                }
                foreach (var item in items)
                {
                    item.ReadRow();
                }
                ReadBatchFields();
                return true;
            }
            catch (RowNotInTableException)
            {
                return false;
            }
            catch (DeletedRowInaccessibleException)
            {
                return false;
            }
        }

        void ReadBatchFields()
        {
            // Clearing first drops fields whose columns are gone from the Analysis table.
            _batchFields.Clear();
            if (_analysisRow != null)
            {
                foreach (DataColumn column in _analysisRow.Table.Columns)
                {
                    object value = _analysisRow[column];
                    // DBNull becomes null, as in Item.ReadRow.
                    _batchFields[column.ColumnName] = value == DBNull.Value ? null : value;
                }
            }
            _batchFields[BatchFilePathField] = _batchFilePath;
        }

        static bool IsEnabledCalibration(MyLevel level)
        {
            // A level must be both enabled and of type Calibration; a disabled calibration level
            // or an enabled non-calibration level fails.
            return level.LevelEnable && level.CalibrationType == CalibrationType.Calibration;
        }

        static bool IsCalibrationFile(MyLevel level, string fileName)
        {
            // Only the file name parts are compared, ignoring case, so "D:\Data\Cal1.d" matches
            // "Cal1.d". An empty value on either side never matches.
            return !string.IsNullOrEmpty(level.CalibrationSTDPathName) && !string.IsNullOrEmpty(fileName)
                && string.Equals(FileNameOf(level.CalibrationSTDPathName), FileNameOf(fileName), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The last part of a path with either separator (Windows paths on any platform).
        /// </summary>
        internal static string FileNameOf(string path)
        {
            // Trimming trailing separators first makes "C:\Data\Cal1.d\" give "Cal1.d". With no
            // separator, LastIndexOfAny returns -1, so the whole string is returned; null gives
            // null.
            string trimmed = path?.TrimEnd('\\', '/');
            return trimmed?.Substring(trimmed.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }

        /// <summary>
        /// A cell may show LevelID 1 as "1.0000".
        /// </summary>
        static bool TryNormalizeLevelId(string text, out short levelId)
        {
            levelId = 0;
            // The invariant culture is tried first, then the current culture. For example,
            // "1,0000" fails the invariant parse because Float allows no thousands separator, but
            // it parses as 1 in a culture whose decimal mark is a comma.
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                && !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                return false;
            }
            // Rejects fractions such as 1.5, values outside the short range and NaN, since NaN
            // never equals its rounded self.
            if (number != Math.Round(number) || number < short.MinValue || number > short.MaxValue)
            {
                return false;
            }
            levelId = (short)number;
            return true;
        }

        static short Id(DataRow row, string column)
        {
            return Convert.ToInt16(row[column], CultureInfo.InvariantCulture);
        }

        static IEnumerable<DataRow> Rows(DataTable table)
        {
            // A missing table gives no rows, and rows failing IsValid are skipped everywhere the
            // constructor reads.
            return table == null ? Enumerable.Empty<DataRow>() : table.Rows.Cast<DataRow>().Where(r => r.IsValid());
        }
    }
}
