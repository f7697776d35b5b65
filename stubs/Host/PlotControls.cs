// Stands in for the host program's plot controls: plain renderers of what the batch dataset holds for the navigated sample and compound.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Agilent.MassHunter.Quantitative.CommonUI.TICChromatogramControl;
using Agilent.MassSpectrometry.GUI.Plot;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public enum ChromatogramAutoScaleType
    {
        Auto,
    }

    /// <summary>
    /// A plot that follows its DataNavigator: it paints itself with its Draw method and repaints
    /// when the navigator moves.
    /// </summary>
    public abstract class HostPlotControl : Control
    {
        DataNavigator _dataNavigator;

        protected HostPlotControl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        public DataNavigator DataNavigator
        {
            get => _dataNavigator;
            set
            {
                if (_dataNavigator != null)
                {
                    _dataNavigator.SampleChanged -= NavigatorMoved;
                    _dataNavigator.CompoundChanged -= NavigatorMoved;
                }
                _dataNavigator = value;
                if (_dataNavigator != null)
                {
                    _dataNavigator.SampleChanged += NavigatorMoved;
                    _dataNavigator.CompoundChanged += NavigatorMoved;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// The stand-in keeps no plot configuration.
        /// </summary>
        public void InitConfiguration()
        {
        }

        protected abstract void Draw(Graphics graphics, Rectangle rect);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Draw(e.Graphics, ClientRectangle);
        }

        void NavigatorMoved(object sender, EventArgs e)
        {
            Invalidate();
        }

        internal QuantitationDataSet DataSet => DataNavigator?.PresentationState.Context.BatchDataSet;

        internal QuantitationDataSet.BatchRow Sample =>
            DataSet?.Batch.FindByBatchIDSampleID(DataNavigator.BatchId, DataNavigator.SampleId);

        internal QuantitationDataSet.TargetCompoundRow Compound =>
            DataSet?.TargetCompound.FindByBatchIDSampleIDCompoundID(DataNavigator.BatchId, DataNavigator.SampleId, DataNavigator.CompoundId);

        internal static string Response(QuantitationDataSet.PeakRow peak)
        {
            return peak == null || peak.IsTargetResponseNull() ? "no peak" : "Resp " + PlotPainter.Number(peak.TargetResponse);
        }
    }

    /// <summary>
    /// The compound's peak and qualifiers in the navigated sample: each peak a triangle at its
    /// retention time as high as its response, the expected retention time dashed.
    /// </summary>
    public class QuantChromSpecControl : HostPlotControl
    {
        static readonly Color[] QualifierColors = { Color.Red, Color.Green, Color.DarkOrange, Color.Purple };

        public void SetDataNavigator(DataNavigator dataNavigator)
        {
            DataNavigator = dataNavigator;
        }

        public void DrawPeakChromatogramTo(Graphics graphics, Rectangle rect, ChromatogramAutoScaleType scaleType, PlotRange xRange, PlotRange yRange)
        {
            DrawPeaks(graphics, rect, xRange, yRange, false, null);
        }

        public void DrawPeakQualifiersTo(Graphics graphics, Rectangle rect, ChromatogramAutoScaleType scaleType, PlotRange xRange, PlotRange yRange)
        {
            DrawPeaks(graphics, rect, xRange, yRange, true, null);
        }

        public void DrawPeakQualifierTo(Graphics graphics, Rectangle rect, QuantitationDataSet.TargetQualifierRow qualifier, ChromatogramAutoScaleType scaleType, PlotRange xRange, PlotRange yRange)
        {
            DrawPeaks(graphics, rect, xRange, yRange, true, qualifier);
        }

        protected override void Draw(Graphics graphics, Rectangle rect)
        {
            DrawPeakQualifiersTo(graphics, rect, ChromatogramAutoScaleType.Auto, null, null);
        }

        void DrawPeaks(Graphics graphics, Rectangle rect, PlotRange xRange, PlotRange yRange, bool withQualifiers, QuantitationDataSet.TargetQualifierRow onlyQualifier)
        {
            var dataSet = DataSet;
            var sample = Sample;
            var compound = Compound;
            if (sample == null || compound == null)
            {
                using (new PlotPainter(graphics, rect, false, "No compound"))
                {
                }
                return;
            }

            var peak = CalibrationCurve.FirstPeak(dataSet, compound);
            string title = compound.CompoundName + (onlyQualifier == null ? "" : "  " + onlyQualifier.QualifierName);
            using (var painter = new PlotPainter(graphics, rect, false, sample.DataFileName, title + "  " + Response(peak)))
            {
                double expectedRt = compound.IsRetentionTimeNull() ? 0 : compound.RetentionTime;
                double rt = peak == null || peak.IsRetentionTimeNull() ? expectedRt : peak.RetentionTime;
                double response = peak == null || peak.IsTargetResponseNull() ? 0 : peak.TargetResponse;
                var qualifiers = dataSet.TargetQualifier
                    .Where(q => q.BatchID == compound.BatchID && q.SampleID == compound.SampleID && q.CompoundID == compound.CompoundID)
                    .Where(q => onlyQualifier == null || q.QualifierID == onlyQualifier.QualifierID)
                    .OrderBy(q => q.QualifierID)
                    .ToList();

                painter.Axes(
                    xRange ?? new PlotRange(Math.Min(expectedRt, rt) - 0.3, Math.Max(expectedRt, rt) + 0.3),
                    yRange ?? new PlotRange(0, Math.Max(response, 1) * 1.15));
                painter.VerticalLine(expectedRt, Color.Gray);
                if (peak == null || peak.IsTargetResponseNull())
                {
                    painter.Note("Peak not found", 0, Color.Red);
                    return;
                }

                painter.Peak(rt, response, 0.05, Color.Blue);
                if (!withQualifiers)
                {
                    return;
                }

                int line = 0;
                foreach (var qualifier in qualifiers)
                {
                    var peakQualifier = dataSet.PeakQualifier.FindByBatchIDSampleIDCompoundIDQualifierIDPeakID(
                        qualifier.BatchID, qualifier.SampleID, qualifier.CompoundID, qualifier.QualifierID, peak.PeakID);
                    Color color = QualifierColors[qualifier.QualifierID % QualifierColors.Length];
                    string text = qualifier.QualifierName + " m/z " + PlotPainter.Number(qualifier.SelectedMZ);
                    if (peakQualifier == null || peakQualifier.IsQualifierResponseRatioNull())
                    {
                        painter.Note(text + ": not found " + qualifier.OutlierPeakNotFound, line++, color);
                        continue;
                    }
                    double ratio = peakQualifier.QualifierResponseRatio;
                    painter.Peak(peakQualifier.IsRetentionTimeNull() ? rt : peakQualifier.RetentionTime, response * ratio / 100, 0.05, color);
                    painter.Note(text + ": " + PlotPainter.Number(ratio) + "% (exp. " + PlotPainter.Number(qualifier.RelativeResponse) + "%) "
                        + peakQualifier.OutlierQualifierOutOfLimits, line++, color);
                }
            }
        }
    }

    /// <summary>
    /// The compound's calibration curve (of its calibration reference sample): the levels as dots
    /// (open when disabled), the fitted line, and the navigated sample's response as a cross.
    /// </summary>
    public class CalCurvePlot : HostPlotControl
    {
        public void DrawTo(Graphics graphics, Rectangle rect, bool hideAxis = false)
        {
            var dataSet = DataSet;
            var sample = Sample;
            var compound = Compound;
            if (sample == null || compound == null)
            {
                using (new PlotPainter(graphics, rect, hideAxis, "No compound"))
                {
                }
                return;
            }

            var curve = CalibrationCurve.For(dataSet, compound);
            string fit = curve == null ? "no curve" : curve.Formula + "  R2 " + curve.R2.ToString("0.00000", System.Globalization.CultureInfo.InvariantCulture);
            using (var painter = new PlotPainter(graphics, rect, hideAxis, compound.CompoundName + "  " + sample.DataFileName, fit))
            {
                var points = CalibrationCurve.LevelPoints(dataSet, compound);
                double? response = CalibrationCurve.ResponseOf(dataSet, compound, CalibrationCurve.FirstPeak(dataSet, compound));
                double maxX = points.Select(p => p.x).DefaultIfEmpty(1).Max();
                double maxY = points.Select(p => p.y).Concat(response.HasValue ? new[] { response.Value } : new double[0]).DefaultIfEmpty(1).Max();
                if (curve != null && response.HasValue && curve.Slope != 0)
                {
                    maxX = Math.Max(maxX, (response.Value - curve.Intercept) / curve.Slope);
                }
                painter.Axes(new PlotRange(0, maxX * 1.1), new PlotRange(0, maxY * 1.1));
                if (curve != null)
                {
                    painter.Line(0, curve.Intercept, maxX * 1.1, curve.Intercept + curve.Slope * maxX * 1.1, Color.Blue);
                }
                foreach (var point in points)
                {
                    painter.Dot(point.x, point.y, Color.DarkGreen, point.enabled);
                }
                if (curve != null && response.HasValue && curve.Slope != 0)
                {
                    double x = (response.Value - curve.Intercept) / curve.Slope;
                    painter.Dot(x, response.Value, Color.Red, true);
                }
                if (points.Count == 0)
                {
                    painter.Note("No calibration levels", 0, Color.Red);
                }
            }
        }

        protected override void Draw(Graphics graphics, Rectangle rect)
        {
            DrawTo(graphics, rect, false);
        }
    }
}

namespace Agilent.MassHunter.Quantitative.CommonUI.TICChromatogramControl
{
    using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

    /// <summary>
    /// The navigated sample's chromatogram: every compound's peak as a triangle at its retention
    /// time as high as its response, labelled with the compound name.
    /// </summary>
    public class TicPlotControl : HostPlotControl
    {
        public void DrawTicTo(Graphics graphics, Rectangle rect, PlotRange xRange, PlotRange yRange)
        {
            var dataSet = DataSet;
            var sample = Sample;
            if (sample == null)
            {
                using (new PlotPainter(graphics, rect, false, "No sample"))
                {
                }
                return;
            }

            var peaks = dataSet.Peak
                .Where(p => p.BatchID == sample.BatchID && p.SampleID == sample.SampleID && !p.IsRetentionTimeNull())
                .Select(p => (peak: p, compound: dataSet.TargetCompound.FindByBatchIDSampleIDCompoundID(p.BatchID, p.SampleID, p.CompoundID)))
                .ToList();
            using (var painter = new PlotPainter(graphics, rect, false, sample.DataFileName, sample.SampleName + " (" + sample.SampleType + ")"))
            {
                double minX = peaks.Select(p => p.peak.RetentionTime).DefaultIfEmpty(0).Min() - 0.5;
                double maxX = peaks.Select(p => p.peak.RetentionTime).DefaultIfEmpty(0).Max() + 0.5;
                double maxY = peaks.Where(p => !p.peak.IsTargetResponseNull()).Select(p => p.peak.TargetResponse).DefaultIfEmpty(1).Max();
                painter.Axes(xRange ?? new PlotRange(minX, maxX), yRange ?? new PlotRange(0, maxY * 1.2));
                foreach (var (peak, compound) in peaks.Where(p => !p.peak.IsTargetResponseNull()))
                {
                    painter.Peak(peak.RetentionTime, peak.TargetResponse, 0.04, Color.Blue);
                    painter.Text(compound?.CompoundName, peak.RetentionTime, peak.TargetResponse, Color.Black);
                }
            }
        }

        protected override void Draw(Graphics graphics, Rectangle rect)
        {
            DrawTicTo(graphics, rect, null, null);
        }
    }
}

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.SampleData
{
    /// <summary>
    /// The sample data view: its plot is the sample's chromatogram.
    /// </summary>
    public class SampleDataControl : UserControl
    {
        public SampleDataControl()
        {
            PlotControl = new TicPlotControl { Dock = DockStyle.Fill };
            Controls.Add(PlotControl);
        }

        public TicPlotControl PlotControl { get; }
    }
}
