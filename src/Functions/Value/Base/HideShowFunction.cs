/*
 * Turns a cell range into "HIDE" or "SHOW" strings by testing each cell value with the predicate
 * given at construction. When the evaluation context's column is zero, it returns one result per
 * row as a single column. When the context's row is zero, it returns one result per column as a
 * single row. Otherwise it returns one result per cell. For rows and columns, the optional second
 * argument decides whether one matching cell is enough or every cell must match.
 */
using System;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value.Base;

// value functions provide a value such as info
public class HideShowFunction : ValueFunction
{
    /// <summary>
    /// Predicate that decides whether one cell value counts as a match; it runs once for each
    /// visited cell.
    /// </summary>
    private readonly Func<object, bool> _hideIfFunction;

    public HideShowFunction(ReviewSheetControl reviewSheetControl, Func<object, bool> hideIfFunction, string functionName)
        : base(reviewSheetControl, functionName, 1, 2, (FunctionAttributes)0x1000000000000003L)
    {
        _hideIfFunction = hideIfFunction;
    }

    // arg0: cell range
    // arg1: any (default true)
    public override void TryEvaluate(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        ObjectTable values = arguments[0].GetValueArray(evaluationContext);
        // With a single argument, any is true; otherwise the second argument is read as a logical,
        // falling back to true.
        bool any = arguments.Count < 2 || arguments[1].GetLogical(evaluationContext, true);
        (var maxRowCount, var maxColCount) = ObjectTable.GetMaxSize(values, values);

        int rows;
        int columns;

        IValuesArray valuesArray;
        if (evaluationContext.ContextColumn == 0)
        {
            rows = maxRowCount;
            columns = 1;
            valuesArray = result.CreateValuesArray(rows, columns);

            for (var row = 0; row < maxRowCount; row++)
            {
                var count = 0;
                for (var col = 0; col < maxColCount; col++)
                {
                    var foundValue = values.Objects[row, col];
                    if (_hideIfFunction.Invoke(foundValue))
                    {
                        count++;
                    }
                    // In any mode the first match settles the row, so the remaining columns are
                    // skipped.
                    if (count > 0 && any)
                    {
                        break;
                    }
                }

                // Because && binds tighter than ||, a row hides when any mode found a match or
                // when every column matched. Example with three columns and one match: any true
                // gives HIDE; any false gives 1 != 3, so SHOW. With zero columns, count 0 equals
                // maxColCount, so the row hides.
                valuesArray[row, 0].SetValue(count > 0 && any || count == maxColCount ? "HIDE" : "SHOW");
            }
        }
        else if (evaluationContext.ContextRow == 0)
        {
            rows = 1;
            columns = maxColCount;
            valuesArray = result.CreateValuesArray(rows, columns);

            for (var col = 0; col < maxColCount; col++)
            {
                var count = 0;
                for (var row = 0; row < maxRowCount; row++)
                {
                    var foundValue = values.Objects[row, col];
                    if (_hideIfFunction.Invoke(foundValue))
                    {
                        count++;
                    }
                    // In any mode the first match settles the column, so the remaining rows are
                    // skipped.
                    if (count > 0 && any)
                    {
                        break;
                    }
                }

                // Same rule as the row case, with the row count as the all-match target.
                valuesArray[0, col].SetValue(count > 0 && any || count == maxRowCount ? "HIDE" : "SHOW");
            }
        }
        else
        {
            rows = maxRowCount;
            columns = maxColCount;
            valuesArray = result.CreateValuesArray(rows, columns);

            for (var row = 0; row < maxRowCount; row++)
            {
                for (var col = 0; col < maxColCount; col++)
                {
                    var foundValue = values.Objects[row, col];
                    // The any argument plays no part here; each cell maps straight to its own
                    // result.
                    var hide = _hideIfFunction.Invoke(foundValue);
                    valuesArray[row, col].SetValue(hide ? "HIDE" : "SHOW");
                }
            }
        }

        // The filled array becomes the function's result, in the shape chosen by the branch above.
        result.SetValue(valuesArray);
    }

    public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
    {
        switch (index)
        {
            case 0:
                return "Cell range";
            case 1:
                return "Any (default true)";
            default:
                return string.Empty;
        }
    }

    public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
    {
        switch (index)
        {
            case 0:
                return "Cell range";
            case 1:
                // Shown to users as the help text for the second argument.
                return "If true, any of the cells meets the criterium. If false (default), all cells must meet the criterium.";
            default:
                return string.Empty;
        }
    }

    public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
    {
        switch (index)
        {
            case 0:
                return Array.Empty<object>();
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
                return ValueType.Cells;
            case 1:
                return ValueType.Logical;
            default:
                return ValueType.None;
        }
    }
}
