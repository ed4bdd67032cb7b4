/*
 * Attribute-marked pretty-print adapters: a table prints as the text SqlCreateTableGenerator
 * produces for it and a view as its stored definition, and width and indent are not used.
 */
using Rallevex.EnterpriseServices.DbFactories;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    [PPrintAdapterClass]
    internal static class PPrintAdapter
    {
        [PPrintAdapter]
        public static string PPrintTableDef(TableDef table, int width, int indent)
        {
            return new SqlCreateTableGenerator(table).Gen();
        }

        [PPrintAdapter]
        public static string PPrintViewDef(ViewDef view, int width, int indent)
        {
            return view.Definition;
        }
    }
}
