/*
 * DDL element that adds columns to a table. Build writes the base ALTER TABLE prefix, then " ADD",
 * then a new line with a two-space indent, then the column definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
    public class AlterTableAddColumns : AlterTableBase
    {
        private readonly ColumnDefDomCollection mColumns = new ColumnDefDomCollection();

        public AlterTableAddColumns(string table)
            : base(table)
        {
        }

        public override BuildStates Build(BuildContext context)
        {
            // Building with no columns fails, so callers must fill Columns before Build.
            PCheck.Assert(Columns.Count != 0, "AlterTableAddColumnsAction.Columns.Count 应该大于0");

            base.Build(context);
            context.Append(" ADD");
            context.Append(Environment.NewLine + "  ");
            
            // 处理添加的字段列表
            mColumns.Build(context);

            return BuildStates.None;
        }

        /// <summary>
        /// Returns the internal collection itself, so column definitions added through it are the
        /// ones Build writes.
        /// </summary>
        public IList<ColumnDefDom> Columns
        {
            get
            {
                return mColumns;
            }
        }
    }
}
