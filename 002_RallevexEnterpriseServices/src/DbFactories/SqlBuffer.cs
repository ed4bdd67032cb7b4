/*
 * Base text builder for generated SQL around one StringBuilder, which subclasses can write to
 * directly. Besides plain appends, it offers bracketed identifiers, separator-aware joining,
 * optional clauses that vanish when empty, line breaks between statements, and save and revert
 * positions for undoing an unused prefix.
 */
namespace Rallevex.EnterpriseServices.DbFactories
{
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;
    using System;
    using System.Collections.Generic;
    using System.Text;

    internal class SqlBuffer
    {
        protected readonly StringBuilder mBuf = new StringBuilder();

        public void Append(char ch)
        {
            mBuf.Append(ch);
        }

        public void Append(string s)
        {
            mBuf.Append(s);
        }

        protected void Append(object val)
        {
            mBuf.Append(val);
        }

        public void AppendIdentify(string name)
        {
            mBuf.Append('[');
            mBuf.Append(name);
            mBuf.Append(']');
        }

        public void AppendSpace()
        {
            mBuf.Append(' ');
        }

        /// <summary>
        /// 按分隔符(Separator)连接 <paramref name="items">items</paramref> 中的元素
        /// </summary>
        public void Join<T>(IEnumerable<T> items, Action<T> itemConvertor, string sep = ", ")
        {
            // Each item that writes text gets a separator after it, and the last separator is cut
            // once the loop ends. Items a, an empty item and b give "a, b"; no items, or only
            // empty ones, write nothing.
            var deletable = false;
            foreach (T item in items)
            {
                var nStart = mBuf.Length;
                itemConvertor(item);
                var nAppend = mBuf.Length - nStart;
                if (nAppend != 0)
                {
                    mBuf.Append(sep);
                    deletable = true;
                }
            }
            // 去除未能删除的分节符
            if (deletable)
                mBuf.Remove(mBuf.Length - sep.Length, sep.Length);
        }

        protected void SpaceAppend<T>(Action<T> append, T arg)
        {
            SepAppend(" ", append, arg);
        }

        /// <summary>
        /// If append writes nothing, the separator just added is removed, leaving the buffer as it
        /// was.
        /// </summary>
        public void SepAppend<T>(string sep, Action<T> append, T arg)
        {
            mBuf.Append(sep);
            int pStart = mBuf.Length;
            append(arg);
            int pEnd = mBuf.Length;
            if (pStart == pEnd)
                mBuf.Remove(pStart - sep.Length, sep.Length);
        }

        public void AppendConstValue(object value)
        {
            var csValue = new ConstValueDom(value);
            Append(csValue.GetSqlString());
        }

        public override string ToString()
        {
            return mBuf.ToString();
        }

        public void NewLine(string s)
        {
            // No break is added at the very start or right after '(', so the first statement is
            // not preceded by a blank line and text opening a parenthesis is not split.
            if (mBuf.Length != 0 && mBuf[mBuf.Length - 1] != '(')
                mBuf.AppendLine();
            mBuf.Append(s);
        }

        public int SavePosition()
        {
            return mBuf.Length;
        }

        /// <summary>
        /// If nothing was written since pSaved, everything from pStart on is dropped, such as a
        /// prefix written between pStart and pSaved, and true is returned.
        /// </summary>
        public bool RevertIfNotChanged(int pStart, int pSaved)
        {
            if (mBuf.Length == pSaved)
            {
                mBuf.Remove(pStart, mBuf.Length - pStart);
                return true;
            }
            return false;
        }
    }
}
