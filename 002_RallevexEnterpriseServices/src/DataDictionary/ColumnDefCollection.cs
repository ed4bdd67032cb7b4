/*
 * A named collection of column definitions, with a bulk add that passes each column to Add in
 * turn.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    public class ColumnDefCollection: NamePairCollection<ColumnDef>
    {
        public void AddRange(IEnumerable<ColumnDef> cols)
        {
            foreach (ColumnDef col in cols)
                Add(col);
        }
    }
}
