/*
 * A disposable, multi-database base session that receives change reports: lost sync for a class,
 * and insert, update and delete for single objects.
 */
using Rallevex.Utils.Data;
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// IDmoSession 的 Read-only 操作
    /// </summary>
    public interface IDmoSessionBase : IDisposable, IMultiDbEnabled
    {
        void NotifyLostSync(Type dmoClass);
        void NotifyInsert(Object dmoObject);
        void NotifyUpdate(Object dmoObject);
        void NotifyDelete(Object dmoObject);
    }
}
