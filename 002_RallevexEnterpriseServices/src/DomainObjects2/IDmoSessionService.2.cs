/*
 * Internal contract that gives a session its database, its transaction and a way to queue tasks,
 * with or without a priority. It also exposes shared trigger context values, DBMS and provider
 * details inherited from IMultiDbEnabled, and disposal.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// 向 DmoSession 提供服务
    /// </summary>
    internal interface IDmoSessionService : IMultiDbEnabled, IDisposable
    {
        Database Database { get; }

        IDmoTransaction Transaction { get; }

        void AddTask(IDmoTask task);

        void AddTask(IDmoTask task, TaskPriority priority);
        IDictionary<Guid, object> TriggerContextValues { get; }
    }
}
