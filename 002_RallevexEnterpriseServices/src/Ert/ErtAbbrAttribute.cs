/*
 * Repeatable assembly-level attribute that pairs a short name with a CLR namespace prefix.
 * ErtHelper reads all of them from a type's assembly and uses the longest matching prefix to
 * shorten that type's ERT path.
 */
using System;

namespace Rallevex.EnterpriseServices.Ert
{
    /// <summary>
    /// 为 ERT（企业资源树）指定一个命名空间缩写规则
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ErtAbbrAttribute : Attribute
    {
        private readonly String mAbbrName;
        /// <summary>
        /// Compared with a type's namespace by ordinal prefix match, and its length decides which
        /// attribute wins.
        /// </summary>
        private readonly String mClrNameSpace;

        public ErtAbbrAttribute(String abbrName, String clrNameSpace)
        {
            mAbbrName = abbrName;
            mClrNameSpace = clrNameSpace;
        }

        /// <summary>
        /// 返回 CLR 命名空间
        /// </summary>
        public String ClrNameSpace
        {
            get {
                return mClrNameSpace;
            }
        }

        /// <summary>
        /// 返回命名空间的缩写
        /// </summary>
        public String AbbrName
        {
            get {
                return mAbbrName;
            }
        }
    }
}
