/*
 * Builds a five-sample quantitation batch in memory and checks how MyBatch and
 * MyDeconstructedRowValue.GetRelatedValue follow dotted field paths, such as
 * ISTD.PEAK.TargetResponse, from a compound or sample row across related rows. SmallBatch.Build
 * supplies the data. TestContext supplies an evaluation context whose sheet callbacks all throw,
 * and most tests read values through the Compound or Sample helpers. Other tests cover level
 * lookup by ID, number or file, batch fields read from the analysis row, and refreshing from the
 * live dataset rows after an edit or a delete.
 */
using System;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using GrapeCity.CalcEngine;
using ReviewSheet;
using ReviewSheet.Batch;
using Xunit;

namespace ReviewSheet.Tests
{
    /// <summary>
    /// A small batch: Blank1, Cal1 (holds the calibration rows), Cal2, QC1, Sample1 in that
    /// acquisition order, each with Atrazine (ISTD Atrazine-d5), Simazine (no ISTD), Atrazine-d5
    /// and Propazine (no enabled level).
    /// </summary>
    internal static class SmallBatch
    {
        /// <summary>
        /// Every row uses BatchID 1. SampleID s runs from 1 to 5 and, at index s - 1, picks the
        /// file, type, level and responses, so Sample1.d is sample 5.
        /// </summary>
        public static BatchDataSet Build()
        {
            var ds = new BatchDataSet();
            ds.Analysis.Rows.Add(1, "Small", @"C:\b\Small.batch.xml", new DateTime(2026, 1, 2), "Ann");
            string[] files = { "Blank1.d", "Cal1.d", "Cal2.d", "QC1.d", "Sample1.d" };
            string[] types = { "Blank", "Calibration", "Calibration", "QC", "Sample" };
            string[] levels = { null, "L1", "L2", null, null };
            // Responses per sample: Sample1 gets Atrazine 300, Simazine 30 and Atrazine-d5 500,
            // the values the relation tests read back, and QC1 gets Atrazine 250.
            double[] atrazine = { 5, 100, 200, 250, 300 }, simazine = { 1, 10, 22, 25, 30 }, istd = { 1000, 1000, 1000, 1000, 500 };
            for (short s = 1; s <= 5; s++)
            {
                // Acquisition times run from 8:00 for Blank1 to 12:00 for Sample1, which gives the
                // acquisition order the PREV hops in the tests rely on.
                ds.Batch.Rows.Add(1, s, files[s - 1], @"C:\b", files[s - 1], types[s - 1], null, new DateTime(2026, 1, 1, 7 + s, 0, 0), "m.M", levels[s - 1], 2);
                // Atrazine names compound 3 (Atrazine-d5) as its ISTD, which is why
                // ISTD.PEAK.TargetResponse on Sample1 gives 500; Simazine leaves that column null.
                ds.TargetCompound.Rows.Add(1, s, 1, "Atrazine", "Target", 3, 5.0, null, null, "Linear", "Ignore", "None", 1.0, 10.0);
                ds.TargetCompound.Rows.Add(1, s, 2, "Simazine", "Target", null, 4.0, null, null, "Linear", "Ignore", "None", 2.0, null);
                ds.TargetCompound.Rows.Add(1, s, 3, "Atrazine-d5", "ISTD", null, 5.0, null, null, "Linear", "Ignore", "None", 1.0, 10.0);
                ds.TargetCompound.Rows.Add(1, s, 4, "Propazine", "Target", null, 6.0, null, null, "Linear", "Ignore", "None", 1.0, null);
                ds.TargetQualifier.Rows.Add(1, s, 1, 1, "Q1", 173.1, 40.0, null);
                ds.Peak.Rows.Add(1, s, 1, 1, 5.0, atrazine[s - 1], null, null, null);
                ds.Peak.Rows.Add(1, s, 2, 1, 4.0, simazine[s - 1], 2.9, null, null);
                ds.Peak.Rows.Add(1, s, 3, 1, 5.0, istd[s - 1], null, null, null);
                ds.Peak.Rows.Add(1, s, 4, 1, 6.0, 50.0, null, null, null);
                // The qualifier value is 10 x s, so Sample1 gets 50, which the tests read back as
                // Q1.PEAK.QualifierResponseRatio.
                ds.PeakQualifier.Rows.Add(1, s, 1, 1, 1, 10.0 * s, 5.0, null);
            }
            // All calibration rows sit on sample 2 (Cal1). Levels 1 to 3 have concentrations 1, 2
            // and 4, Atrazine responses 100, 200 and 400 against a constant Atrazine-d5 of 1000,
            // and Simazine responses 10, 22 and 40. Propazine is disabled at every level.
            for (short l = 1; l <= 3; l++)
            {
                string path = $@"C:\b\Cal{l}.d";
                double conc = l == 3 ? 4 : l;
                ds.Calibration.Rows.Add(1, 2, 1, l, "L" + l, conc, true, conc * 100, "Calibration", path);
                ds.Calibration.Rows.Add(1, 2, 2, l, "L" + l, conc, true, new[] { 10.0, 22, 40 }[l - 1], "Calibration", path);
                ds.Calibration.Rows.Add(1, 2, 3, l, "L" + l, 10.0, true, 1000.0, "Calibration", path);
                ds.Calibration.Rows.Add(1, 2, 4, l, "L" + l, conc, false, conc * 10, "Calibration", path);
            }
            // Simazine also gets a disabled level 4 (concentration 8, response 200) and an enabled
            // QC level 5 (concentration 3, response 30) taken from QC1.d.
            ds.Calibration.Rows.Add(1, 2, 2, 4, "L4", 8.0, false, 200.0, "Calibration", @"C:\b\Cal4.d");
            ds.Calibration.Rows.Add(1, 2, 2, 5, "QC", 3.0, true, 30.0, "QC", @"C:\b\QC1.d");
            // AcceptChanges leaves every row Unchanged, so a later Delete marks the row Deleted
            // instead of removing it from the table.
            ds.AcceptChanges();
            return ds;
        }
    }

