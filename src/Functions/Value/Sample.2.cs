using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using System;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Spreadsheet function MH.Sample: returns one sample field for each data file name. The file
    /// name argument may be an array.
    /// </summary>
    public class Sample : ValueFunction
    {
        public Sample(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.Sample", 1, 2, FunctionAttributes.Volatile | FunctionAttributes.Bulk)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            IEvaluationContext context = arguments.EvaluationContext;

            string returnedFieldName = ((IReadonlyPrimitiveValue)arguments[0]).GetText(context, true) ?? string.Empty;

            ObjectTable dataFileNameArray = arguments[1].GetValueArray(context);
            // When DataFileName is omitted, the current data file name is written into the single
            // cell of the argument table.
            if (arguments[1].ValueType == ValueType.None)
            {
                dataFileNameArray.Objects[0, 0] = ReviewSheetControl.GetCurrentDataFileName();
            }

            (int rowCount, int colCount) = ObjectTable.GetMaxSize(dataFileNameArray);

            // The result takes the size of the data file name array, and each cell holds the value
            // for the file name in the matching position.
            IValuesArray resultArray = result.CreateValuesArray(dataFileNameArray.RowCount, dataFileNameArray.ColCount);

            for (int r = 0; r < rowCount; r++)
            {
                // Sheet coordinates of each spilled cell, used to link that cell to its sample.
                // Only the data file name is recorded, with no compound.
                int sourceRow = context.ContextRow + r;
                for (int c = 0; c < colCount; c++)
                {
                    int sourceColumn = context.ContextColumn + c;

                    string dataFileName = dataFileNameArray.GetString(r, c);

                    var sample = ReviewSheetControl.MyBatch.GetSample(dataFileName);

                    var value = sample.GetRelatedValue(context, returnedFieldName);


                    if (sample != null)
                    {
                        FunctionContext.AddToMassHunterCoordinates(arguments.EvaluationContext, sourceRow, sourceColumn, dataFileName, null);
                    }

                    // A null field value is shown as an empty string.
                    resultArray[r, c].SetValue(value.Value ?? string.Empty);
                }
            }

            result.SetValue(resultArray);
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            return index switch
            {
                0 => "Returned field",
                1 => "DataFileName",
                _ => string.Empty
            };
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => FunctionDescriptionSampleFieldPrefix,
                1 => "Arrays are supported",
                _ => string.Empty
            };
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => GetSampleRelatedFields(ReviewSheetControl),
                1 => new object[] { "MH.FirstDataFileName", "MH.DataFileName" },
                _ => Array.Empty<object>(),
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
                0 => ValueType.Text,
                1 => ValueType.Any,
                _ => ValueType.None
            };
        }
    }
}
