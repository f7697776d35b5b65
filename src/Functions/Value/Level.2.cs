using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using System;
using System.IO;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Spreadsheet function MH.Level: returns one field of a calibration level for each
    /// compound/level pair. Bulk, so it spills an array and records cell-to-data links.
    /// </summary>
    public class Level : ValueFunction
    {
        public Level(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.Level", 4, 4, FunctionAttributes.Volatile | FunctionAttributes.Bulk)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            IEvaluationContext context = arguments.EvaluationContext;

            string returnedFieldName = ((IReadonlyPrimitiveValue)arguments[0]).GetText(context, true) ?? string.Empty;
            string dataFileName = ((IReadonlyPrimitiveValue)arguments[1]).GetText(context, true) ?? string.Empty;

            // A blank DataFileName falls back to the current data file of the control.
            if (string.IsNullOrWhiteSpace(dataFileName))
            {
                dataFileName = ReviewSheetControl.GetCurrentDataFileName();
            }

            ObjectTable compoundNameArray = arguments[2].GetValueArray(context);
            ObjectTable levelIDArray = arguments[3].GetValueArray(context);

            (int rowCount, int colCount) = ObjectTable.GetMaxSize(compoundNameArray, levelIDArray);

            IValuesArray resultArray = result.CreateValuesArray(rowCount, colCount);

            for (int r = 0; r < rowCount; r++)
            {
                // Sheet coordinates of each spilled cell, used to link that cell back to its
                // calibration sample.
                int sourceRow = context.ContextRow + r;
                for (int c = 0; c < colCount; c++)
                {
                    int sourceColumn = context.ContextColumn + c;

                    string compoundName = compoundNameArray.GetString(r, c);
                    string levelID = levelIDArray.GetString(r, c);

                    // The lookup is first tried with the level ID as text.
                    MyLevel level = ReviewSheetControl.MyBatch.GetLevel(dataFileName, compoundName, levelID);

                    if (level == null)
                    {
                        // Add support for cases when levelID is rounded to int in excel.
                        // The xml report use levelID but in the ui it is converted to something liek 1.0000.
                        // In this case, we convert it from number to short and again reverse it to string so the excel representation would convert from 1.0000 to 1
                        short normalized = Convert.ToInt16(levelIDArray.GetString(r, c));
                        // The retry uses the integer form. Convert.ToInt16 throws when the text is
                        // not a number or falls outside the short range.
                        level = ReviewSheetControl.MyBatch.GetLevel(dataFileName, compoundName, normalized);
                    }

                    var value = level.GetRelatedValue(context, returnedFieldName);

                    // A link is only recorded when the level has a calibration path. The link
                    // stores just the file name part of that path.
                    if (!string.IsNullOrWhiteSpace(level?.CalibrationSTDPathName))
                    {
                        FunctionContext.AddToMassHunterCoordinates(
                            arguments.EvaluationContext,
                            sourceRow,
                            sourceColumn,
                            Path.GetFileName(level.CalibrationSTDPathName),
                            compoundName);
                    }

                    // A missing value is shown as an empty string rather than as an error.
                    resultArray[r, c].SetValue(value?.Value ?? string.Empty);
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
                2 => "CompoundName",
                3 => "LeveID or DataFileName",
                _ => string.Empty
            };
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => ReturnFieldDescriptionLevel,
                1 => "Single DataFileName that points to the Calibration reference sample (If not in bracketing, can leave empty)",
                2 => "Arrays are supported",
                3 => "Arrays are supported, corresponds with LevelID or CalibrationSTDPathName in the calibration table",
                _ => string.Empty
            };
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => GetLevelRelatedFields(ReviewSheetControl),
                1 => new object[] { "MH.FirstDataFileName", "MH.DataFileName" },
                2 => new object[] { "MH.CompoundName" },
                3 => Array.Empty<object>(),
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
                1 => ValueType.Text,
                2 => ValueType.Any,
                3 => ValueType.Any,
                _ => ValueType.None
            };
        }
    }
}
