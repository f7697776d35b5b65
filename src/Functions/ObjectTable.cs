using System.Linq;
using System;
using System.Collections.Generic;

namespace ReviewSheet.Functions
{
    /// <summary>
    /// A simple class to serve as an array of Objects
    /// </summary>
    public class ObjectTable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTable"/> class.
        /// </summary>
        /// <param name="rowCount">The row count.</param>
        /// <param name="colCount">The col count.</param>
        public ObjectTable(int rowCount, int colCount)
        {
            RowCount = rowCount;
            ColCount = colCount;
            Objects = new object[rowCount, colCount];
        }

        /// <summary>
        /// Column count in this object table
        /// </summary>
        public int ColCount;
        /// <summary>
        /// The objects in the object table
        /// </summary>
        public object[,] Objects;
        /// <summary>
        /// Row count of the object table
        /// </summary>
        public int RowCount;

        /// <summary>
        /// Returns a 1D list of the objects in this object table by row.
        /// </summary>
        /// <returns>The list.</returns>
        public List<object> GetList()
        {
            var list = new List<object>();
            for (int i = 0; i < RowCount; i++)
            {
                for (int j = 0; j < ColCount; j++)
                {
                    list.Add(Objects[i, j]);
                }
            }
            return list;
        }

        /// <summary>
        /// Gets the object at a specific index
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="col">The col.</param>
        /// <returns>System.Object.</returns>
        public object GetObject(int row, int col)
        {
            // Indexes wrap with modulo so a smaller table repeats across a larger one: in a 1 x 3
            // table, row 4 column 5 reads [0, 2]. A table with zero rows or columns throws
            // DivideByZeroException here.
            return Objects[row % RowCount, col % ColCount];
        }

        /// <summary>
        /// Gets the object at a specific index as a string.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="col">The col.</param>
        /// <returns>System.String.</returns>
        public string GetString(int row, int col)
        {
            object value = GetObject(row, col);
            // Calc errors read as an empty string rather than their error text.
            if (value is GrapeCity.CalcEngine.CalcError)
            {
                return string.Empty;
            }
            else
            {
                return Convert.ToString(value);
            }
        }


        /// <summary>
        /// Gets the maximum size of a set of object tables (set of arrays).
        /// </summary>
        /// <param name="tables">The array tables.</param>
        /// <returns>System.ValueTuple&lt;System.Int32, System.Int32&gt;.</returns>
        public static (int row, int col) GetMaxSize(params ObjectTable[] tables)
        {
            // Throws on an empty argument list because Max needs at least one table.
            return (tables.Max(t => t.RowCount), tables.Max(t => t.ColCount));
        }

    }
}
