/*
 * Flattens a DataTable into one name-to-value object per row, keyed by column name, either as
 * ExpandoObject instances for dynamic member access or as plain dictionaries. Row order is kept.
 */
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace Sellano.vAnalytics.Utils.Extensions
{
    public static class DataTableExtension
    {
        public static List<object> ToDynamicList(this DataTable table)
        {

            var rows = new List<object>();
            // The table must not be null here; ToDictionaryList instead returns an empty list for
            // a null table.
            foreach (DataRow row in table.Rows.OfType<DataRow>())
            {
                IDictionary<string, object> dyn = new ExpandoObject();
                foreach (DataColumn column in table.Columns.Cast<DataColumn>())
                {
                    // Cell values are copied as they are, so database NULLs arrive as DBNull.Value
                    // rather than null.
                    dyn[column.ColumnName] = row[column];
                }
                rows.Add(dyn);
            }

            return rows;
        }

        public static IList<Dictionary<string, object>> ToDictionaryList(this DataTable table)
        {
            var list = new List<Dictionary<string, object>>();

            if(table == null) return list;

            foreach (DataRow row in table.Rows)
            {
                var data = new Dictionary<string, object>();

                foreach (DataColumn col in table.Columns)
                {
                    // Column names are unique within a DataTable, so Add never meets a duplicate
                    // key; values keep DBNull as in ToDynamicList.
                    data.Add(col.ColumnName, row[col]);
                }
                list.Add(data);
            }
            return list;
        }
    }
}
