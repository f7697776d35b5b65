/*
 * Fits calibration curves for the compounds of calibration reference samples and uses them to
 * back-calculate each level's concentration. CalculateAll asks the host to recalculate the batch.
 * FitCurveForCalRefSamples then reads the host's batch data set, builds one Curve per compound
 * from its enabled Calibration levels and keeps each curve in a dictionary keyed by batch, sample
 * and compound. CalculateAccuracy reads that dictionary, so it must run after the fit. Point and
 * Value serve both paths, so a level is scaled by its ISTD the same way when fitted and when
 * checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.UIScriptIFImpls;
using MathNet.Numerics.LinearRegression;
using ReviewSheet.Batch;

namespace ReviewSheet.MassHunter
{
    /// <summary>
    /// Fast Analyze's calculations: the host's recalculation, curves and level residuals.
    /// </summary>
    public class Calculator
    {
        /// <summary>
        /// The host's UI state; its command context supplies both the batch recalculation and the
        /// BatchDataSet read by the fit.
        /// </summary>
        readonly UIState _uiState;
        /// <summary>
        /// Filled by FitCurveForCalRefSamples and read by CalculateAccuracy; a compound whose fit
        /// yields no curve has no entry, so its levels get no residual.
        /// </summary>
        readonly Dictionary<(short BatchID, short SampleID, short CompoundID), Curve> _curves = new Dictionary<(short, short, short), Curve>();

        public Calculator(UIState uiState)
        {
            _uiState = uiState;
        }

        public void CalculateAll()
        {
            _uiState._AppCommandContext.AnalyzeBatch();
        }

        /// <summary>
        /// Fits each compound of every calibration reference sample on its enabled Calibration
        /// levels (as ratios to the ISTD level of the same LevelID when there is one), with the
        /// compound's CurveFitType, CurveFitOrigin and CurveFitWeight.
        /// </summary>
        public void FitCurveForCalRefSamples()
        {
            // Cleared first so curves from an earlier fit do not survive, even when there is no
            // data set.
            _curves.Clear();
            BatchDataSet dataSet = _uiState._AppCommandContext.BatchDataSet;
            if (dataSet == null)
            {
                return;
            }

            // Pairs of a batch and a sample that any valid sample names as its calibration
            // reference; the set keeps each pair once when many samples share one reference.
            var calRefSamples = new HashSet<(short, short)>(dataSet.Batch
                .Where(s => s.IsValid() && !s.IsCalibrationReferenceSampleIDNull())
                .Select(s => (s.BatchID, s.CalibrationReferenceSampleID)));
            foreach (QuantitationDataSet.TargetCompoundRow compound in dataSet.TargetCompound.Where(c => c.IsValid() && calRefSamples.Contains((c.BatchID, c.SampleID))))
            {
                var points = new List<(double x, double y)>();
                foreach (QuantitationDataSet.CalibrationRow level in dataSet.Calibration.Where(l => l.IsValid() && l.BatchID == compound.BatchID && l.SampleID == compound.SampleID && l.CompoundID == compound.CompoundID))
                {
                    // Levels that are disabled, have no enable flag or have a type other than
                    // Calibration (compared case-insensitively) add no point.
                    if (level.IsLevelEnableNull() || !level.LevelEnable || !string.Equals(level.CalibrationType, nameof(CalibrationType.Calibration), StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // A compound with no ISTD, or that is its own ISTD, is fitted on raw values;
                    // otherwise the ISTD row with the same LevelID is looked up, and when it is
                    // absent Value turns it into nulls.
                    QuantitationDataSet.CalibrationRow istdLevel = compound.IsISTDCompoundIDNull() || compound.ISTDCompoundID == compound.CompoundID ? null
                        : dataSet.Calibration.FindByBatchIDSampleIDCompoundIDLevelID(compound.BatchID, compound.SampleID, compound.ISTDCompoundID, level.LevelID);
                    var point = Point(Value(level, "LevelConcentration"), Value(level, "LevelResponse"), Value(istdLevel, "LevelConcentration"), Value(istdLevel, "LevelResponse"));
                    if (point.HasValue)
                    {
                        points.Add((point.Value.x, point.Value.y));
                    }
                }

                // Fit may get no points at all; it returns null when they are too few, and a null
                // curve is not stored.
                Curve curve = Curve.Fit(points, compound.CurveFitType, compound.CurveFitOrigin, compound.CurveFitWeight);
                if (curve != null)
                {
                    _curves[(compound.BatchID, compound.SampleID, compound.CompoundID)] = curve;
                }
            }
        }

        /// <summary>
        /// Takes an entry of a dictionary keyed by batch, sample, compound and level, so callers
        /// can pass its items directly.
        /// </summary>
        public void CalculateAccuracy(KeyValuePair<(short BatchID, short SampleID, short CompoundID, short LevelID), MyLevel> level)
        {
            CalculateAccuracy(level.Value);
        }

        /// <summary>
        /// No curve, response or concentration leaves ResidualConcentration null.
        /// </summary>
        public void CalculateAccuracy(MyLevel level)
        {
            // Reset first so a level with no curve or incomplete values keeps no residual from a
            // previous run.
            level.ResidualConcentration = null;
            if (!_curves.TryGetValue((level.BatchID, level.SampleID, level.CompoundID), out Curve curve))
            {
                return;
            }

            // Matches the ISTD level by LevelID, as the fit does with
            // FindByBatchIDSampleIDCompoundIDLevelID.
            MyLevel istdLevel = level.Compound?.Istd?.Levels.FirstOrDefault(l => l.LevelID == level.LevelID);
            var point = Point(level.LevelConcentration, level.LevelResponse, istdLevel?.LevelConcentration, istdLevel?.LevelResponse);
            // x is on the fit's scale, a concentration ratio when an ISTD was used. Example:
            // nominal 10 and ISTD concentration 5 give a point x of 2; a back-calculated ratio of
            // 2.1 becomes 2.1 × 5 = 10.5, a residual of 0.5.
            double? x = point.HasValue ? curve.Concentration(point.Value.y) : null;
            if (x.HasValue)
            {
                // ResidualConcentration = |back-calculated - nominal| in concentration units, so the maximum is the worst level.
                level.ResidualConcentration = Math.Abs(x.Value * point.Value.istdConcentration - level.LevelConcentration.Value);
            }
        }

        /// <summary>
        /// (x, y) divided by the ISTD level's values when it has them; istdConcentration converts x back.
        /// </summary>
        static (double x, double y, double istdConcentration)? Point(double? concentration, double? response, double? istdConcentration, double? istdResponse)
        {
            // A level missing either value gives no point.
            if (!concentration.HasValue || !response.HasValue)
            {
                return null;
            }
            // Both ISTD values must be present and nonzero to divide; otherwise the raw values are
            // used with factor 1. Example: concentration 10, response 2000, ISTD 5 and 1000 give
            // (2, 2, 5).
            if (istdConcentration.HasValue && istdResponse.HasValue && istdConcentration.Value != 0 && istdResponse.Value != 0)
            {
                return (concentration.Value / istdConcentration.Value, response.Value / istdResponse.Value, istdConcentration.Value);
            }
            return (concentration.Value, response.Value, 1.0);
        }

        static double? Value(System.Data.DataRow row, string column)
        {
            return row == null || row.IsNull(column) ? (double?)null : Convert.ToDouble(row[column]);
        }

        /// <summary>
        /// y = A + B x + C x², fitted by weighted least squares.
        /// </summary>
        sealed class Curve
        {
            /// <summary>
            /// A, B and C of the curve; C is 0 for a linear fit and A is 0 when forced through the
            /// origin.
            /// </summary>
            double _a, _b, _c;

            /// <summary>
            /// Null for too few distinct x or a failed fit. "Include" adds the origin with the
            /// largest weight; 1/x and 1/x2 drop points at x = 0.
            /// </summary>
            public static Curve Fit(List<(double x, double y)> points, string type, string origin, string weight)
            {
                bool quadratic = string.Equals(type, "Quadratic", StringComparison.OrdinalIgnoreCase);
                bool force = string.Equals(origin, "Force", StringComparison.OrdinalIgnoreCase);
                bool include = string.Equals(origin, "Include", StringComparison.OrdinalIgnoreCase);
                // Weight power is 1 for 1/x and 2 for 1/x2 (case-insensitive); any other text
                // gives 0, which makes every weight |x|^0 = 1.
                int power = string.Equals(weight, "1/x", StringComparison.OrdinalIgnoreCase) ? 1 : string.Equals(weight, "1/x2", StringComparison.OrdinalIgnoreCase) ? 2 : 0;

                // With a power, points at x = 0 are dropped because their weight |0|^-power would
                // be infinite.
                var used = points.Where(p => power == 0 || p.x != 0).Select(p => (p.x, p.y, w: Math.Pow(Math.Abs(p.x), -power))).ToList();
                if (include && used.Count > 0)
                {
                    // The origin gets the heaviest weight already present, so it pulls the curve
                    // as strongly as the most weighted level.
                    used.Add((0, 0, used.Max(p => p.w)));
                }

                // Unknowns to fit: linear 2, forced linear 1, quadratic 3, forced quadratic 2.
                // Example: a linear fit with intercept on levels all at x = 1 has 1 distinct x,
                // fewer than 2, so Fit returns null.
                int coefficients = (quadratic ? 2 : 1) + (force ? 0 : 1);
                if (used.Select(p => p.x).Distinct().Count() < coefficients)
                {
                    return null;
                }

                try
                {
                    // Design rows hold x, plus x² when quadratic, with no constant column; passing
                    // !force as the intercept flag has the regression add one.
                    double[][] design = used.Select(p => quadratic ? new[] { p.x, p.x * p.x } : new[] { p.x }).ToArray();
                    double[] parameters = WeightedRegression.Weighted(design, used.Select(u => u.y).ToArray(), used.Select(u => u.w).ToArray(), !force);
                    // With an intercept, A comes first in the parameters and B and C sit one place
                    // later; a forced fit starts with B.
                    int i = force ? 0 : 1;
                    var curve = new Curve { _a = force ? 0 : parameters[0], _b = parameters[i], _c = quadratic ? parameters[i + 1] : 0 };
                    // A NaN or infinite coefficient makes the sum NaN or infinite, so one check
                    // covers all three.
                    return double.IsNaN(curve._a + curve._b + curve._c) || double.IsInfinity(curve._a + curve._b + curve._c) ? null : curve;
                }
                catch (Exception)
                {
                    // A regression that throws, for example on a singular system, gives no curve,
                    // the same as any other failed fit.
                    return null;
                }
            }

            /// <summary>
            /// Quadratic: the rising-branch root, as 2(y - A) / (B + sqrt(B² - 4C(A - y))).
            /// </summary>
            public double? Concentration(double y)
            {
                // Linear case: x = (y - A) / B, with no result for a flat line.
                if (_c == 0)
                {
                    return _b == 0 ? (double?)null : (y - _a) / _b;
                }
                // The formula is (-B + √D) / (2C) multiplied through by B + √D, which stays finite
                // as C nears zero. Max keeps Sqrt off a negative argument; a negative discriminant
                // (y never reached) or a zero denominator still gives null. Example: A = 0, B = 1,
                // C = 1, y = 2 give discriminant 9, denominator 4 and x = 1, and 1 + 1² = 2.
                double discriminant = _b * _b - 4 * _c * (_a - y);
                double denominator = _b + Math.Sqrt(Math.Max(discriminant, 0));
                return discriminant < 0 || denominator == 0 ? (double?)null : 2 * (y - _a) / denominator;
            }
        }
    }
}
