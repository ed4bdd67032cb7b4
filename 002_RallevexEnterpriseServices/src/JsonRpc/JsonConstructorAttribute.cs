using System;

namespace Rallevex.EnterpriseServices.JsonRpc {
    /// <summary>
    /// 标记该构造函数为 Json 反序列化构造函数
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class JsonConstructorAttribute : Attribute { }
}
