/*
 * Extends DataRow with a check that a row exists and is neither detached nor marked deleted.
 */
using System;
using System.Data;
using System.Linq;

namespace ReviewSheet.Batch
{
    public static class DataRowExtensions
    {
        public static bool IsValid(this DataRow dataRow)
        {
            if (dataRow == null)
            {
                return false;
            }
            // Added, Modified and Unchanged rows pass.
            return !new[] { DataRowState.Detached, DataRowState.Deleted }.Contains(dataRow.RowState);
        }
    }
}