    /// <summary>
    /// The evaluation context of a formula in cell A1 of "Sheet1", for the logbook's address.
    /// </summary>
    internal sealed class TestContext : IEvaluationContext, IReferenceSource
    {
        /// <summary>
        /// Each call returns a fresh context.
        /// </summary>
        public static IEvaluationContext Create() => new TestContext();

        public IReferenceSource ReferenceSource => this;
        public string Name => "Sheet1";
        public int ContextRow => 0;
        public int ContextColumn => 0;
        public int ArrayRowOffset => 0;
        public int ArrayColumnOffset => 0;
        /// <summary>
        /// These callbacks throw, so a test that reaches lambda evaluation or cell reads fails
        /// instead of getting a value.
        /// </summary>
        public void Evaluate(LambdaDelegate lambda, IValue result) => throw new NotSupportedException();
        public void GetValue(IEvaluationContext context, int row, int column, int row2, int column2, IValuesArray target, bool convert) => throw new NotSupportedException();
        public void GetValue(IEvaluationContext context, int row, int column, IValue target) => throw new NotSupportedException();
    }

    public class BatchModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own dataset. Field
        /// initializers run before the constructor body, so _dataSet already exists when _batch is
        /// built on it.
        /// </summary>
        readonly BatchDataSet _dataSet = SmallBatch.Build();
        readonly MyBatch _batch;

        public BatchModelTests()
        {
            _batch = new MyBatch(_dataSet, @"C:\b\Small.batch.xml");
        }

        /// <summary>
        /// Finds the compound row of a data file and resolves a dotted field path from it; a null
        /// result gives null.
        /// </summary>
        object Compound(string file, string compound, string field) => MyDeconstructedRowValue.GetRelatedValue(_batch.GetCompound(file, compound), TestContext.Create(), field)?.Value;

        object Sample(string file, string field) => MyDeconstructedRowValue.GetRelatedValue(_batch.GetSample(file), TestContext.Create(), field)?.Value;

        [Fact]
        public void CompoundFieldsFollowTheRelations()
        {
            Assert.Equal("Atrazine", Compound("Sample1.d", "Atrazine", "CompoundName"));
            Assert.Equal(300.0, Compound("Sample1.d", "Atrazine", "PEAK.TargetResponse"));
            Assert.Equal(500.0, Compound("Sample1.d", "Atrazine", "ISTD.PEAK.TargetResponse"));
            Assert.Equal(50.0, Compound("Sample1.d", "Atrazine", "Q1.PEAK.QualifierResponseRatio"));
            Assert.Equal("Q1", Compound("Sample1.d", "Atrazine", "Q1.QualifierName"));
            Assert.Equal("Sample", Compound("Sample1.d", "Atrazine", "SAMPLE.SampleType"));
            // CALREF hops to Cal1, whose Atrazine response is 100; PREV and QC both land on QC1,
            // whose Atrazine response is 250.
            Assert.Equal(100.0, Compound("Sample1.d", "Atrazine", "CALREF.PEAK.TargetResponse"));
            Assert.Equal(250.0, Compound("Sample1.d", "Atrazine", "PREV.PEAK.TargetResponse"));
            Assert.Equal(250.0, Compound("Sample1.d", "Atrazine", "QC.PEAK.TargetResponse"));
            // LEVEL from Cal2 reaches level L2, whose concentration is 2.
            Assert.Equal(2.0, Compound("Cal2.d", "Atrazine", "LEVEL.LevelConcentration"));
            Assert.Null(Compound("Sample1.d", "Simazine", "ISTD.PEAK.TargetResponse"));
        }

