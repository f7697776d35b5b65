/*
 * Checks the calibration math. Calculator fits curves over the calibration levels of the small
 * batch and back-calculates each level's concentration, and the tests compare the resulting
 * residuals with values worked out by hand. Each test writes a dataset to a temporary batch file
 * and opens it in UIState. MyBatch is then built on the dataset that UIState loaded, so the
 * calculator and the batch share the same rows. Every test calls FitCurveForCalRefSamples before
 * CalculateAccuracy.
 */
using System;
using System.IO;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using ReviewSheet.Batch;
using ReviewSheet.MassHunter;
using ReviewSheet.RibbonCommands.Utilities;
using Xunit;

namespace ReviewSheet.Tests
{
    public class CalculatorTests
    {
        /// <summary>
        /// Opens the dataset in the host stand-in (through a batch file) and builds the batch on it.
        /// </summary>
        static (UIState ui, MyBatch batch) Open(BatchDataSet dataSet)
        {
            // "N" formats the Guid as 32 hex digits, so each call gets its own file name.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".batch.xml");
            dataSet.WriteXml(path);
            var ui = new UIState();
            ui.OpenBatch(path);
            // The batch wraps the dataset UIState read from the file, not the dataSet argument, so
            // the calculator and the batch work on the same rows.
            return (ui, new MyBatch(ui._AppCommandContext.BatchDataSet, path));
        }

        /// <summary>
        /// Key is (BatchID 1, SampleID 2, compound, level); sample 2 (Cal1) holds all calibration
        /// rows.
        /// </summary>
        static MyLevel Level(MyBatch batch, short compoundId, short levelId) => batch.Levels[(1, 2, compoundId, levelId)];

        static object Field(MyBatch batch, string file, string compound, string field) => MyDeconstructedRowValue.GetRelatedValue(batch.GetCompound(file, compound), TestContext.Create(), field).Value;

        [Fact]
        public void ResidualsComeFromTheFitOfTheEnabledCalibrationLevels()
        {
            var (ui, batch) = Open(SmallBatch.Build());
            var calculator = new Calculator(ui);

            calculator.FitCurveForCalRefSamples();
            foreach (var level in batch.Levels)
            {
                calculator.CalculateAccuracy(level);
            }

            // Simazine: y = 1 + 69/7 x through (1,10), (2,22), (4,40); the disabled level 4 and the
            // QC level are back-calculated but not fitted.
            Assert.Equal(6.0 / 69, Level(batch, 2, 1).ResidualConcentration.Value, 9);
            // Residuals are absolute: level 2 back-calculates to (22 - 1) x 7 / 69 = 147/69, above
            // 2 = 138/69, yet 9/69 is expected.
            Assert.Equal(9.0 / 69, Level(batch, 2, 2).ResidualConcentration.Value, 9);
            Assert.Equal(841.0 / 69, Level(batch, 2, 4).ResidualConcentration.Value, 9);
            Assert.Equal(4.0 / 69, Level(batch, 2, 5).ResidualConcentration.Value, 9);
            // Atrazine on ratios to Atrazine-d5 fits exactly; Propazine has no enabled level.
            Assert.Equal(0, Level(batch, 1, 3).ResidualConcentration.Value, 9);
            Assert.Null(Level(batch, 4, 1).ResidualConcentration);
        }

        [Theory]
        [InlineData("Linear", "Ignore", "None", 0.130434783)]
        [InlineData("Linear", "Force", "None", 0.158878505)]
        [InlineData("Linear", "Force", "1/x", 0.138888889)]
        [InlineData("Linear", "Include", "None", 0.147727273)]
        [InlineData("Linear", "Ignore", "1/x2", 0.122448980)]
        [InlineData("Quadratic", "Ignore", "None", 0)]
        public void CurveFitSettingsOfTheCompoundApply(string type, string origin, string weight, double level2Residual)
        {
            var dataSet = SmallBatch.Build();
            // Only Cal1's Simazine row is changed, the sample that holds the calibration rows, and
            // it is changed before the dataset is written out.
            var simazine = dataSet.TargetCompound.FindByBatchIDSampleIDCompoundID(1, 2, 2);
            simazine.CurveFitType = type;
            simazine.CurveFitOrigin = origin;
            simazine.CurveFitWeight = weight;
            var (ui, batch) = Open(dataSet);
            var calculator = new Calculator(ui);

            calculator.FitCurveForCalRefSamples();
            calculator.CalculateAccuracy(Level(batch, 2, 2));

            // Worked for level 2 (response 22). Force fits y = bx with b = 214/21, giving 2.1589.
            // Force with 1/x weights gives b = 72/7 and 2.1389. Include adds the point (0, 0),
            // giving y = 0.4 + 10.057x and 2.1477. A quadratic passes exactly through the three
            // points, so the residual is 0.
            Assert.Equal(level2Residual, Level(batch, 2, 2).ResidualConcentration.Value, 8);
        }

