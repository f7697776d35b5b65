using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using System;
using ValueType = GrapeCity.CalcEngine.ValueType;
using CellReference = GrapeCity.Spreadsheet.CellReference;

namespace ReviewSheet.Functions
{
    /// <summary>
    /// Value to object array conversions.  Most functions with values as input
    /// must be completed with these conversions at the beginning of the function
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// Gets the value array.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ctx">The context.</param>
        /// <returns>ObjectTable.</returns>
        public static ObjectTable GetValueArray(this IValue value, IEvaluationContext ctx)
        {
            // Arrays and references are read cell by cell; any other value type becomes a 1 x 1
            // table.
            switch (value.ValueType)
            {
                case ValueType.ValuesArray:
                    return value.ValueArrayToArray(ctx);
                case ValueType.Reference:
                    return value.ReferenceValueToArray(ctx);
                default:
                    return value.SingleValueToArray(ctx);
            }
        }

        /// <summary>
        /// Gets an array from a single (non array) value
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ctx">The context.</param>
        /// <returns>ObjectTable.</returns>
        private static ObjectTable SingleValueToArray(this IValue value, IEvaluationContext ctx)
        {
            var table = new ObjectTable(1, 1);
            table.Objects[0, 0] = value.GetValue(ctx);
            return table;
        }

        /// <summary>
        /// Gets an array from a values array
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ctx">The context.</param>
        /// <returns>ObjectTable.</returns>
        private static ObjectTable ValueArrayToArray(this IValue value, IEvaluationContext ctx)
        {
            var cellValues = value.GetValuesArray();
            int columnCount = value.GetColumnCount(ctx);
            int rowCount = value.GetRowCount(ctx);
            var table = new ObjectTable(rowCount, columnCount);
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < columnCount; j++)
                {
                    table.Objects[i, j] = cellValues[i, j].GetValue(ctx);
                }
            }
            return table;
        }

        /// <summary>
        /// Gets the full address of the range.
        /// </summary>
        /// <param name="range">The range.</param>
        /// <returns>System.String.</returns>
        public static string FullAddress(this IRange range)
        {
            // Address with the sheet name and without dollar signs, in A1 style.
            return range.Address(false, false, ReferenceStyle.A1, true, CellReference.Empty, true);
        }
        /// <summary>
        /// Gets an array from a value reference
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="ctx">The context.</param>
        /// <returns>ObjectTable.</returns>
        private static ObjectTable ReferenceValueToArray(this IValue value, IEvaluationContext ctx)
        {
            var source = value.GetReferenceSource(ctx);
            var range = value.GetReference(ctx);
            // Size is inclusive at both ends: rows 2 to 4 give 3 rows.
            int rowCount = range.Row2 - range.Row + 1;
            int columnCount = range.Column2 - range.Column + 1;
            var cellValues = value.CreateValuesArray(rowCount, columnCount);
            source.GetValue(ctx, range.Row, range.Column, range.Row2, range.Column2, cellValues, true);
            var objectTable = new ObjectTable(rowCount, columnCount);
            for (var i = 0; i < rowCount; i++)
            {
                for (var j = 0; j < columnCount; j++)
                {
                    // Empty cells become an empty string so callers formatting the values never
                    // get null.
                    objectTable.Objects[i, j] = cellValues[i, j].ValueType == PrimitiveValueType.Empty ? string.Empty : cellValues[i, j].GetValue(ctx);
                }
            }
            return objectTable;
        }
        /// <summary>
        /// Determines whether this range intersects another
        /// </summary>
        /// <param name="range">The range.</param>
        /// <param name="other">The other.</param>
        /// <returns>IRange.</returns>
        public static IRange Intersect(this IRange range, IRange other)
        {
            var row = Math.Max(range.Row, other.Row);
            var column = Math.Max(range.Column, other.Column);
            var row2 = Math.Min(range.Row2, other.Row2);
            var column2 = Math.Min(range.Column2, other.Column2);
            // Null when the ranges do not overlap, for example rows 1-3 against rows 5-6.
            if (row > row2 || column > column2)
            {
                return null;
            }
            return range.Worksheet.Cells[row, column, row2, column2];
        }
    }
}