        [Fact]
        public void SampleRelationsHopFromSampleToSample()
        {
            Assert.Equal("Cal1.d", Sample("Sample1.d", "CALREF.DataFileName"));
            Assert.Equal("QC1.d", Sample("Sample1.d", "PREV.DataFileName"));
            // Each PREV steps one sample back in acquisition order: Sample1 to QC1, then QC1 to
            // Cal2.
            Assert.Equal("Cal2.d", Sample("Sample1.d", "PREV.PREV.DataFileName"));
            Assert.Equal("QC1.d", Sample("Sample1.d", "QC.DataFileName"));
            Assert.Equal("Blank1.d", Sample("QC1.d", "BLANK.DataFileName"));
            // Blank1 is acquired first, so PREV finds nothing and gives null.
            Assert.Null(Sample("Blank1.d", "PREV.DataFileName"));
            Assert.Equal(typeof(DateTime), MyDeconstructedRowValue.GetRelatedValue(_batch.GetSample("QC1.d"), TestContext.Create(), "AcqDateTime").Type);
        }

        [Fact]
        public void UnknownFieldGivesNoValueAndLogsNameError()
        {
            var result = MyDeconstructedRowValue.GetRelatedValue(_batch.GetCompound("Sample1.d", "Atrazine"), TestContext.Create(), "ISTD.PEAK.NoSuchField");

            Assert.Null(result.Value);
            // The logged info names the table reached by the last hop (Peak) and the field.
            // Contains is used because Logbook.Items is read through the type and can hold entries
            // from other tests.
            Assert.Contains(Logbook.Items.ToList(), e => e.Severity == Severity.NameErr && e.Info == "Peak.NoSuchField");
        }

        [Theory]
        [InlineData("Cal2.d", null, false, 2)]
        [InlineData("Sample1.d", "3", false, 3)]
        [InlineData("Sample1.d", "1.0000", false, 1)]
        [InlineData("Sample1.d", "Cal2.d", false, 2)]
        [InlineData("Sample1.d", "7", false, -1)]
        [InlineData("Sample1.d", "2.5", false, -1)]
        public void ResolveLevelFindsTheLevelByIdNumberOrFile(string file, string levelIdOrFile, bool enabledOnly, int expected)
        {
            // A null levelIdOrFile takes the file's own level (Cal2.d is L2), and "1.0000"
            // resolves like "1". A file name matches the level's data file. The inputs 7 and 2.5
            // match no level, and their null result maps to -1.
            MyLevel level = _batch.ResolveLevel(file, "Atrazine", levelIdOrFile, enabledOnly);

            Assert.Equal(expected, level?.LevelID ?? -1);
        }

        [Fact]
        public void ResolveLevelWithTrueUsesOnlyEnabledCalibrationLevels()
        {
            // Level 5 is the QC row from QC1.d, so QC1 resolves to it. With enabledOnly true it is
            // not returned even though its row is enabled, which matches the test's rule of using
            // only enabled calibration levels. Propazine's level 2 is disabled, so only the false
            // call finds it.
            Assert.Equal(5, _batch.ResolveLevel("QC1.d", "Simazine", null, false).LevelID);
            Assert.Null(_batch.ResolveLevel("QC1.d", "Simazine", null, true));
            Assert.Null(_batch.ResolveLevel("Cal2.d", "Propazine", null, true));
            Assert.Equal(2, _batch.ResolveLevel("Cal2.d", "Propazine", null, false).LevelID);
        }

        [Fact]
        public void BatchFieldsComeFromTheAnalysisRow()
        {
            // The indexer reads columns of the Analysis row; an unknown name gives null instead of
            // throwing.
            Assert.Equal("Small", _batch["BatchName"]);
            Assert.Equal("Ann", _batch["AnalystName"]);
            Assert.Equal(new DateTime(2026, 1, 2), _batch["AnalysisTimeStamp"]);
            Assert.Null(_batch["NoSuchField"]);
            Assert.Contains("BatchDataPathFileName", MyBatch.Names);
        }

        [Fact]
        public void RefreshReadsLiveRowsAndFailsForARemovedRow()
        {
            // Sample 5, compound 1, peak 1 is Sample1's Atrazine peak; the edited response shows
            // up after the refresh.
            _dataSet.Peak.FindByBatchIDSampleIDCompoundIDPeakID(1, 5, 1, 1).TargetResponse = 321;
            Assert.True(_batch.TryRefreshFromLiveRows());
            Assert.Equal(321.0, Compound("Sample1.d", "Atrazine", "PEAK.TargetResponse"));

            _dataSet.Peak.FindByBatchIDSampleIDCompoundIDPeakID(1, 5, 1, 1).Delete();
            // Once the row is deleted the refresh reports failure.
            Assert.False(_batch.TryRefreshFromLiveRows());
        }
    }
}
