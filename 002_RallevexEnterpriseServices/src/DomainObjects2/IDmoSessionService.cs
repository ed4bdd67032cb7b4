using Rallevex.Utils.Data;
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// The service side of a session, which runs tasks inside the session's transaction.
    /// </summary>
    public interface IDmoSessionService : IDmoSessionBase, IDisposable, IMultiDbEnabled
    {
        /// <summary>
        /// 添加一个插件
        /// </summary>
        void AddTask(IDmoTask task);

        /// <summary>
        /// Tasks with priority Lowest run after those with Normal.
        /// </summary>
        void AddTask(IDmoTask task, TaskPriority priority);

        /// <summary>
        /// 获得本 Session 中的 Transaction
        /// </summary>
        IDmoTransaction Transaction { get; }

        /// <summary>
        /// 执行所有的插件
        /// </summary>
        void ExecuteTasks();

        /// <summary>
        /// 本 Session 是的 Database 对象
        /// </summary>
        Database Database { get; }

        /// <summary>
        /// Push and Pop work as a stack, so each Push needs its matching Pop.
        /// </summary>
        void Push();

        /// <summary>
        /// Undoes the most recent Push.
        /// </summary>
        void Pop();

        /// <summary>
        /// Values that the triggers of this session share through TriggerContext.
        /// </summary>
        IDictionary<Guid, object> TriggerContextValues { get; }
    }
}
