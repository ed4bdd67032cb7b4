/*
 * Builds a TableDef from the query columns of an IDQDataReader. Each column's MetaType comes from
 * its expression type, and the column's nullability is copied from that MetaType.
 */
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataForm
{
    public sealed class DQDataReaderParser
    {
        private readonly IDQDataReader mReader;
        private readonly bool mDisplayAsPhy;

        /// <summary>
        /// With displayAsPhy false, physical names are the query column names; with it set, they
        /// are the prompts when present.
        /// </summary>
        public DQDataReaderParser(IDQDataReader reader, bool displayAsPhy = false)
        {
            mReader = reader;
            mDisplayAsPhy = displayAsPhy;
        }

        public TableDef Parse(string tblName = "Table")
        {
            TableDef table = new TableDef(tblName);
            foreach (var field in mReader.DQuery.Columns)
            {
                var meta = MetaType.CreateDefault(field.Expression.ExpressionType);
                string name = field.Name;
                if (mDisplayAsPhy)
                {
                    // For column "amt" with Prompt "Amount", the physical name becomes "Amount";
                    // with no prompt it stays "amt".
                    name = field.Prompt ?? field.Name;
                }
                // The display name is always the prompt, or the column name when no prompt is set,
                // whichever naming mode is chosen.
                var column = new ColumnDef(name, field.Prompt ?? field.Name, meta)
                {
                    AllowNull = meta.AllowNull,
                };
                table.Columns.Add(column);
            }

            return table;
        }
    }
}
