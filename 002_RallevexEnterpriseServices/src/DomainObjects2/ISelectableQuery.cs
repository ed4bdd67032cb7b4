/*
 * A query that builds a SqlExecutor for a given database and exposes its SelectRange.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public interface ISelectableQuery {
        /// <summary>
        /// 准备好可执行的 SqlExecutor
        /// </summary>        
        SqlExecutor NewBuild(IMultiDbEnabled db);

        SelectRange Range { get; }
    }
}
