/*
 * A list of SQL DOM nodes that builds them in order, joined by a separator, through
 * SqlDomUtil.BuildInnerSqlDom using the collection's priority. The result is NoContent when no
 * element produced content, Group when more than one did, and None for exactly one. CollectionDom
 * joins by newline by default and reports a multi-element Group as None.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// GeneralSqlDomCollection。SqlDom集合类(泛型)。
    /// <para>封装SqlDom集合，方便其它对象使用Collection方式操作SqlDom。</para>
    /// </summary>
    [Serializable]
    public class SqlDomCollection<T> : List<T>, WithPriority, ISqlDom where T : ISqlDom
    {
        /// <summary>
        /// 集合成员分隔符
        /// </summary>
        protected string mSeperator;
        private readonly int mPriority;

        internal SqlDomCollection(string seperator, int priority = 100)
        {
            mSeperator = seperator;
            mPriority = priority;
        }

        /// <summary>
        /// 产生Sql片断
        /// </summary>
        public virtual BuildStates Build(BuildContext context)
        {
            int n = 0;
            foreach (var elem in this)
            {
                // Saved so that a separator written before an element that turns out empty can be
                // removed again.
                int positionBeforeBuilding = context.mSB.Length;
                if (n > 0) context.Append(mSeperator);
                var states = SqlDomUtil.BuildInnerSqlDom( context, elem, mPriority);
                if (SqlDomUtil.HasContent(states))
                {
                    n++;
                }
                // An element that reports None moves straight on; otherwise, if a separator was
                // written and the element had no content, that separator is cut, so a, <empty>, b
                // comes out as a, b rather than a, , b.
                if (states == BuildStates.None) continue;

                // 删除不成功的分割符
                if (n > 0 && SqlDomUtil.NoContent(states))
                    context.mSB.Remove(positionBeforeBuilding, mSeperator.Length);
            }
            if (n == 0) return BuildStates.NoContent;
            if (n > 1) return BuildStates.Group;
            return BuildStates.None;
        }

        int WithPriority.Priority
        {

            get { return mPriority; }
        }
    }

    /// <summary>
    /// SqlDomCollection是基础ISqlDom对象的集合。泛型版。
    /// </summary>
    public sealed class CollectionDom : SqlDomCollection<ISqlDom>
    {
        public CollectionDom() : this("\n"){}
        public CollectionDom(string sep) : base(sep, 100){}

        /// <summary>
        /// 产生Sql片断
        /// </summary>
        public override BuildStates Build(BuildContext context)
        {
            var states = base.Build(context);
            if(states == BuildStates.Group) return BuildStates.None;    // 只一条语句，不算Group
            return states;
        }
    }
}
