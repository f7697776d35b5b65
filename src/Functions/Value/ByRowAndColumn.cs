/*
 * MH.ByRowAndColumn evaluates a lambda once for each pairing of a cell from a rows reference with
 * a cell from a columns reference and returns the results as a grid. The first two arguments must
 * be references and the third a delegate, otherwise an error value is returned. It is volatile, so
 * it recalculates on every sheet calculation.
 */
using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;
using GrapeCity.CalcEngine;
using ReviewSheet.Functions.Value.Base;

namespace ReviewSheet.Functions.Value
{
    public class ByRowAndColumn : ValueFunction
    {
        public ByRowAndColumn(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.ByRowAndColumn", 3, 3,
                FunctionAttributes.Volatile | FunctionAttributes.NoGroup | FunctionAttributes.Default)
        {
        }

        /// <summary>
        /// The result object is used as scratch space for each lambda call; only after all calls is
        /// it set to the finished array.
        /// </summary>
        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            var rowsArgument = arguments[0];
            switch (rowsArgument.ValueType)
            {
                case ValueType.Reference:
                case ValueType.ReferenceWithArguments:
                    {
                        var columnsArgument = arguments[1];
                        switch (columnsArgument.ValueType)
                        {
                            case ValueType.Reference:
                            case ValueType.ReferenceWithArguments:
                                {
                                    var lambdaValue = arguments[2];
                                    if (lambdaValue.ValueType == ValueType.Delegate)
                                    {
                                        var lambdaDel = lambdaValue.GetDelegate();
                                        var ctx = arguments.EvaluationContext;
                                        var rowsSource = rowsArgument.GetReferenceSource(ctx);
                                        var rowRange = rowsArgument.GetReference(ctx);
                                        var colsSource = columnsArgument.GetReferenceSource(ctx);
                                        var colRange = columnsArgument.GetReference(ctx);
                                        // The grid has one row per row in the first reference and
                                        // one column per column in the second. For example, rows
                                        // A2:A4 and columns B1:D1 give a 3 by 3 array.
                                        var resultArray = result.CreateValuesArray(rowRange.Row2 - rowRange.Row + 1, colRange.Column2 - colRange.Column + 1);

                                        for (int rowNr = rowRange.Row; rowNr <= rowRange.Row2; rowNr++)
                                        {
                                            // Only the first column of the rows range is read, and
                                            // its value goes into the lambda's first parameter.
                                            rowsSource.GetValue(ctx, rowNr, rowRange.Column, lambdaDel[0].Value); // sets the row start parameter
                                            for (int colNr = colRange.Column; colNr <= colRange.Column2; colNr++)
                                            {
                                                // Only the first row of the columns range is read,
                                                // and its value goes into the lambda's second
                                                // parameter. It is reset on each inner step.
                                                colsSource.GetValue(ctx, colRange.Row, colNr, lambdaDel[1].Value); // sets the columns start parameter
                                                ctx.Evaluate(lambdaDel, result);
                                                // Indices are shifted by the range start, so the
                                                // cell at rowRange.Row, colRange.Column lands at [0,
                                                // 0].
                                                resultArray[rowNr - rowRange.Row, colNr - colRange.Column].SetValue(result.GetValue(ctx), false);
                                            }
                                        }

                                        result.SetValue(resultArray);
                                        return;
                                    }

                                    // Two references were given but the third argument is not a
                                    // lambda.
                                    result.SetValue(CalcError.NotApplicable);
                                    return;
                                }
                            default:
                                // A rows reference was given but the second argument is not a
                                // reference.
                                result.SetValue(CalcError.NotRecognized);
                                return;
                        }
                    }
                default:
                    result.SetValue(CalcError.NotRecognized);
                    break;
            }

        }

        /// <summary>
        /// Names and descriptions are fixed English text; any index past 2 gives an empty string.
        /// </summary>
        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount,
            int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return "Row array";
                case 1:
                    return "Column array";
                case 2:
                    return "Lambda function";
                default:
                    return string.Empty;
            }
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return "Row array";
                case 1:
                    return "Column array";
                case 2:
                    return "Lambda function";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Tells the engine to pass the first two arguments as references rather than evaluated
        /// values.
        /// </summary>
        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                    return ValueType.Reference;
                case 1:
                    return ValueType.Reference;
                case 2:
                    return ValueType.Delegate;
                default:
                    return ValueType.Undefined;
            }
        }

        /// <summary>
        /// No argument offers preset choices.
        /// </summary>
        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return [];
                case 1:
                    return [];
                default:
                    return [];
            }
        }

    }
}
