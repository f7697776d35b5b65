using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Spreadsheet function MH.Levels: lists the calibration level IDs of one compound in one
    /// sample.
    /// </summary>
    public class Levels : ValueFunction
    {
        /// <summary>
        /// Takes 3 to 15 arguments: sort fields, DataFileName, CompoundName, then up to four
        /// criteria groups.
        /// </summary>
        public Levels(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.Levels", 3, 15, FunctionAttributes.Volatile)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            IEvaluationContext context = arguments.EvaluationContext;

            // DataFileName and CompoundName are required here. Unlike MH.Compounds, there is no
            // fallback for a blank name.
            string dataFileName = Convert.ToString(((IReadonlyPrimitiveValue)arguments[1]).GetValue(context, false));
            string compoundName = Convert.ToString(((IReadonlyPrimitiveValue)arguments[2]).GetValue(context, false));

            // Levels come from the compound's calibration reference compound. When either the
            // compound or its reference is missing, the list is empty. The default order is
            // concentration, then calibration type, then name.
            List<Item> items = ReviewSheetControl.MyBatch
                                     .GetCompound(dataFileName, compoundName)?
                                     .CalibrationReferenceCompound?
                                     .Levels
                                     .OrderBy(c => c.LevelConcentration)
                                     .ThenBy(c => c.CalibrationTypeText)
                                     .ThenBy(c => c.LevelName)
                                     .Cast<Item>()
                                     .ToList()
                                ?? new List<Item>();

            try
            {
                SortByArgument(items, arguments, 0);
                // Criteria groups start at index 3, after the three fixed arguments.
                FilterByArguments(items, arguments, 3);
                List<MyLevel> levels = items.Cast<MyLevel>().ToList();

                IValuesArray resultArray = result.CreateValuesArray(items.Count, 1);

                for (int i = 0; i < levels.Count; i++)
                {
                    resultArray[i, 0].SetValue(levels[i].LevelID);
                }

                result.SetValue(resultArray);
            }
            catch
            {
                IValuesArray resultArray = result.CreateValuesArray(0, 0);
                result.SetValue(resultArray);
            }
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            // Groups start at index 3. For example, index 7 gives group (7-3)/3+1 = 2 and position
            // 1, so it is "Comparator 2".
            int groupIndex = (index - 3) / 3 + 1;

            return index switch
            {
                0 => "Sort field(s)",
                1 => "DataFileName",
                2 => "CompoundName",
                _ => ((index - 3) % 3) switch
                {
                    0 => $"Criteria field {groupIndex}",
                    1 => $"Comparator {groupIndex}",
                    2 => $"Value {groupIndex}",
                    _ => string.Empty
                }
            };
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => "Append ' DESC' for descending order\nValid field prefixes: Sample. Peak. Q1. Q1.Peak ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.",
                1 => "Can use MH.DataFileName",
                2 => "Can use MH.CompoundName",
                _ => ((index - 3) % 3) switch
                {
                    0 => FunctionDescriptionCompoundFieldPrefix,
                    1 => FunctionDescriptionComparators,
                    2 => "Criteria Value. Arrays are allowed.",
                    _ => string.Empty
                }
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
                1 => ValueType.ArrayOrt,
                2 => ValueType.ArrayOrt,
                _ => ((index - 3) % 3) switch
                {
                    0 => ValueType.Text,
                    1 => ValueType.Text,
                    2 => ValueType.Any,
                    _ => ValueType.None
                }
            };
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            return index switch
            {
                0 => GetCompoundRelatedFields(ReviewSheetControl),
                1 => new object[] { "MH.FirstDataFileName", "MH.DataFileName" },
                2 => new object[] { "MH.CompoundName" },
                _ => ((index - 3) % 3) switch
                {
                    0 => GetCompoundRelatedFields(ReviewSheetControl),
                    1 => GetComparators(),
                    2 => new object[] { "MH.FirstDataFileName", "MH.DataFileName", "MH.CompoundName" },
                    _ => Array.Empty<object>()
                }
            };
        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            // For index 3 this gives lower 3 and upper 5, the span of the first criteria group.
            lowerIndex = (index - 3) / 3 + 3;
            upperIndex = (index - 3) / 3 + 5;

            switch (index)
            {
                case 0:
                case 1:
                case 2:
                    lowerIndex = upperIndex = index;
                    return false;

                default:
                    return ((index - 3) % 3) switch
                    {
                        0 => true,
                        1 => true,
                        2 => true,
                        _ => false
                    };
            }
        }
    }
}
