using System.Drawing;
using ReviewSheet.Functions.Visual.Base;
using ReviewSheet.MassHunter;

namespace ReviewSheet.Functions.Visual
{
    /// <summary>
    /// Draws the calibration curve of the compound and data file stored in slots 2 and 3.
    /// </summary>
    public class CalibrationVisualizer : FunctionVisualizer
    {
        /// <summary>
        /// Slots 0-4 match Calibration.SetParameters; the selector and the last element are 0.
        /// </summary>
        protected override (int, int, string, string, int, bool, int) GetParameters()
        {
            return (
                VisualizationData.GetInt(0),
                VisualizationData.GetInt(1),
                VisualizationData.GetString(2),
                VisualizationData.GetString(3),
                0,
                VisualizationData.GetBool(4),
                0);
        }

        protected override void DrawTo(Graphics graphics, Rectangle imageRect, Rectangle cellRect, string worksheet, int row, int column)
        {
            var (_, _, dataFileName, compoundName, _, hideAxis, _) = GetParameters();

            FunctionContext.AddToMassHunterCoordinates(worksheet, row, column, dataFileName, compoundName);
            // The plot follows its navigator, so it is moved to this file and compound first.
            FunctionContext.CalCurvePlot.DataNavigator.NavigateCompound(dataFileName, compoundName);
            FunctionContext.CalCurvePlot.DrawTo(graphics, imageRect, hideAxis);
        }
    }
}
