using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// With 子句中的临时表定义，如：WITH UPSERTED (empno, ename, deptno, sal) AS
    /// </summary>
    public class QueryTableItem : ISqlDom
    {
        /// <summary>
        /// 表名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 字段列表
        /// </summary>
        public IList<string> Fields { get { return mFields; } }
        List<string> mFields = new List<string>();
        /// <summary>
        /// 数据，通常是SelectTable，其外面还要包一个括号
        /// </summary>
        public ISqlDom SqlDom { get; set; }

        public BuildStates Build(BuildContext context)
        {
            context.Append(Name);
            context.Append("(");
            // Commas go only between fields; an empty list still writes "()".
            bool first = true;
            foreach (String field in mFields)
            {
                if (first)
                    first = false;
                else
                    context.Append(",");
                // The provider's quotes let a column name be a reserved word or contain spaces.
                context.AppendDBObject(field);
            }
            context.Append(") AS(");
            // SqlDom must be set before Build; its output sits inside the "AS(" parentheses.
            SqlDom.Build(context);
            context.Append(")\r\n");
            return BuildStates.None;
        }


    }
}
