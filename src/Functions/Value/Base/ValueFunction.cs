using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.CalcEngine;
using ReviewSheet.Batch;

namespace ReviewSheet.Functions.Value.Base
{
    /// <summary>
    /// Base of the MH.* functions: evaluation through TryEvaluate with the failure logged and the
    /// cell given an error, the per-cell evaluation count, and the sort, filter and field-list
    /// helpers shared by the list functions.
    /// </summary>
    public abstract class ValueFunction : Function
    {
        static readonly string[] SamplePrefixes = { "CALREF.", "PREV.", "BLANK.", "QC.", "CC.", "CALIBRATION." };
        static readonly string[] Comparators = { "=", "<>", "<", "<=", ">", ">=" };

        protected ValueFunction(ReviewSheetControl reviewSheetControl, string name, int minArgs, int maxArgs, FunctionAttributes attributes)
            : base(name, minArgs, maxArgs, attributes)
        {
            ReviewSheetControl = reviewSheetControl;
        }

        public ReviewSheetControl ReviewSheetControl { get; }

        public string FunctionDescriptionSampleFieldPrefix =>
            "Sample field. Valid field prefixes: " + string.Join(" ", SamplePrefixes);

        public string FunctionDescriptionCompoundFieldPrefix =>
            "Compound field. Valid field prefixes: Sample. Peak. Q1. Q1.Peak. ISTD. ISTD.Peak. ISTD.Q1. ISTD.Q1.Peak. Level.";

        public string FunctionDescriptionComparators =>
            "Comparator: " + string.Join(" ", Comparators);

        public string ReturnFieldDescriptionLevel =>
            "Level field. Valid field prefixes: Sample. Compound.";

        public abstract void TryEvaluate(IArguments arguments, IValue result);

        /// <summary>
        /// Counts the evaluation for the cell; an exception is logged and gives the cell #VALUE!.
        /// </summary>
        protected override bool Evaluate(IArguments arguments, IValue result)
        {
            var ctx = arguments.EvaluationContext;
            PerformanceMeter.Count(ctx.ReferenceSource?.Name, ctx.ContextRow, ctx.ContextColumn, Name);
            try
            {
                TryEvaluate(arguments, result);
                return true;
            }
            catch (Exception ex)
            {
                Logbook.Exception(ctx, ex);
                return false;
            }
        }

        /// <summary>
        /// Sorts items by the comma-separated fields of argument index, each optionally followed by
        /// " DESC". The sort is stable; a missing or blank argument leaves the order. An unknown
        /// field throws.
        /// </summary>
        protected void SortByArgument(List<Item> items, IArguments arguments, int index)
        {
            if (arguments.Count <= index)
            {
                return;
            }
            var ctx = arguments.EvaluationContext;
            string text = arguments[index].GetText(ctx, true);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            IOrderedEnumerable<Item> ordered = null;
            foreach (var part in text.Split(','))
            {
                string field = part.Trim();
                bool descending = field.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase);
                if (descending)
                {
                    field = field.Substring(0, field.Length - 5).Trim();
                }
                if (field.Length == 0)
                {
                    continue;
                }

                var keys = items.ToDictionary(i => i, i => GetFieldValue(i, ctx, field));
                if (ordered == null)
                {
                    ordered = descending
                        ? items.OrderByDescending(i => keys[i], ValueComparer.Instance)
                        : items.OrderBy(i => keys[i], ValueComparer.Instance);
                }
                else
                {
                    ordered = descending
                        ? ordered.ThenByDescending(i => keys[i], ValueComparer.Instance)
                        : ordered.ThenBy(i => keys[i], ValueComparer.Instance);
                }
            }

            if (ordered != null)
            {
                var sorted = ordered.ToList();
                items.Clear();
                items.AddRange(sorted);
            }
        }

        /// <summary>
        /// Keeps the items that meet every criterion. Criteria are triples of field, comparator and
        /// value from firstIndex on; a blank field skips its triple. The value may be an array, and
        /// then any element matches. An unknown field or comparator throws.
        /// </summary>
        protected void FilterByArguments(List<Item> items, IArguments arguments, int firstIndex)
        {
            var ctx = arguments.EvaluationContext;
            for (int i = firstIndex; i < arguments.Count; i += 3)
            {
                string field = arguments[i].GetText(ctx, true)?.Trim();
                if (string.IsNullOrEmpty(field))
                {
                    continue;
                }
                string comparator = i + 1 < arguments.Count ? arguments[i + 1].GetText(ctx, true)?.Trim() : null;
                if (string.IsNullOrEmpty(comparator))
                {
                    comparator = "=";
                }
                if (!Comparators.Contains(comparator))
                {
                    Logbook.Error(ctx, "Unknown comparator " + comparator);
                    throw new ArgumentException("Unknown comparator " + comparator);
                }
                var criteria = i + 2 < arguments.Count ? arguments[i + 2].GetValueArray(ctx).GetList() : new List<object> { string.Empty };

                items.RemoveAll(item =>
                {
                    object value = GetFieldValue(item, ctx, field);
                    return !criteria.Any(criterion => Meets(ValueComparer.Instance.Compare(value, criterion), comparator));
                });
            }
        }

        static bool Meets(int comparison, string comparator)
        {
            switch (comparator)
            {
                case "=":
                    return comparison == 0;
                case "<>":
                    return comparison != 0;
                case "<":
                    return comparison < 0;
                case "<=":
                    return comparison <= 0;
                case ">":
                    return comparison > 0;
                default:
                    return comparison >= 0;
            }
        }

