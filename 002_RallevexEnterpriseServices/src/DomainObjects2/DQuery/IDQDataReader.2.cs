using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// 表示来自 DQuery 的只进结果流的类 
    /// </summary>
    public interface IDQDataReader : IDisposable
    {
        /// <summary>
        /// 获取当前行所含的列数。
        /// </summary>
        int FieldCount { get; }

        /// <summary>
        /// 将 DQDataReader 推进到下一个结果
        /// </summary>
        bool Read();

        /// <summary>
        /// 获取由执行 DQuery 所更改、插入或删除的行数。
        /// </summary>
        int RecordsAffected { get; }

        /// <summary>
        /// 获取当前行中指定列的值
        /// </summary>
        object this[int index] { get; }
    }
}
