/*
 * Lets any reflected member call GetLogicName directly, forwarding unchanged to
 * LogicNameAttribute's static lookup.
 */
using System.Reflection;

namespace Rallevex.EnterpriseServices
{
    public static class LogicNameExtension
    {
        /// <summary>
        /// The extension form of LogicNameAttribute.GetLogicName(MemberInfo).
        /// </summary>
        public static string GetLogicName(this MemberInfo member)
        {
            return LogicNameAttribute.GetLogicName(member);
        }
    }
}
