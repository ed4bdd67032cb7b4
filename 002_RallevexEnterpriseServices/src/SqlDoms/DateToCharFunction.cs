/*
 * Turns a date expression into text for SQL Server only, and asserts that provider first. The
 * private Build writes CAST(... AS VARCHAR(n)) around YEAR, MONTH, DAY or DATEPART(quarter, ...),
 * building the wrapped expression in between. For YearMonth it calls itself recursively and joins
 * the year and month casts with the literal characters 年 and 月.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Date to Char 函数
    /// </summary>
    [Serializable]
    internal sealed class DateToCharFunction : ISqlDom
    {
        public DateToCharFunction(DateFormat format, ISqlDom expr)
        {
            this.mFormat = format;
            this.mExpr = expr;
        }

        #region ISqlDom Members
        public BuildStates Build(BuildContext context)
        {
            PCheck.Assert(context.Provider.DbProvider == DbProviderType.SqlServer, 
                          "目前DateToChar只支持sql server");

            Build(context, mFormat);
            return BuildStates.None;
        }
        #endregion

        /// <summary>
        /// 在Sql Server中，Datepart如下：
        /// yy ，2010-01-01, 表达式YEAR(@P1) AS VARCHAR(4)， 得到2010，4位年份
        /// q  ，2010-01-01，表达式DATEPART(quarter,@P1)，得到1，季度
        /// mm ，2010-01-01，表达式MONTH(@P1) AS VARCHAR(2)，得到1，最多2位月份
        /// dd ，2010-01-02，DAY(@P1) AS VARCHAR(2)，得到2；最多2位天数
        /// </summary>
        /// <param name="context"></param>
        /// <param name="format"></param>
        private void Build(BuildContext context, DateFormat format)
        {
            int resultLength;
            
            switch (format)
            {
                case DateFormat.Year:
                    context.Append("CAST(YEAR(");       
                    // Each length is the widest result for its part: a four-digit year, a
                    // two-digit month or day, and a one-digit quarter.
                    resultLength = 4;
                    break;
                case DateFormat.Month:
                    context.Append("CAST(MONTH(");      
                    resultLength = 2;
                    break;
                case DateFormat.Day:
                    context.Append("CAST(DAY(");        
                    resultLength = 2;
                    break;
                case DateFormat.Quarter:
                    context.Append("CAST(DATEPART(quarter, "); 
                    resultLength = 1;
                    break;
                case DateFormat.YearMonth:
                    // YearMonth emits two complete casts, so mExpr is built twice; for a column D
                    // the output is CAST(YEAR(D) AS VARCHAR(4)) + '年' + CAST(MONTH(D) AS
                    // VARCHAR(2)) + '月'.
                    Build(context, DateFormat.Year);
                    context.Append(" + '年' + ");
                    Build(context, DateFormat.Month);
                    context.Append(" + '月'");
                    // Returns here because both recursive calls have already closed their casts.
                    return;
                default:
                    // An unknown format fails here; the throw after the check also lets
                    // resultLength count as definitely assigned below.
                    PCheck.UnknownEnumValue(mFormat);
                    throw new InvalidOperationException("Internal error: d0edcb02-73cf-49fd-a29e-6b949e83ce2b");
            }

            mExpr.Build(context);
            // For Quarter the full output is CAST(DATEPART(quarter, expr) AS VARCHAR(1)).
            context.Append(") AS VARCHAR");
            context.Append("(");
            context.Append(resultLength.ToString());
            context.Append("))");
        }

        private readonly DateFormat mFormat;
        private readonly ISqlDom mExpr;
    }

}
