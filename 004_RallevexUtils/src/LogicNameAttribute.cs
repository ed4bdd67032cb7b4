/*
 * Attribute that gives assemblies, classes, methods, properties, interfaces and parameters a
 * logical name, with static helpers that read it. Each GetLogicName overload returns the
 * attribute's name when the attribute is present. Otherwise it falls back to the target's own
 * name: the type description's name, the assembly's simple name, the member name or the parameter
 * name.
 */
using System;
using System.Reflection;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices
{
    [AttributeUsage(
        AttributeTargets.Assembly
        | AttributeTargets.Class
        | AttributeTargets.Method
        | AttributeTargets.Property
        | AttributeTargets.Interface
        | AttributeTargets.Parameter
        )]
    // 这个属性用途更加广泛（包括参数、方法等），但是用于逻辑名称会略显牵强
    public sealed class LogicNameAttribute : Attribute
    {
        private readonly string mLogicName;
        public LogicNameAttribute(string logicName)
        {
            mLogicName = logicName;
        }

        public string LogicName
        {
            get
            {
                return mLogicName;
            }
        }

        public static string GetLogicName(Type type)
        {
            // Goes through the type description, so a Type and its ITypeDescBase give the same
            // result.
            return GetLogicName(TypeDesc.Get(type));
        }

        public static string GetLogicName(ITypeDescBase typeBase)
        {
            LogicNameAttribute attr = typeBase.GetAttribute<LogicNameAttribute>();
            // For a type with no attribute, the type description's Name is returned.
            return attr == null ? typeBase.Name : attr.LogicName;
        }

        public static string GetLogicName(Assembly asm)
        {
            // AllowMultiple is not set on this attribute, so a target can carry at most one, which
            // is what GetCustomAttribute expects.
            LogicNameAttribute attr = (LogicNameAttribute)Attribute.GetCustomAttribute(asm, typeof(LogicNameAttribute));

            // 若没有属性，将程序集的名字作为逻辑名
            return attr != null ? attr.LogicName : asm.GetName().Name;
        }

        public static string GetLogicName(MemberInfo member)
        {
            PCheck.IsNotNullA(member, "member");
            // Unlike the parameter overload, this overload rejects a null member before reading
            // the attribute.
            LogicNameAttribute logicAttr = (LogicNameAttribute)Attribute.GetCustomAttribute(member, typeof(LogicNameAttribute));

            // 如果没有设置逻辑名，将字段名字作为逻辑名字
            return logicAttr != null ? logicAttr.LogicName : member.Name;
        }

        public static string GetLogicName(ParameterInfo param)
        {
            LogicNameAttribute logicAttr = (LogicNameAttribute)Attribute.GetCustomAttribute(param, typeof(LogicNameAttribute));
            return logicAttr != null ? logicAttr.LogicName : param.Name;
        }
    }
}
