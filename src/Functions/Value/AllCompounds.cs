/*
 * Returns the distinct combinations of chosen compound fields as a table. TryEvaluate takes every
 * compound in the batch and orders it by sample acquisition time and compound name. It hands the
 * list to the base helpers, with argument 1 as sort fields and arguments 2 onward as criteria
 * triples. It then groups the remaining compounds by their joined field values, one output row per
 * group. The other overrides describe each argument slot: its name, description, type, suggested
 * options and which three slots form one criterion. Any exception inside the try block yields an
 * empty 0 by 0 array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet.Localization;
using ReviewSheet.Batch;
using ReviewSheet.Functions.Value.Base;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace ReviewSheet.Functions.Value
{
    /// <summary>
    /// Get all compounds that fulfill specified conditions.
    /// If any error occurs, then returns an empty Values Array.
    /// </summary>
    /// <remarks>
    /// The number of arguments is always 2 + 3n, where n=0,1,2,........
    /// For each set of condition, we get the following three arguments.
    /// argument1: Condition related column.
    /// argument2: Condition comparator.
    /// argument3: Condition related comparison value.
    ///
    /// 1st argument: columns names separated by ','
    /// 2nd argument: sort columns separated by ','
    ///
    /// </remarks>
    public class AllCompounds : ValueFunction
    {
        public AllCompounds(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, "MH.AllCompounds", 0, 14, (FunctionAttributes)0x1000000000000003L)
        {

        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            // This query runs before the try block, so a failure here is not turned into an empty
            // array. Its order is the one the sort helper starts from.
            var compounds = ReviewSheetControl.MyBatch.Compounds.Values
                .OrderBy(c => c.Sample.AcqDateTime)
                .ThenBy(c => c.CompoundName)
                .ToList()
                .Cast<Item>()
                .ToList()
                ?? new List<Item>();

            try
            {
                var ctx = arguments.EvaluationContext;
                // Argument 0 is optional. With no arguments, or with blank text, the default pair
                // of columns below is used.
                string columnNames = arguments.Count < 1 ? null : Convert.ToString(arguments[0].GetText(ctx, true));

                if (string.IsNullOrWhiteSpace(columnNames))
                {
                    columnNames = "SAMPLE.DataFileName,CompoundName";
                }

                // Names are not trimmed, so in "A, B" the second name keeps its leading space.
                string[] columns = columnNames.Split(',');

                // Sorting runs before filtering, and both act on this same list, which is read
                // again below.
                SortByArgument(compounds, arguments, 1);
                FilterByArguments(compounds, arguments, 2);

                // Any entry that is not a MyCompound makes the cast throw, which ends in the
                // catch.
                var oCompounds = compounds.Cast<MyCompound>().ToList();

                // Compounds with equal values in every chosen column share one group, and groups
                // keep the order of their first member. For example, two compounds that both give
                // "a.d" and "X" become the single row "a.d", "X".
                var uniqueValues = oCompounds
                    .GroupBy(c =>
                            string.Join("\t", columns.Select(n => $"{c.GetRelatedValue(ctx, n).Value}"))
                    ).ToList();

                // One row per distinct combination and one column per requested field. With no
                // matching compounds this is 0 rows by the column count.
                var vaResult = result.CreateValuesArray(uniqueValues.Count, columns.Length);

                for (int i = 0; i < uniqueValues.Count; ++i)
                {
                    // Cells are filled from the tab-joined key, so every output value is text.
                    var values = uniqueValues[i].Key.Split('\t');

                    for (int j = 0; j < columns.Length; ++j)
                        vaResult[i, j].SetValue(values[j]);
                }

                result.SetValue(vaResult);
            }
            catch
            {
                var vaEmpty = result.CreateValuesArray(0, 0);
                result.SetValue(vaEmpty);
            }
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            // Slots from index 2 come in triples. Index 5 gives group (5-2)/3+1 = 2 and position
            // (5-2)%3 = 0, so its name is Criteria field 2.
            var groupIndex = (index - 2) / 3 + 1;

            switch (index)
            {
                case 0:
                    return "Returned field";

                case 1:
                    return "Sort field(s)";

                default:
                    switch ((index - 2) % 3)
                    {
                        case 0: // Criteria
                            return $"Criteria field {groupIndex}";

                        case 1: // Comparator
                            return $"Comparator {groupIndex}";

                        case 2: // Field value
                            return $"Value {groupIndex}";
                    }
                    break;
            }

            return string.Empty;
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0: // Column name
                    return "Return field: DataFileName or CompoundName";

                case 1: // Sort
                    return "Append ' DESC' for descending order\nValid field prefixes: Sample. Peak. Q1. Q1.Peak ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.";

                default:
                    switch ((index - 2) % 3)
                    {
                        case 0: // CriteriaField
                            return FunctionDescriptionCompoundFieldPrefix;

                        case 1: // Comparator
                            return FunctionDescriptionComparators;

                        case 2: // Field value
                            return "Criteria Value. Arrays are allowed.";
                    }
                    break;
            }

            return string.Empty;
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            switch (index)
            {
                case 0:
                case 1:
                    return ValueType.Text;

                default:
                    switch ((index - 2) % 3)
                    {
                        case 0:
                        case 1:
                            return ValueType.Text;

                        case 2:
                            // The value slot of each triple reports type code 18 rather than Text,
                            // unlike the field and comparator slots.
                            return (ValueType)18;
                    }
                    break;
            }

            return ValueType.Any;
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            switch (index)
            {
                case 0:
                    return new object[] { "SAMPLE.DataFileName", "CompoundName" };

                case 1:
                    return GetCompoundRelatedFields(ReviewSheetControl);

                default:
                    switch ((index - 2) % 3)
                    {
                        case 0: // Criteria
                            return GetCompoundRelatedFields(ReviewSheetControl);

                        case 1: // Comparator
                            return GetComparators();

                        case 2:
                            return new object[] { $"{nameof(MH)}.{nameof(MH.FirstDataFileName)}", $"{nameof(MH)}.{nameof(MH.DataFileName)}" };
                    }
                    break;
            }

            return Array.Empty<object>();
        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            // For criteria indexes the group spans three arguments; for index 5 the bounds are 5
            // and 7.
            lowerIndex = (index - 2) / 3 * 3 + 2;
            // For indexes 0 and 1 this formula gives bounds 2 and 4, because (0-2)/3 truncates to
            // 0. The switch therefore resets both bounds to 0 and reports no group for them.
            upperIndex = (index - 2) / 3 * 3 + 4;

            switch (index)
            {
                case 0:
                case 1:
                    lowerIndex = 0;
                    upperIndex = 0;
                    return false;

                default:
                    switch ((index - 2) % 3)
                    {
                        case 0: // Criteria
                            return true;

                        case 1: // Comparator
                            return true;

                        case 2:
                            return true;
                    }
                    break;
            }

            return false;
        }
    }
}
