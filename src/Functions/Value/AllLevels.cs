/*
 * Returns batch levels as a table whose shape argument 0 selects. TryEvaluate orders every level
 * by concentration, level name and compound name. It lets the base helpers sort by argument 0 and
 * filter by the criteria triples that start at argument 1. Depending on argument 0, it then
 * returns one of three shapes: a row of distinct compound IDs, a column of distinct level IDs, or
 * a grid. The grid has level IDs across, compound IDs down and, in each cell, the field named by
 * argument 0. The other overrides describe the argument slots, and any exception inside the try
 * block yields an empty 0 by 0 array.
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
    /// Get all levels that fulfill specified conditions.
    /// If any error occurs, then returns an empty Values Array.
    /// </summary>
    /// <remarks>
    /// The number of arguments is always 1 + 3n, where n=0,1,2,........
    /// For each set of condition, we get the following three arguments.
    /// argument1: Condition related column.
    /// argument2: Condition comparator.
    /// argument3: Condition related comparison value.
    /// </remarks>
    public class AllLevels : ValueFunction
    {
        public AllLevels(ReviewSheetControl reviewSheetControl) : base(reviewSheetControl, "MH.AllLevels", 1, 13, (FunctionAttributes)0x1000000000000003L)
        {

        }

        public override void TryEvaluate(IArguments arguments, IValue result)
        {
            // The levels are ordered before the try block, so a failure in this query is not
            // turned into an empty array.
            var levels = ReviewSheetControl.MyBatch.Levels.Values
                .OrderBy(l => l.LevelConcentration)
                .ThenBy(l => l.LevelName)
                .ThenBy(l => l.Compound.CompoundName)
                .ToList();

            var items = levels.Cast<Item>().ToList() ?? new List<Item>();

            try
            {
                var ctx = arguments.EvaluationContext;
                // Argument 0 has three roles. It is the sort argument below, it selects the output
                // shape, and in the grid case it names the field read from each level.
                string rowOrColumnLabel = arguments[0].GetText(ctx, true) ?? "";

                // Sorting and filtering both act on items, which is read back afterwards.
                SortByArgument(items, arguments, 0);
                FilterByArguments(items, arguments, 1);

                // For converting from Item to MyLevel.
                levels = items.Cast<MyLevel>().ToList();

                // Upper-casing makes the match case-insensitive, so "compoundid" and "CompoundID"
                // pick the same branch.
                switch (rowOrColumnLabel.ToUpper())
                {
                    case "COMPOUNDID":
                        {
                            // Distinct compound IDs in the order they first appear in the sorted,
                            // filtered list, each in one column of a single row.
                            var compoundGroups = levels.GroupBy(c => c.CompoundID).ToList<IGrouping<short, MyLevel>>();
                            var vaResult = result.CreateValuesArray(1, compoundGroups.Count);

                            for (int i = 0; i < compoundGroups.Count; ++i)
                            {
                                vaResult[0, i].SetValue(compoundGroups[i].Key);
                            }

                            result.SetValue(vaResult);
                            break;
                        }

                    case "LEVELID":
                        {
                            // Distinct level IDs in first-appearance order, each in one row of a
                            // single column.
                            var levelGroups = levels.GroupBy(c => c.LevelID).ToList<IGrouping<short, MyLevel>>();
                            var vaResult = result.CreateValuesArray(levelGroups.Count, 1);

                            for (int j = 0; j < levelGroups.Count; ++j)
                            {
                                vaResult[j, 0].SetValue(levelGroups[j].Key);
                            }

                            result.SetValue(vaResult);
                            break;
                        }

                    default:
                        {
                            var compoundGroups = levels.GroupBy(c => c.CompoundID).ToList<IGrouping<short, MyLevel>>();
                            var levelGroups = levels.GroupBy(c => c.LevelID).ToList<IGrouping<short, MyLevel>>();
                            // The extra row and column hold the headers, and cell [0,0] is left
                            // unset. Take compound 1 with levels at IDs 1 and 2, and compound 2
                            // with a level at ID 2 only. The grid is then 3 by 3, with headers 1,
                            // 2 across and 1, 2 down.
                            var vaValues = result.CreateValuesArray(compoundGroups.Count + 1, levelGroups.Count + 1);

                            for (int j = 0; j < levelGroups.Count; ++j)
                            {
                                vaValues[0, j + 1].SetValue(levelGroups[j].Key);
                            }

                            for (int i = 0; i < compoundGroups.Count; ++i)
                            {
                                vaValues[i + 1, 0].SetValue(compoundGroups[i].Key);
                            }

                            // Fill in values
                            for (int i = 0; i < compoundGroups.Count; ++i)
                            {
                                var compoundLevels = compoundGroups[i];
                                // For one compound, this lines its levels up against every level
                                // ID in header order. DefaultIfEmpty yields null where the
                                // compound has no level with that ID, so in the example compound 2
                                // gets null under level 1. A compound with two levels sharing an
                                // ID adds an extra entry, which shifts later entries one column
                                // right.
                                var values = levelGroups
                                            .GroupJoin(
                                                compoundLevels,
                                                l => l.Key,
                                                c => c.LevelID,
                                                (l, ps_jointable) => new { l, ps_jointable })
                                            .SelectMany(
                                                a => a.ps_jointable.DefaultIfEmpty(),
                                                (a, p) => p)
                                            .ToList();

                                // Apply value columns
                                for (int j = 0; j < values.Count; ++j)
                                {
                                    var value = values[j];
                                    // MyLevel has a GetRelatedValue extension method
                                    var returnValue = FollowRelations(value?.GetRelatedValue(ctx, rowOrColumnLabel), ctx)?.Value;
                                    vaValues[i + 1, j + 1].SetValue(returnValue ?? string.Empty);
                                }
                            }

                            result.SetValue(vaValues);
                            break;
                        }
                }
            }
            catch
            {
                var vaEmpty = result.CreateValuesArray(0, 0);
                result.SetValue(vaEmpty);
            }
        }

        public override string GetArgumentName(LanguagePackage languagePackage, int index, int argsCount, int overload = 0)
        {
            // Slots after index 0 come in triples. Index 6 gives group (6-1)/3+1 = 2 and position
            // (6-1)%3 = 2, so its name is Value 2.
            var groupIndex = (index - 1) / 3 + 1;

            if (index == 0)
            {
                return "Sort field(s)";
            }

            switch ((index - 1) % 3)
            {
                case 0: // Criteria
                    return $"Criteria field {groupIndex}";

                case 1: // Comparator
                    return $"Comparator {groupIndex}";

                case 2: // Field value
                    return $"Value {groupIndex}";
            }

            return string.Empty;
        }

        public override string GetArgumentDescription(LanguagePackage languagePackage, int index)
        {
            if (index == 0) // Sort
            {
                return "Append ' DESC' for descending order\nValid field prefixes: Sample. Peak. Q1. Q1.Peak ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.";
            }

            switch ((index - 1) % 3)
            {
                case 0: // CriteriaField
                    return FunctionDescriptionCompoundFieldPrefix;

                case 1: // Comparator
                    return FunctionDescriptionComparators;

                case 2: // Field value
                    return "Criteria Value. Arrays are allowed.";
            }

            return string.Empty;
        }

        public override ValueType GetArgumentType(Function function, int index, int argCount, int overload = 0)
        {
            if (index == 0)
            {
                return ValueType.Text;
            }

            switch ((index - 1) % 3)
            {
                case 0:
                case 1:
                    return ValueType.Text;

                case 2:
                    // The value slot of each triple reports type code 18 rather than Text.
                    return (ValueType)18;
            }

            return ValueType.Any;
        }

        public override object[] GetArgumentOptions(LanguagePackage languagePackage, int index)
        {
            if (index == 0)
            {
                return GetCompoundRelatedFields(ReviewSheetControl);
            }

            switch ((index - 1) % 3)
            {
                case 0: // Criteria
                    return GetCompoundRelatedFields(ReviewSheetControl);

                case 1: // Comparator
                    return GetComparators();

                case 2:
                    // The suggestion is built with nameof, so it follows the name of the
                    // MH.CompoundName member.
                    return new object[] { $"{nameof(MH)}.{nameof(MH.CompoundName)}" };
            }

            return Array.Empty<object>();
        }

        public override bool GetGroupedArguments(int index, out int lowerIndex, out int upperIndex)
        {
            // For criteria indexes the group spans three arguments; for index 4 the bounds are 4
            // and 6.
            lowerIndex = (index - 1) / 3 * 3 + 1;
            // For index 0 the formula gives bounds 1 and 3, because (0-1)/3 truncates to 0. The
            // switch therefore resets both bounds and reports the sort slot as ungrouped.
            upperIndex = (index - 1) / 3 * 3 + 3;

            switch (index)
            {
                case 0:
                    lowerIndex = 0;
                    upperIndex = 0;
                    return false;

                default:
                    switch ((index - 1) % 3)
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