        /// <summary>
        /// Continues a lookup that a level hands on to its sample or compound (Sample., Compound.).
        /// </summary>
        protected static MyDeconstructedRowValue FollowRelations(MyDeconstructedRowValue related, IEvaluationContext ctx)
        {
            while (related != null && related.ThisWasARelation == true && related.Value is Item next)
            {
                related = MyDeconstructedRowValue.GetRelatedValue(next, ctx, related.ColumnName);
            }
            return related;
        }

        /// <summary>
        /// The value of a field of the item, following the relations that a level hands on (Sample.,
        /// Compound.). An unknown field is logged and throws.
        /// </summary>
        static object GetFieldValue(Item item, IEvaluationContext ctx, string field)
        {
            var related = FollowRelations(MyDeconstructedRowValue.GetRelatedValue(item, ctx, field), ctx);
            // A known field has a value type whenever the item that holds it exists.
            if (related == null || (related.Item != null && related.Type == null))
            {
                // The compound and level lookups log an unknown column themselves; a sample's
                // column and a level's unknown relation are logged here.
                if (related == null)
                {
                    Logbook.UnknownField(ctx, "Level", field);
                }
                else if (related.Item is MySample)
                {
                    Logbook.UnknownField(ctx, "Sample", related.ColumnName);
                }
                throw new ArgumentException("Unknown field " + field);
            }
            return related.Value;
        }

        public static object[] GetSampleRelatedFields(ReviewSheetControl reviewSheetControl)
        {
            return GetFields(reviewSheetControl, "Sample", () =>
            {
                var names = MySample.Names.Names ?? Array.Empty<string>();
                return names.Concat(SamplePrefixes.SelectMany(p => names.Select(n => p + n)));
            });
        }

        public static object[] GetCompoundRelatedFields(ReviewSheetControl reviewSheetControl)
        {
            return GetFields(reviewSheetControl, "Compound", () =>
            {
                var compound = MyCompound.Names.Names ?? Array.Empty<string>();
                var peak = MyPeak.Names.Names ?? Array.Empty<string>();
                var qualifier = MyQualifier.Names.Names ?? Array.Empty<string>();
                var peakQualifier = MyPeakQualifier.Names.Names ?? Array.Empty<string>();
                return compound
                    .Concat((MySample.Names.Names ?? Array.Empty<string>()).Select(n => "Sample." + n))
                    .Concat(peak.Select(n => "Peak." + n))
                    .Concat(qualifier.Select(n => "Q1." + n))
                    .Concat(peakQualifier.Select(n => "Q1.Peak." + n))
                    .Concat(compound.Select(n => "ISTD." + n))
                    .Concat(peak.Select(n => "ISTD.Peak." + n))
                    .Concat(qualifier.Select(n => "ISTD.Q1." + n))
                    .Concat(peakQualifier.Select(n => "ISTD.Q1.Peak." + n))
                    .Concat((MyLevel.Names.Names ?? Array.Empty<string>()).Select(n => "Level." + n));
            });
        }

        public static object[] GetLevelRelatedFields(ReviewSheetControl reviewSheetControl)
        {
            return GetFields(reviewSheetControl, "Level", () =>
                (MyLevel.Names.Names ?? Array.Empty<string>())
                    .Concat((MySample.Names.Names ?? Array.Empty<string>()).Select(n => "Sample." + n))
                    .Concat((MyCompound.Names.Names ?? Array.Empty<string>()).Select(n => "Compound." + n)));
        }

        public static object[] GetBatchFields(ReviewSheetControl reviewSheetControl)
        {
            return reviewSheetControl?.MyBatch == null ? Array.Empty<object>() : MyBatch.Names.Cast<object>().ToArray();
        }

        public static object[] GetComparators()
        {
            return Comparators.Cast<object>().ToArray();
        }

        /// <summary>
        /// The field list of one item type, kept in MyBatch.CachedNames until the next batch load.
        /// Empty while no batch is loaded.
        /// </summary>
        static object[] GetFields(ReviewSheetControl reviewSheetControl, string key, Func<IEnumerable<string>> build)
        {
            if (reviewSheetControl?.MyBatch == null)
            {
                return Array.Empty<object>();
            }
            if (!MyBatch.CachedNames.TryGetValue(key, out var fields))
            {
                fields = build().Cast<object>().ToArray();
                MyBatch.CachedNames[key] = fields;
            }
            return fields;
        }

        /// <summary>
        /// Orders cell and field values: numbers (also numeric text) by value, dates by time (a
        /// number as an OLE date), anything else as text ignoring case; null reads as empty text.
        /// </summary>
        sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (TryNumber(x, out double a) && TryNumber(y, out double b))
                {
                    return a.CompareTo(b);
                }
                if ((x is DateTime || y is DateTime) && TryDate(x, out DateTime dx) && TryDate(y, out DateTime dy))
                {
                    return dx.CompareTo(dy);
                }
                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture) ?? string.Empty,
                    Convert.ToString(y, CultureInfo.InvariantCulture) ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }

            static bool TryNumber(object value, out double number)
            {
                number = 0;
                if (value is string text)
                {
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                }
                if (value == null || value is bool || value is DateTime || !(value is IConvertible))
                {
                    return false;
                }
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }

            static bool TryDate(object value, out DateTime date)
            {
                switch (value)
                {
                    case DateTime time:
                        date = time;
                        return true;
                    case double number:
                        date = DateTime.FromOADate(number);
                        return true;
                    case string text:
                        return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
                    default:
                        date = default;
                        return false;
                }
            }
        }
    }
}
