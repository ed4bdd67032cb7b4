/*
 * Presents a lazily created ISqlUtil as a DMO transaction. The connection is created on first
 * access to SqlUtil, and Begin starts a database transaction at the isolation level given. Commit
 * and Rollback end it and clear the in-transaction flag, and Dispose rolls back anything still
 * open before releasing the connection. Lock and UnLock keep a separate flag, and their calls must
 * alternate.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
    using System;
    using System.Data;
    using Rallevex.Utils;
    using Rallevex.Utils.Data;

    internal class SqlUtilTransaction : IDmoTransaction
    {
        private readonly Func<ISqlUtil> mCreator;
        private ISqlUtil mSqlUtil;
        private readonly IsolationLevel mIso;

        private bool mLocked;

        private bool mInTransaction;

        public SqlUtilTransaction(Func<ISqlUtil> creator, IsolationLevel iso)
        {
            mCreator = creator;
            mIso = iso;
            TraceLog.NewLineRaw("SqlUtilTransaction", "New");
        }

        public void Begin()
        {
            // Calling Begin again before a commit or rollback fails this assertion.
            PCheck.Assert(! InTransaction, "Dmo事务已经启动 a68de6ad-429e-4fb4-8f56-7602ed615ae8");
            TraceLog.NewLineRaw("DmoTransaction", "Begin transaction");
            SqlUtil.BeginTransaction(mIso);
            mInTransaction = true;
        }

        public void Commit()
        {
            // Commit without an open transaction does nothing; Rollback behaves the same way.
            if (! InTransaction) return;
            TraceLog.NewLineRaw("DmoTransaction", "Commit");
            SqlUtil.Commit();
            // The flag is cleared only after Commit returns. If Commit throws, InTransaction stays
            // true and Dispose will later attempt a rollback.
            mInTransaction = false;
        }

        public void Rollback()
        {
            if (! InTransaction) return;
            TraceLog.NewLineRaw("DmoTransaction", "Rollback");
            SqlUtil.Rollback();
            mInTransaction = false;
        }

        public ISqlUtil SqlUtil
        {
            get
            {
                // Created on first access; Begin is one caller that triggers it.
                return mSqlUtil ?? (mSqlUtil = mCreator());
            }
        }

        /// <summary>
        /// Virtual so that a subclass can keep the connection alive when the transaction is
        /// disposed.
        /// </summary>
        protected virtual void doDispose()
        {
            mSqlUtil.EDispose();
        }

        public void Dispose()
        {
            TraceLog.NewLineRaw("DmoTransaction", "Dispose");
            if (InTransaction)
            {
                // A failed rollback is swallowed so that the connection is still released below.
                try
                {
                    Rollback();
                }
                catch
                {
                }
            }

            doDispose();
        }

        public bool Locked
        {
            get
            {
                return mLocked;
            }
        }

        public void Lock()
        {
            // Locking twice fails; UnLock likewise requires the locked state.
            PCheck.IsFalse(mLocked, "Internal error: Transaction已经被锁定");
            mLocked = true;
        }

        public void UnLock()
        {
            PCheck.IsTrue(mLocked, "Internal error: Transaction没有出于锁定状态");
            mLocked = false;
        }

        public bool InTransaction
        {
            get
            {
                return mInTransaction;
            }
        }
    }
}
