using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace ReviewSheet.Batch
{
    /// <summary>
    /// One row of the batch: Values holds a snapshot of the row's columns in table order, followed
    /// by the add-in's own fields. Both are found by name through the item type's static Names.
    /// </summary>
    public abstract class Item
    {
        internal readonly DataRow DataRow;

        protected Item(MyBatch batch, DataRow row)
        {
            Batch = batch;
            DataRow = row;
            Values = new object[Types.Length];
            ReadRow();
        }

        public MyBatch Batch { get; }

        public object[] Values { get; }

        protected abstract MyDictionary NameDictionary { get; }

        protected abstract Type[] Types { get; }

        public Type GetValueType(int index)
        {
            return index >= 0 && index < Types.Length ? Types[index] : null;
        }

        /// <summary>
        /// Copies the row's columns into Values (DBNull as null); the own fields after them keep
        /// their values. Throws when the row can no longer be read.
        /// </summary>
        internal void ReadRow()
        {
            int count = Math.Min(DataRow.Table.Columns.Count, Values.Length);
            for (int i = 0; i < count; i++)
            {
                object value = DataRow[i];
                Values[i] = value == DBNull.Value ? null : value;
            }
        }

        protected object Get(string name)
        {
            return NameDictionary.TryGetValue(name, out int index) && index >= 0 && index < Values.Length ? Values[index] : null;
        }

        protected void Set(string name, object value)
        {
            if (NameDictionary.TryGetValue(name, out int index) && index >= 0 && index < Values.Length)
            {
                Values[index] = value;
            }
        }

        protected short GetShort(string name)
        {
            object value = Get(name);
            return value == null ? (short)0 : Convert.ToInt16(value, CultureInfo.InvariantCulture);
        }

        protected short? GetNullableShort(string name)
        {
            object value = Get(name);
            return value == null ? (short?)null : Convert.ToInt16(value, CultureInfo.InvariantCulture);
        }

        protected double? GetDouble(string name)
        {
            object value = Get(name);
            return value == null ? (double?)null : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        protected string GetString(string name)
        {
            object value = Get(name);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the names of one item type: the table's columns in order, then the own fields, and
        /// returns their value types. A missing table gives the own fields only.
        /// </summary>
        internal static Type[] Describe(MyDictionary names, DataTable table, params (string name, Type type)[] ownFields)
        {
            var items = new List<MyDictItem>();
            var types = new List<Type>();
            if (table != null)
            {
                foreach (DataColumn column in table.Columns)
                {
                    items.Add(new MyDictItem { Name = column.ColumnName, Index = types.Count });
                    types.Add(column.DataType);
                }
            }
            foreach (var (name, type) in ownFields)
            {
                items.Add(new MyDictItem { Name = name, Index = types.Count });
                types.Add(type);
            }
            names.SetValues(items);
            return types.ToArray();
        }
    }
}
