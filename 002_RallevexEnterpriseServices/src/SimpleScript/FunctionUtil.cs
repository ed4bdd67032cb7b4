/*
 * Turns a DFDataTable into nested ArrayLists: one list per row in row order, each holding that
 * row's values read by column index, with null values kept as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    public static class FunctionUtil
    {

        public static IList DFDataTableToList(DFDataTable dfTable)
        {
            ArrayList rows = new ArrayList(dfTable.Rows.Count);
            // The column count is read once from the table and applied to every row.
            int cols = dfTable.Columns.Count;
            foreach (DFDataRow row in dfTable.Rows)
            {
                rows.Add(ConvertRow(row, cols));
            }
            return rows;
        }

        private static IList ConvertRow(DFDataRow r, int cols)
        {
            ArrayList row = new ArrayList(cols);
            for (int i = 0; i < cols; ++i)
            {
                object v = r[i];
                if (v == null)
                {
                    row.Add(null);
                }
                else
                {
                    row.Add(v);
                }
            }
            return row;
        }
    }

}
