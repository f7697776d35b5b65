using System;
using GrapeCity.CalcEngine;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// Result of resolving a dotted column path: the item navigated from, the item the value came
    /// from, the final column name, and its value and type.
    /// </summary>
    public class MyDeconstructedRowValue
    {
        public string ColumnName;
        public Item Item;
        public Item NavigateItem;
        public bool? ThisWasARelation;
        public Type Type;
        public object Value;

        public MyDeconstructedRowValue(Item navigateItem, Item item, string columnName, object value, Type type, bool? thisWasARelation)
        {
            NavigateItem = navigateItem;
            Item = item;
            ColumnName = columnName;
            Value = value;
            Type = type;
            ThisWasARelation = thisWasARelation;
        }

        /// <summary>
        /// This is the set of calls used by the batch data provider to retrieve a value from a related item (sample containing a level, level containing a sample, etc)
        /// </summary>
        public static MyDeconstructedRowValue GetRelatedValue(Item row, IEvaluationContext ctx, string fullColName)
        {
            // Rows of any other item type have no related-value lookup, so the caller gets null
            // rather than an empty result.
            switch (row)
            {
                case MySample sample:
                    return sample.GetRelatedValue(ctx, fullColName);
                case MyCompound compound:
                    return compound.GetRelatedValue(ctx, fullColName);
                case MyLevel level:
                    return level.GetRelatedValue(ctx, fullColName);
                default:
                    return null;
            }
        }
    }
}
