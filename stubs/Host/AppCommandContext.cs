// Stands in for the host program's command context: the open batch and its (plain) analysis.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class AppCommandContext
    {
        public BatchDataSet BatchDataSet { get; internal set; }

        public event EventHandler BatchDataSetChanged;

        internal void RaiseBatchDataSetChanged()
        {
            BatchDataSetChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Recalculates every target peak's CalculatedConcentration, FinalConcentration (times the
        /// compound's Multiplier) and Accuracy (against the level of the same LevelName as the
        /// sample) from a linear fit of the compound's calibration; ISTD compounds keep their values.
        /// </summary>
        public void AnalyzeBatch()
        {
            var dataSet = BatchDataSet;
            if (dataSet == null)
            {
                return;
            }

            // This stub fits every non-ISTD compound with an unweighted least-squares straight
            // line and integrates nothing. The host's analysis integrates the data files and
            // applies the method's curve fit type, origin and weighting, so its concentrations can
            // differ.
            foreach (var compound in dataSet.TargetCompound.Where(c => c.CompoundType != "ISTD"))
            {
                var curve = CalibrationCurve.For(dataSet, compound);
                if (curve == null)
                {
                    compound.CurveFitFormula = null;
                    compound.SetCurveFitR2Null();
                }
                else
                {
                    compound.CurveFitFormula = curve.Formula;
                    compound.CurveFitR2 = curve.R2;
                }

                var sample = dataSet.Batch.FindByBatchIDSampleID(compound.BatchID, compound.SampleID);
                var expected = dataSet.GetCalibrationRowsForCompound(compound)
                    .FirstOrDefault(l => l.CalibrationType != "Method" && !l.IsLevelConcentrationNull()
                        && sample != null && !sample.IsLevelNameNull() && l.LevelName == sample.LevelName);

                foreach (var peak in dataSet.Peak.Where(p => p.BatchID == compound.BatchID && p.SampleID == compound.SampleID && p.CompoundID == compound.CompoundID))
                {
                    double? concentration = curve?.Concentration(dataSet, compound, peak);
                    if (concentration == null)
                    {
                        peak.SetCalculatedConcentrationNull();
                        peak.SetFinalConcentrationNull();
                        peak.SetAccuracyNull();
                        continue;
                    }

                    peak.CalculatedConcentration = concentration.Value;
                    peak.FinalConcentration = concentration.Value * (compound.IsMultiplierNull() ? 1 : compound.Multiplier);
                    if (expected != null && expected.LevelConcentration != 0)
                    {
                        peak.Accuracy = concentration.Value / expected.LevelConcentration * 100;
                    }
                    else
                    {
                        peak.SetAccuracyNull();
                    }
                }
            }

            RaiseBatchDataSetChanged();
        }
    }

    /// <summary>
    /// A compound's linear calibration curve: least squares over the enabled "Calibration" levels
    /// of its calibration reference sample, as ratios to the ISTD when the compound has one.
    /// </summary>
    internal class CalibrationCurve
    {
        public readonly List<(double x, double y, bool enabled)> Points = new List<(double, double, bool)>();
        public double Slope;
        public double Intercept;
        public double R2;
        public bool HasIstd;

        public string Formula => string.Format(CultureInfo.InvariantCulture, "y = {0:0.######} * x {1} {2:0.######}", Slope, Intercept < 0 ? "-" : "+", Math.Abs(Intercept));

        /// <summary>
        /// Null when fewer than two enabled levels with different concentrations remain.
        /// </summary>
        public static CalibrationCurve For(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound)
        {
            var curve = new CalibrationCurve();
            curve.HasIstd = IstdOf(dataSet, compound) != null;
            curve.Points.AddRange(LevelPoints(dataSet, compound));
            var used = curve.Points.Where(p => p.enabled).ToList();
            if (used.Select(p => p.x).Distinct().Count() < 2)
            {
                return null;
            }
            double meanX = used.Average(p => p.x);
            double meanY = used.Average(p => p.y);
            double sxx = used.Sum(p => (p.x - meanX) * (p.x - meanX));
            double sxy = used.Sum(p => (p.x - meanX) * (p.y - meanY));
            double syy = used.Sum(p => (p.y - meanY) * (p.y - meanY));
            curve.Slope = sxy / sxx;
            curve.Intercept = meanY - curve.Slope * meanX;
            curve.R2 = syy == 0 ? 1 : sxy * sxy / (sxx * syy);
            return curve;
        }

        /// <summary>
        /// The "Calibration" levels as (concentration, response, enabled), as ratios to the ISTD's
        /// level of the same LevelID when the compound has an ISTD.
        /// </summary>
        public static List<(double x, double y, bool enabled)> LevelPoints(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound)
        {
            var points = new List<(double x, double y, bool enabled)>();
            var istd = IstdOf(dataSet, compound);
            var istdLevels = istd == null ? null : dataSet.GetCalibrationRowsForCompound(istd);
            foreach (var level in dataSet.GetCalibrationRowsForCompound(compound))
            {
                if (level.CalibrationType != "Calibration" || level.IsLevelConcentrationNull() || level.IsLevelResponseNull())
                {
                    continue;
                }
                double x = level.LevelConcentration;
                double y = level.LevelResponse;
                if (istd != null)
                {
                    var istdLevel = istdLevels.FirstOrDefault(l => l.LevelID == level.LevelID);
                    if (istdLevel == null || istdLevel.IsLevelConcentrationNull() || istdLevel.IsLevelResponseNull()
                        || istdLevel.LevelConcentration == 0 || istdLevel.LevelResponse == 0)
                    {
                        continue;
                    }
                    x /= istdLevel.LevelConcentration;
                    y /= istdLevel.LevelResponse;
                }
                points.Add((x, y, !level.IsLevelEnableNull() && level.LevelEnable));
            }
            return points;
        }

        /// <summary>
        /// The peak's response, as a ratio to the ISTD's peak response when the compound has an ISTD.
        /// </summary>
        public static double? ResponseOf(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound, QuantitationDataSet.PeakRow peak)
        {
            if (peak == null || peak.IsTargetResponseNull())
            {
                return null;
            }
            var istd = IstdOf(dataSet, compound);
            if (istd == null)
            {
                return peak.TargetResponse;
            }
            var istdPeak = FirstPeak(dataSet, istd);
            if (istdPeak == null || istdPeak.IsTargetResponseNull() || istdPeak.TargetResponse == 0)
            {
                return null;
            }
            return peak.TargetResponse / istdPeak.TargetResponse;
        }

        /// <summary>
        /// The concentration back-calculated from the peak's response (times the compound's
        /// ISTDConcentration when the curve is on ratios).
        /// </summary>
        public double? Concentration(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound, QuantitationDataSet.PeakRow peak)
        {
            double? y = ResponseOf(dataSet, compound, peak);
            if (y == null || Slope == 0)
            {
                return null;
            }
            double x = (y.Value - Intercept) / Slope;
            if (HasIstd)
            {
                if (compound.IsISTDConcentrationNull())
                {
                    return null;
                }
                x *= compound.ISTDConcentration;
            }
            return x;
        }

        public static QuantitationDataSet.TargetCompoundRow IstdOf(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound)
        {
            return compound.IsISTDCompoundIDNull()
                ? null
                : dataSet.TargetCompound.FindByBatchIDSampleIDCompoundID(compound.BatchID, compound.SampleID, compound.ISTDCompoundID);
        }

        public static QuantitationDataSet.PeakRow FirstPeak(QuantitationDataSet dataSet, QuantitationDataSet.TargetCompoundRow compound)
        {
            return dataSet.Peak
                .Where(p => p.BatchID == compound.BatchID && p.SampleID == compound.SampleID && p.CompoundID == compound.CompoundID)
                .OrderBy(p => p.PeakID)
                .FirstOrDefault();
        }
    }
}
