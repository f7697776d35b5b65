/*
 * Paints the image for one compound cell. It unpacks the stored slots and navigates the shared
 * chromatogram state in FunctionContext to the file and compound. It then draws the peak
 * chromatogram, every qualifier or one qualifier row, depending on the selector.
 */
using System;
using System.Drawing;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Visual.Base;
using ReviewSheet.MassHunter;

namespace ReviewSheet.Functions.Visual
{
    public class CompoundVisualizer : FunctionVisualizer
    {
        /// <summary>
        /// Slot order matches what Qualifier.SetParameters writes: row, column, file, compound,
        /// stored selector and hide-axis flag; the seventh item is fixed at 0.
        /// </summary>
        protected override (int, int, string, string, int, bool, int) GetParameters()
        {
            return (
                VisualizationData.GetInt(0),
                VisualizationData.GetInt(1),
                VisualizationData.GetString(2),
                VisualizationData.GetString(3),
                VisualizationData.GetInt(4),
                VisualizationData.GetBool(5),
                0);
        }

        protected override void DrawTo(Graphics graphics, Rectangle imageRect, Rectangle cellRect, string worksheet, int row, int column)
        {
            var (_, _, dataFileName, compoundName, selector, _, _) = GetParameters();

            FunctionContext.AddToMassHunterCoordinates(worksheet, row, column, dataFileName, compoundName);
            // This must run before the draw calls and before the BatchId, SampleId and CompoundId
            // reads below, which come from the navigated state.
            FunctionContext.QuantChromSpec.Item2.NavigateCompound(dataFileName, compoundName);
             
            // The stored value is the negated cell argument, so argument 0 draws the chromatogram
            // and argument -1 draws every qualifier.
            switch (selector)
            {
                case 0:
                    FunctionContext.QuantChromSpec.Item1.DrawPeakChromatogramTo(graphics, imageRect, ChromatogramAutoScaleType.Auto, null, null);
                    break;
                case 1:
                    FunctionContext.QuantChromSpec.Item1.DrawPeakQualifiersTo(graphics, imageRect, ChromatogramAutoScaleType.Auto, null, null);
                    break;
                default:
                    var batchID = FunctionContext.QuantChromSpec.Item2.BatchId;
                    var sampleID = FunctionContext.QuantChromSpec.Item2.SampleId;
                    var compoundID = FunctionContext.QuantChromSpec.Item2.CompoundId;
                    // Example: argument 2 is stored as -2, giving qualifier ID 1.
                    var qualifierID = (short)(Math.Abs(selector) - 1); // convert from 1-based index

                    var dataSet = FunctionContext.QuantChromSpec.Item2.PresentationState.Context.BatchDataSet as QuantitationDataSet;
                    var qualifierRow = dataSet.TargetQualifier.FindByBatchIDSampleIDCompoundIDQualifierID(batchID, sampleID, compoundID, qualifierID);
                    // If no row matches the four IDs, nothing is drawn.
                    if (qualifierRow != null)
                    {
                        FunctionContext.QuantChromSpec.Item1.DrawPeakQualifierTo(graphics, imageRect, qualifierRow, ChromatogramAutoScaleType.Auto, null, null);
                    }

                    break;
            }
        }
    }
}
