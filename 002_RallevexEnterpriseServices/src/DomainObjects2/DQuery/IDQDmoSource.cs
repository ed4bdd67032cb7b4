/*
 * A cloneable, visitable domain-object source in a query. It has two build steps, both against a
 * JoinManager: BuildJoin for joins, and Build to write into a SelectDom.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQDmoSource : ICloneable, IDQueryDom {
        /// <summary>
        /// 创建 JoinSet by alias （JoinTable）
        /// </summary>        
        void BuildJoin(JoinManager joinMan);

        void Build(JoinManager joinMan, SelectDom select);
    }
}
