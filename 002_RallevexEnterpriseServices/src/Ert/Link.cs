/*
 * Models an ERT entry that stands for another entry. Reading or writing data, path lookup, child
 * enumeration and the folder flag are all forwarded to the target, while the link keeps its own
 * name and parent. Chains of links are collapsed when the link is built, so the stored target is
 * never itself a Link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace Rallevex.EnterpriseServices.Ert
{
    /// <summary>
    /// ERT 树上的一个对象入口
    /// </summary>
    sealed class Link : Entry
    {
        private readonly Entry mTarget;

        /// <summary>
        /// base receives target.Type from the entry passed in, before the loop below replaces
        /// target.
        /// </summary>
        public Link(String name, Entry parent, Entry target)
            : base(name, parent, target.Type)
        {
            // 将链接的层次降低到非链接节点
            for (; target is Link; target = ((Link)target).Target) ;

            Contract.Assert(target != null);
            mTarget = target;
        }

        /// <summary>
        /// 返回本节点所圈选的对象
        /// </summary>
        public override object Data
        {
            get {
                return mTarget.Data;
            }
        }

        public override void SetData(object newData)
        {
            mTarget.SetData(newData);
        }

        public Entry Target
        {
            get {
                return mTarget;
            }
        }

        public override Entry GetPath(String path)
        {
            return mTarget.GetPath(path);
        }

        public override IEnumerator<Entry> GetEnumerator()
        {
            return mTarget.GetEnumerator();
        }

        public override Boolean IsFolder
        {
            get {
                return mTarget.IsFolder;
            }
        }

        public override IEnumerable<Entry> EnumerateDeepFirst(bool followLink = false)
        {
            // Without followLink the link yields only itself, so a deep walk does not descend into
            // the target's entries through it.
            return followLink ? base.EnumerateDeepFirst(followLink) : new Link[] { this };
        }

        /// <summary>
        /// 返回对象的详细信息文本
        /// </summary>
        public override String ToString()
        {
            // Trailing slashes of the base text are removed before " link to " and the target's
            // full name are appended.
            String res = base.ToString().TrimEnd('/');
            return res + " link to " + mTarget.Fullname;
        }
    }
}
