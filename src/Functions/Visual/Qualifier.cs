/*
 * Implements the VF.Compound spreadsheet function, which turns a data file name, a compound name
 * and a selector into visualization data for CompoundVisualizer to paint. Evaluation reads the
 * arguments at the current array offset and records the absolute cell in FunctionContext. It then
 * fills six parameter slots in the order the visualizer reads them back. The remaining overrides
 * supply argument names, descriptions, suggestions and types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;
using ReviewSheet.Functions.Visual.Base;

namespace ReviewSheet.Functions.Visual
{
    public class Qualifier : VisualFunction
    {
        /// <summary>
        /// Takes three arguments plus an optional fourth, matching the Count check in TryEvaluate,
        /// and pairs itself with a CompoundVisualizer instance.
        /// </summary>
        public Qualifier(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "VF.Compound", 3, 4,
                UserDefinedFunction | FunctionAttributes.Caching | FunctionAttributes.Arrayable,
                new CompoundVisualizer(), true)
        {
        }

        /// <summary>
        /// Any exception is written to the console and success is still returned, so a failure
        /// before SetValue leaves the result unset instead of propagating.
        /// </summary>
        protected override bool Evaluate(IArguments arguments, IValue result)
        {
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
        /// Here exceptions from TryEvaluate reach the caller.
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
            var compoundNameArr = arguments[1].GetValueArray(context);

            // The int cast truncates toward zero, so 2.7 becomes 2 and -1.5 becomes -1.
            var selector = (int) ((IReadonlyPrimitiveValue) arguments[2]).GetNumber(
                context);
            // With three arguments hide axis is false; the fourth argument is read only when
            // present.
            var hideAxis = arguments.Count > 3 && ((IReadonlyPrimitiveValue) arguments[3]).GetLogical(context);

            // Adding the array offsets gives the sheet cell of this element: a formula anchored at
            // row 10 and evaluated at row offset 2 maps to row 12.
            var row = context.ContextRow + context.ArrayRowOffset;
            var col = context.ContextColumn + context.ArrayColumnOffset;

            FunctionContext.VisualCells.Add((context.ReferenceSource.Name, row, col));

            // Both name arrays are read at the same offsets, so each element of an arrayed call
            // pairs the file and compound at its own position.
            var dataFileName = dataFileNameArr.GetString(context.ArrayRowOffset, context.ArrayColumnOffset);
            var compoundName = compoundNameArr.GetString(context.ArrayRowOffset, context.ArrayColumnOffset);

            // Six slots, matching indices 0 to 5 in CompoundVisualizer.GetParameters.
            var visualData = new VisualizationData(ReviewSheetControl, 6);

            FunctionContext.AddToMassHunterCoordinates(context, row, col, dataFileName, compoundName);
            SetParameters(visualData, context, row, col, dataFileName, compoundName, selector,
                hideAxis);

            result.SetValue(visualData);
        }

        protected override bool IsArrayParameter(int argIndex)
        {
            return false;
        }

        /// <summary>
        /// The selector is stored negated, which lets CompoundVisualizer's switch tell argument 0,
        /// argument -1 and qualifier numbers apart; slots 4 and 5 use the object overload rather
        /// than the context one.
        /// </summary>
        protected override void SetParameters(VisualizationData visualData, IEvaluationContext ctx, int row,
            int col, string dataFileName, string compoundName, int selector, bool hideAxis)
        {
            visualData.Parameters[0].SetValue(ctx, row);
            visualData.Parameters[1].SetValue(ctx, col);
            visualData.Parameters[2].SetValue(ctx, dataFileName);
            visualData.Parameters[3].SetValue(ctx, compoundName);
            visualData.Parameters[4].SetValue((object) (-selector), true);
            visualData.Parameters[5].SetValue((object) hideAxis, true);
        }

        /// <summary>
        /// Indices past 3 get an empty name.
        /// </summary>
        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount,
            int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return "DataFileName";
                case 1:
                    return "CompoundName";
                case 2:
                    return "Qualifiers";
                case 3:
                    return "Hide Axis";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only the two name arguments get a description.
        /// </summary>
        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return "Arrays are supported";
                case 1:
                    return "Arrays are supported";
                case 2:
                    return string.Empty;
                case 3:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Suggestions are function names for the file and compound arguments and none otherwise.
        /// </summary>
        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return new object[] {"MH.FirstDataFileName", "MH.DataFileName"};
                case 1:
                    return new object[] {"MH.CompoundName"};
                case 2:
                    return Array.Empty<object>();
                case 3:
                    return Array.Empty<object>();
                default:
                    return Array.Empty<object>();
            }
        }

        /// <summary>
        /// Anything past the hide-axis argument is reported as Unknown.
        /// </summary>
        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return ValueType.String;
                case 1:
                    return ValueType.String;
                case 2:
                    return ValueType.Number;
                case 3:
                    return ValueType.Logical;
                default:
                    return ValueType.Unknown;
            }
        }
    }
}
