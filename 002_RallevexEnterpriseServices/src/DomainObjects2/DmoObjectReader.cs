using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    using DQuery;

    /// <summary>
    /// DMO对象读取器
    /// </summary>
    internal sealed class DmoObjectReader : DmoReaderBase<DmoQuery>, IEnumerable<object>
    {
        readonly bool mBatchMode;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="session"></param>
        /// <param name="query"></param>
        /// <param name="batchMode"></param>
        internal DmoObjectReader(IDmoSessionService session, DmoQuery query, bool batchMode)
            : base(session, query)
        {
            mBatchMode = batchMode;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        /// <filterpriority>1</filterpriority>
        public IEnumerator<object> GetEnumerator()
        {
            try
            {
                var rootType = mQuery.RootType;
                var dmoClass = DmoInfo.Get(rootType);
                // Results are streamed, and each row becomes a Dmo object only as the caller moves
                // through the enumeration. Without length support in SQL, reading stops at the
                // range's length here.
                long rows = 0;
                while (mReader.Read() && (SupportLength || rows++ < mQuery.Range.Length))
                {
                    object ret;
                    // Outside batch mode, each row is loaded inside its own session Push/Pop pair.
                    // The Pop runs even when loading fails.
                    Push();
                    try
                    {
                        ret = DmoBroker.LoadCurrent(mSession, dmoClass, mReader);
                    }
                    finally
                    {
                        Pop();
                    }
                    // The yield sits outside the Push/Pop pair, so the session scope is already
                    // popped while the caller handles the object.
                    yield return ret;
                }
            }
            finally
            {
                // The reader is disposed even when the caller stops enumerating early or an
                // exception is thrown.
                DoDispose();
            }
            // Pending session tasks run only after the whole result has been read. If enumeration
            // stops early or throws, they are not run here.
            mSession.ExecuteTasks();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        /// <summary>
        /// In batch mode the whole read shares one session scope instead of one per row.
        /// </summary>
        void Push()
        {
            if (!mBatchMode)
            {
                mSession.Push();
            }
        }

        void Pop()
        {
            if (!mBatchMode)
            {
                mSession.Pop();
            }
        }
    }
}
