/*
 * Paints a sample cell. It reads back the four slots Sample wrote, registers the cell, navigates
 * the shared plot control to the data file, and then draws the TIC plot into the image rectangle.
 */
using System.Drawing;
using Agilent.MassHunter.Quantitative.CommonUI.TICChromatogramControl;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.GUI.Plot;
using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Visual.Base;
using ReviewSheet.MassHunter;

namespace ReviewSheet.Functions.Visual
{
    public class SampleVisualizer : FunctionVisualizer
    {
        protected override (int, int, string, string, int, bool, int) GetParameters()
        {
            // Slots 0 to 3 hold row, column, file and hide axis; the compound and selector are
            // constants here.
            return (
                VisualizationData.GetInt(0),
                VisualizationData.GetInt(1),
                VisualizationData.GetString(2),
                (string) null,
                0,
                VisualizationData.GetBool(3),
                0);
        }

        protected override void DrawTo(Graphics graphics, Rectangle imageRect, Rectangle cellRect, string worksheet, int row, int column)
        {
            var (_, _, dataFileName, _, _, _, _) = GetParameters();

            FunctionContext.AddToMassHunterCoordinates(worksheet, row, column, dataFileName, null);
            // Navigation must come before the draw call, which renders the navigated sample.
            FunctionContext.SampleDataControl.PlotControl.DataNavigator.NavigateSample(dataFileName);
            FunctionContext.SampleDataControl.PlotControl.DrawTicTo(graphics, imageRect, null, null);
        }
    }
}
