using System.Drawing;

namespace ReviewSheet.Functions.Visual.Base
{
    /// <summary>
    /// Draws a VisualFunction's picture from the parameters stored in its VisualizationData.
    /// </summary>
    public abstract class FunctionVisualizer
    {
        /// <summary>
        /// The data being drawn, set before each GetParameters and DrawTo.
        /// </summary>
        public VisualizationData VisualizationData { get; private set; }

        /// <summary>
        /// Row, column, data file, compound, selector, hide axis and a spare slot.
        /// </summary>
        protected abstract (int, int, string, string, int, bool, int) GetParameters();

        /// <summary>
        /// Draws into imageRect of graphics; cellRect is the cell's rectangle on the sheet.
        /// </summary>
        protected abstract void DrawTo(Graphics graphics, Rectangle imageRect, Rectangle cellRect, string worksheet, int row, int column);

        internal (int, int, string, string, int, bool, int) GetParameters(VisualizationData visualizationData)
        {
            VisualizationData = visualizationData;
            return GetParameters();
        }

        internal void DrawTo(VisualizationData visualizationData, Graphics graphics, Rectangle imageRect, Rectangle cellRect, string worksheet, int row, int column)
        {
            VisualizationData = visualizationData;
            DrawTo(graphics, imageRect, cellRect, worksheet, row, column);
        }
    }
}