        [Fact]
        public void QuadraticBackCalculationUsesTheRisingBranch()
        {
            var dataSet = SmallBatch.Build();
            dataSet.TargetCompound.FindByBatchIDSampleIDCompoundID(1, 2, 2).CurveFitType = "Quadratic";
            var (ui, batch) = Open(dataSet);
            var calculator = new Calculator(ui);

            calculator.FitCurveForCalRefSamples();
            // The curve tops out at x = 7.5 with y = 52.25. Response 30 has the roots (15 ± √89) /
            // 2, and the smaller one, on the rising side, gives 3 - 2.783 = 0.217.
            calculator.CalculateAccuracy(Level(batch, 2, 5));
            calculator.CalculateAccuracy(Level(batch, 2, 4));

            // y = -4 + 15x - x²: response 30 gives x = 2.783 (not 12.2); 200 is above the curve's top.
            Assert.Equal(0.216990566, Level(batch, 2, 5).ResidualConcentration.Value, 8);
            // Response 200 leads to x² - 15x + 204 = 0, which has no real root, so no residual is
            // set.
            Assert.Null(Level(batch, 2, 4).ResidualConcentration);
        }

        [Fact]
        public void FastAnalyzeOwnFieldsAreReadableByName()
        {
            var (ui, batch) = Open(SmallBatch.Build());
            var control = new ReviewSheetControl(ui) { MyBatch = batch };

            // MyBatch is set on the control in the initializer, before AddMyFields adds the fields
            // read by name below.
            FastAnalyze.AddMyFields(control);

            // Without ISTD: 30 x 4 / 40 from the highest enabled level (4, 40); Multiplier 2.
            Assert.Equal(3.0, (double)Field(batch, "Sample1.d", "Simazine", "PEAK.CalculatedConcentrationByHighestLevel"), 9);
            // The final concentration is the calculated 3 times the multiplier 2.
            Assert.Equal(6.0, (double)Field(batch, "Sample1.d", "Simazine", "PEAK.FinalConcentrationByHighestLevel"), 9);
            // Sample1's Simazine response of 30 is below the highest enabled response of 40, so it
            // is not above the curve; Atrazine's ratio of 0.6 is above 0.4.
            Assert.Equal(false, Field(batch, "Sample1.d", "Simazine", "PEAK.AboveCurve"));
            // With ISTD: response ratio 300/500 against level 3's response ratio 400/1000 at 4.
            Assert.Equal(6.0, (double)Field(batch, "Sample1.d", "Atrazine", "PEAK.CalculatedConcentrationByHighestLevel"), 9);
            Assert.Equal(true, Field(batch, "Sample1.d", "Atrazine", "PEAK.AboveCurve"));
            // No enabled calibration level: no estimate, no residual.
            Assert.Null(Field(batch, "Sample1.d", "Propazine", "PEAK.CalculatedConcentrationByHighestLevel"));
            Assert.Null(Field(batch, "Cal1.d", "Propazine", "MaximumResidualConcentration"));
            // Sample1 reaches Cal1 through CALREF. The value is the largest residual over
            // Simazine's levels 1 to 3 (6/69, 9/69 and 3/69); the disabled level 4's 841/69 is not
            // counted.
            Assert.Equal(9.0 / 69, (double)Field(batch, "Sample1.d", "Simazine", "CALREF.MaximumResidualConcentration"), 9);
        }
    }
}
