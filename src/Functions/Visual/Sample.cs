/*
 * Implements the VF.Sample spreadsheet function, which turns a data file name into visualization
 * data that SampleVisualizer paints as a TIC plot. Evaluation is skipped while no batch is loaded.
 * Otherwise it reads the file name at the current array offset, records the absolute cell in
 * FunctionContext, and fills four parameter slots in the order the visualizer reads them. The
 * other overrides describe the two arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;
using ReviewSheet.Functions.Visual.Base;

namespace ReviewSheet.Functions.Visual
{
    public class Sample : VisualFunction
    {
        /// <summary>
        /// Takes the file name plus an optional hide-axis flag, which TryEvaluate reads only when a
        /// second argument is present.
        /// </summary>
        public Sample(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "VF." + nameof(Sample), 1, 2,
                UserDefinedFunction | FunctionAttributes.Caching | FunctionAttributes.Arrayable,
                new SampleVisualizer(), true)
        {
        }

        /// <summary>
        /// Without a batch the method returns true with the result untouched; with one, exceptions
        /// are written to the console and swallowed.
        /// </summary>
        protected override bool Evaluate(IArguments arguments, IValue result)
        {
            if (!ReviewSheetControl.HasBatch)
                return true;

            try
            {
                TryEvaluate(arguments, result);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return true;
        }

        /// <summary>
        /// Unlike Evaluate, this path neither checks for a batch nor catches exceptions.
        /// </summary>
        protected override void EvaluateCellValue(IArguments arguments, IValue result)
        {
            TryEvaluate(arguments, result);
        }

        [SuppressMessage("ReSharper", "RedundantAssignment")]
        public void TryEvaluate(IArguments arguments, IValue result)
        {
            var context = arguments.EvaluationContext;
            var dataFileNameArr = arguments[0].GetValueArray(context);

            var hideAxis = arguments.Count > 1 && ((IReadonlyPrimitiveValue) arguments[1]).GetLogical(context);

            // Offsets are added so each element of an arrayed call gets its own sheet cell; for
            // example, anchor column 3 at column offset 1 gives column 4.
            var row = context.ContextRow + context.ArrayRowOffset;
            var col = context.ContextColumn + context.ArrayColumnOffset;

            FunctionContext.VisualCells.Add((context.ReferenceSource.Name, row, col));

            // The file name is read at the same offsets, so element positions line up with their
            // cells.
            var dataFileName = dataFileNameArr.GetString(context.ArrayRowOffset, context.ArrayColumnOffset);

            // Four slots, matching indices 0 to 3 in SampleVisualizer.GetParameters.
            var visualData = new VisualizationData(ReviewSheetControl, 4);

            // A null compound registers the cell with its file alone.
            FunctionContext.AddToMassHunterCoordinates(context, row, col, dataFileName, null);
            SetParameters(visualData, context, row, col, dataFileName, null, 0, hideAxis);

            result.SetValue(visualData);
        }

        protected override bool IsArrayParameter(int argIndex)
        {
            return false;
        }

        /// <summary>
        /// Writes only row, column, file name and hide axis; compoundName and overlay are not
        /// stored, which is why SampleVisualizer fills those tuple positions with null and 0.
        /// </summary>
        protected override void SetParameters(VisualizationData visualData, IEvaluationContext ctx, int row,
            int col, string dataFileName, string compoundName, int overlay, bool hideAxis)
        {
            visualData.Parameters[0].SetValue(ctx, row);
            visualData.Parameters[1].SetValue(ctx, col);
            visualData.Parameters[2].SetValue(ctx, dataFileName);
            visualData.Parameters[3].SetValue((object) hideAxis, true);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount,
            int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return "DataFileName";
                case 1:
                    return "Hide Axis";
                default:
                    return string.Empty;
            }
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return "Arrays are supported";
                case 1:
                    return "Hide axis";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the file argument gets suggested function names.
        /// </summary>
        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return new object[] { "MH.FirstDataFileName", "MH.DataFileName" };
                case 1:
                    return Array.Empty<object>();
                default:
                    return Array.Empty<object>();
            }
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return ValueType.String;
                case 1:
                    return ValueType.Logical;
                default:
                    return ValueType.Unknown;
            }
        }
    }
}
