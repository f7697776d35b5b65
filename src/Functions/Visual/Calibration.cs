/*
 * Implements VF.Calibration for a single cell or an array formula. Each element reads its own data
 * file and compound from the argument arrays at its array offsets. It records its absolute cell in
 * FunctionContext and returns a five-slot VisualizationData. CalibrationVisualizer reads those
 * slots later, when the cell is drawn; evaluation itself draws nothing.
 */
using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Visual.Base;

namespace ReviewSheet.Functions.Visual
{
    /// <summary>
    /// Spreadsheet function VF.Calibration(dataFileName, compoundName, hideAxis): the calibration
    /// curve of a compound in its cell; CalibrationVisualizer draws it from the five stored
    /// parameters.
    /// </summary>
    public class Calibration : VisualFunction
    {
        /// <summary>
        /// Takes two or three arguments; passing true for cacheImage keeps the rendered picture in
        /// FunctionContext.EmfCache between draws.
        /// </summary>
        public Calibration(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "VF.Calibration", 2, 3,
                UserDefinedFunction | FunctionAttributes.Caching | FunctionAttributes.Arrayable,
                new CalibrationVisualizer(), true)
        {
        }

        protected override void EvaluateCellValue(IArguments arguments, IValue result)
        {
            var context = arguments.EvaluationContext;
            var dataFileNameArr = arguments[0].GetValueArray(context);
            var compoundNameArr = arguments[1].GetValueArray(context);
            // The third argument is read as a logical value; without it the axis is shown.
            var hideAxis = arguments.Count > 2 && ((IReadonlyPrimitiveValue) arguments[2]).GetLogical(context);

            // Absolute sheet cell of this array element.
            var row = context.ContextRow + context.ArrayRowOffset;
            // With the formula anchored at row 4 and ArrayRowOffset 1, this element's cell is row
            // 5.
            var col = context.ContextColumn + context.ArrayColumnOffset;
            // Records the sheet name and the absolute cell of this element in
            // FunctionContext.VisualCells.
            FunctionContext.VisualCells.Add((context.ReferenceSource.Name, row, col));

            // Taking the element at the same offsets gives each cell of an array formula its own
            // data file and compound.
            var dataFileName = dataFileNameArr.GetString(context.ArrayRowOffset, context.ArrayColumnOffset);
            var compoundName = compoundNameArr.GetString(context.ArrayRowOffset, context.ArrayColumnOffset);

            // Five slots: row, column, data file, compound and hide-axis, in the order
            // CalibrationVisualizer reads them.
            var visualData = new VisualizationData(ReviewSheetControl, 5);
            FunctionContext.AddToMassHunterCoordinates(context, row, col, dataFileName, compoundName);
            SetParameters(visualData, context, row, col, dataFileName, compoundName, 0, hideAxis);

            result.SetValue(visualData);
        }

        /// <summary>
        /// No argument is treated as an array parameter.
        /// </summary>
        protected override bool IsArrayParameter(int argIndex)
        {
            return false;
        }

        protected override void SetParameters(VisualizationData visualData, IEvaluationContext ctx, int row,
            int col, string dataFileName, string compoundName, int overlay, bool hideAxis)
        {
            visualData.Parameters[0].SetValue(ctx, row);
            visualData.Parameters[1].SetValue(ctx, col);
            visualData.Parameters[2].SetValue(ctx, dataFileName);
            visualData.Parameters[3].SetValue(ctx, compoundName);
            // Slot 4 holds the boolean that CalibrationVisualizer reads with GetBool(4).
            visualData.Parameters[4].SetValue((object) hideAxis, true);
        }
    }
}
