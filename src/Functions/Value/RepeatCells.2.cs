using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Functions.Value.Base;
using System;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Spreadsheet function MH.RepeatCells: repeats each row and each column of a source array a
    /// given number of times.
    /// </summary>
    public class RepeatCells : ValueFunction
    {
        public RepeatCells(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.RepeatCells", 3, 3, FunctionAttributes.Volatile | FunctionAttributes.Bulk)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            IEvaluationContext context = arguments.EvaluationContext;

            var sourceArray = arguments[0].GetValueArray(context);
            // Repeat counts are rounded by Convert.ToInt32. A count of 0 gives an empty result,
            // since the loops never run and no division by it happens.
            int rowRepeat = Convert.ToInt32(((IReadonlyPrimitiveValue)arguments[1]).GetNumber(context, true));
            int colRepeat = Convert.ToInt32(((IReadonlyPrimitiveValue)arguments[2]).GetNumber(context, true));

            // The result size is the source size times the repeats. For example, a 2x3 source with
            // row repeat 2 and column repeat 1 gives 4x3.
            int rowCount = sourceArray.RowCount * rowRepeat;
            int colCount = sourceArray.ColCount * colRepeat;

            IValuesArray resultArray = result.CreateValuesArray(rowCount, colCount);

            for (int r = 0; r < rowCount; r++)
            {
                for (int c = 0; c < colCount; c++)
                {
                    // Integer division maps each result cell back to its source cell. With row
                    // repeat 2, result rows 0 and 1 both read source row 0, and rows 2 and 3 read
                    // source row 1.
                    resultArray[r, c].SetValue(sourceArray.Objects[r / rowRepeat, c / colRepeat]);
                }
            }

            result.SetValue(resultArray);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            return index switch
            {
                0 => "Array",
                1 => "Row repeat",
                2 => "Column repeat",
                _ => string.Empty
            };
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => "Source array",
                1 => "Number of times that each row must be repeated",
                2 => "Number of times that each column must be repeated",
                _ => string.Empty
            };
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => Array.Empty<object>(),
                1 => new object[] { 1 },
                2 => new object[] { 1 },
                3 => Array.Empty<object>(),
                _ => Array.Empty<object>()
            };
        }

        public override ValueType GetArgumentType(
            Function function,
            int index,
            int argCount,
            int overload = 0)
        {
            return index switch
            {
                0 => ValueType.Any,
                1 => ValueType.ArrayOrt,
                2 => ValueType.ArrayOrt,
                _ => ValueType.None
            };
        }
    }
}
