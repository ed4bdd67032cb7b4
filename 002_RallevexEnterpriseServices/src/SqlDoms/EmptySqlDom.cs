/*
 * A null-object node that writes nothing and always reports NoContent, so containers can drop it
 * along with its separator; Default is the shared instance because the constructor is private.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// SqlDom的空对象(Null Object模式)
    /// </summary>
    [Serializable]
    internal sealed class EmptySqlDom : ISqlDom
    {
        public static EmptySqlDom Default = new EmptySqlDom();

        private EmptySqlDom()
        {
        }

        /// <summary>
        /// 空对象正确返回无内容
        /// </summary>
        public BuildStates Build(BuildContext context)
        {
            return BuildStates.NoContent;
        }
    }
}
