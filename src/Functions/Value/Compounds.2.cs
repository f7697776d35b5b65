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
    /// Spreadsheet function MH.Compounds: lists compound names of one sample as a single column,
    /// sorted and filtered by optional field/comparator/value groups.
    /// </summary>
    public class Compounds : ValueFunction
    {
        /// <summary>
        /// Takes 0 to 14 arguments: sort fields, DataFileName, then up to four criteria groups of
        /// three. Volatile, so it recalculates on every calculation.
        /// </summary>
        public Compounds(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.Compounds", 0, 14, FunctionAttributes.Volatile)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            IEvaluationContext context = arguments.EvaluationContext;

            // The DataFileName argument is optional. When it is missing or blank, the first data
            // file name from the function context is used.
            string dataFileName = arguments.Count < 2 ? null : Convert.ToString(((IReadonlyPrimitiveValue)arguments[1]).GetText(context, true));

            if (string.IsNullOrWhiteSpace(dataFileName))
            {
                dataFileName = FunctionContext.FirstDataFileName;
            }

            // An unknown sample yields an empty list instead of null. The default order is
            // acquisition time, then compound name, before any sort argument is applied.
            List<Item> items = ReviewSheetControl.MyBatch
                                     .GetSample(dataFileName)?
                                     .Compounds
                                     .OrderBy(c => c.Sample.AcqDateTime)
                                     .ThenBy(c => c.CompoundName)
                                     .Cast<Item>()
                                     .ToList()
                                ?? new List<Item>();

            try
            {
                // The sort comes before the filter, so filtering keeps the sorted order. Criteria
                // groups start at argument index 2.
                SortByArgument(items, arguments, 0);
                FilterByArguments(items, arguments, 2);
                List<MyCompound> compounds = items.Cast<MyCompound>().ToList();

                IValuesArray resultArray = result.CreateValuesArray(items.Count, 1);

                for (int i = 0; i < compounds.Count; i++)
                {
                    resultArray[i, 0].SetValue(compounds[i].CompoundName);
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
            // Criteria arguments come in groups of three starting at index 2. For example, index 5
            // gives group (5-2)/3+1 = 2 and position (5-2)%3 = 0, so it is "Criteria field 2".
            int groupIndex = (index - 2) / 3 + 1;

            return index switch
            {
                0 => "Sort field(s)",
                1 => "DataFileName",
                _ => ((index - 2) % 3) switch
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
                _ => ((index - 2) % 3) switch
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
                _ => ((index - 2) % 3) switch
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
                _ => ((index - 2) % 3) switch
                {
                    0 => GetCompoundRelatedFields(ReviewSheetControl),
                    1 => GetComparators(),
                    2 => new object[] { "MH.DataFileName", "MH.CompoundName" },
                    _ => Array.Empty<object>()
                }
            };
        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            // This maps an index to the index span of its criteria group. The arithmetic is kept
            // as written; for index 2 it gives lower 2 and upper 4.
            lowerIndex = (index - 2) / 3 + 2;
            upperIndex = (index - 2) / 3 + 4;

            switch (index)
            {
                // Sort fields and DataFileName stand alone and are never grouped.
                case 0:
                case 1:
                    lowerIndex = upperIndex = index;
                    return false;

                default:
                    return ((index - 2) % 3) switch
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
