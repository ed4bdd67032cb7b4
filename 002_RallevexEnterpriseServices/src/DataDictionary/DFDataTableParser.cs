/*
 * Turns a DFDataTable into a TableDef named "table", with one ColumnDef per column in column
 * order. Each column's MetaType comes from the field's type description, with that type's
 * nullability copied on. When displayAsPhy is set, the field's Prompt becomes the physical name.
 */
using System;

using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    public static class DFDataTableParser
    {
        public static TableDef Parse(DFDataTable table, bool displayAsPhy)
        {
            TableDef tb = new TableDef("table");

            foreach (IDFDataColumn field in table.Columns)
            {
                string name;

                // With Name "f1" and Prompt "Amount", the physical name is "Amount" when
                // displayAsPhy is set; if Prompt is null it falls back to "f1".
                if (displayAsPhy)
                    name = field.Prompt ?? field.Name;
                else
                    name = field.Name;

                // The Prompt is always passed as the display name, even when it was also used as
                // the physical name.
                tb.Columns.Add(new ColumnDef(name, field.Prompt, CreateMetaType(field.FieldType)));
            }

            return tb;
        }

        private static MetaType CreateMetaType(ITypeDesc t)
        {
            MetaType meta;

            switch (t.Kind)
            {
                case TypeKind.Port:
                    meta = MetaType.CreateDefault(t);
                    break;
                case TypeKind.Boolean:
                    meta = MetaType.CreateDefault(t);
                    break;
                default:
                    try
                    {
                        meta = MetaType.CreateDefault(t);
                    }
                    catch
                    {
                        meta = MetaType.CreateDefault(t);
                    }
                    break;
            }

            // Assigned after the MetaType is built, so the nullability always comes from the
            // field's type description.
            meta.AllowNull = t.AllowNull;

            return meta;
        }
    }
}
