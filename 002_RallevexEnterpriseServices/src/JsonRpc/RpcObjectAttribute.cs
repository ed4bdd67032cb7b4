using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Rallevex.Utils.Reflection;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// 表示该类型包含可由Rpc调用的方法，并且使用框架所支持的RpcType
    /// </summary>
    /// <remarks>
    /// 本框架所支持的RpcType包括：
    /// <para>
    /// 基本类型：(u)int8, (u)int16, (u)int32, (u)int64, float, double, bool
    /// 数组：System.Array, T[]
    /// 元组：
    /// <see cref="System.Collections.Generic.KeyValuePair{K, V}"/>, <see cref="System.Collections.Generic.Pair{A, B}"/>
    /// 可变对象：T&lt;Request>
    /// 不定对象：T&lt;Json>
    /// </para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RpcObjectAttribute : Attribute
    {
        /// <summary>
        /// Inherited checks mean subclasses of a marked class count as RPC objects too.
        /// </summary>
        internal static bool IsRpcObject(Type type)
        {
            return type.IsDefined(typeof(RpcObjectAttribute), true);
        }
    }
}
