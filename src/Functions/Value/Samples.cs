/*
 * Implements the volatile spreadsheet function MH.Samples, which returns a one-column array of
 * data file names for the batch's samples. TryEvaluate starts from the samples in acquisition
 * order, then applies argument 0 as a sort and each later triple of arguments as a filter. The
 * remaining methods give the formula editor argument names, descriptions, types, options and
 * grouping. They all use one rule: index 0 is the sort field, and from index 1 on every three
 * arguments form one numbered criteria group.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ValueType = GrapeCity.CalcEngine.ValueType;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using System;
using System.Linq;

namespace ReviewSheet.Functions.Value
{
    public class Samples : ValueFunction
    {
        public Samples(ReviewSheetControl reviewSheetControl)
            : base(reviewSheetControl, "MH.Samples", 0, 13, FunctionAttributes.Volatile)
        {
        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            // Ordering by acquisition time gives the default order that argument 0 then sorts
            // further.
            var samples = ReviewSheetControl.MyBatch
                                     .Samples.Values
                                     .OrderBy(s => s.AcqDateTime)
                                     .ToList();

            // The sort and filter helpers work on Item; after them, every remaining item must cast
            // back to MySample.
            var items = samples.Cast<Item>().ToList();

            try
            {
                // The list is read again after these calls, so the result depends on them changing
                // it in place.
                SortByArgument(items, arguments, 0);
                FilterByArguments(items, arguments, 1);

                samples = items.Cast<MySample>().ToList();

                IValuesArray resultArray = result.CreateValuesArray(items.Count, 1);

                for (int i = 0; i < samples.Count; i++)
                {
                    resultArray[i, 0].SetValue(samples[i].DataFileName);
                }

                result.SetValue(resultArray);
            }
            catch
            {
                IValuesArray resultArray = result.CreateValuesArray(1, 1);
                resultArray[0, 0].SetValue(string.Empty);
                result.SetValue(resultArray);
            }
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            // For example, index 5 gives group (4/3)+1 = 2 and slot 4%3 = 1, so "Comparator 2".
            int groupIndex = (index - 1) / 3 + 1;
            if (index == 0)
            {
                return "Sort field(s)";
            }
            return ((index - 1) % 3) switch
            {
                0 => $"Criteria field {groupIndex}",
                1 => $"Comparator {groupIndex}",
                2 => $"Value {groupIndex}",
                _ => string.Empty
            };
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            if (index == 0)
            {
                return "Append ' DESC' for descending order\nValid field prefixes: Sample. Peak. Q1. Q1.Peak ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.";
            }

            return ((index - 1) % 3) switch
            {
                0 => FunctionDescriptionSampleFieldPrefix,
                1 => FunctionDescriptionComparators,
                2 => "Criteria Value. Arrays are allowed.",
                _ => string.Empty
            };

        }

        public override ValueType GetArgumentType(
            Function function,
            int index,
            int argCount,
            int overload = 0)
        {
            if (index == 0)
            {
                return ValueType.Text;
            }

            return ((index - 1) % 3) switch
            {
                0 => ValueType.Text,
                1 => ValueType.Text,
                2 => ValueType.Any,
                _ => ValueType.None
            };

        }

        /// <summary>
        /// Value slots offer two function names as ready-made criteria values.
        /// </summary>
        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            if (index == 0)
            {
                return GetSampleRelatedFields(ReviewSheetControl);
            }
            return ((index - 1) % 3) switch
            {
                0 => GetSampleRelatedFields(ReviewSheetControl),
                1 => GetComparators(),
                2 => new object[] { "MH.FirstDataFileName", "MH.DataFileName" },
                _ => Array.Empty<object>()
            };

        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            // For example, index 5 gives the group's bounds 4 to 6. Index 0 is overwritten below
            // because the sort field belongs to no group.
            lowerIndex = (index - 1) / 3 * 3 + 1;
            upperIndex = (index - 1) / 3 * 3 + 3;

            if (index == 0)
            {
                lowerIndex = upperIndex = index;
                return false;
            }
            return ((index - 1) % 3) switch
            {
                0 => true,
                1 => true,
                2 => true,
                _ => false
            };

        }
    }
}
