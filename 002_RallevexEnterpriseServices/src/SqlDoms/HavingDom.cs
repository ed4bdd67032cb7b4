/*
 * The HAVING variant of ConditionBasedDom; its prefix includes the trailing space that comes
 * before the conditions.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// SQL查询语句的Having子句，用于对Group By操作的结果再次筛选数据行
    /// </summary>
    [Serializable]
    public sealed class HavingDom : ConditionBasedDom
    {
        public HavingDom() : base("HAVING "){}
    }
}
