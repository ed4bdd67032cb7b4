/*
 * Wraps another IDmoTransaction so callers see no transaction at all. Begin, Commit and Rollback
 * do nothing and InTransaction always reports false. The connection, the lock state and disposal
 * all pass through to the wrapped transaction.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
    using Rallevex.Utils;
    using Rallevex.Utils.Data;

    internal sealed class DmoTransactionWithoutTransaction : IDmoTransaction
    {
        public DmoTransactionWithoutTransaction(IDmoTransaction transaction)
        {
            PCheck.IsNotNullA(transaction, "transaction");
            TraceLog.NewLine(this, "New");
            mTransaction = transaction;
        }

        public void Begin()
        {
        }

        public void Commit()
        {
        }

        public void Rollback()
        {
        }

        public void Dispose()
        {
            // Disposing this wrapper also disposes the wrapped transaction, so whoever creates the
            // wrapper hands its transaction over to it.
            mTransaction.Dispose();
        }

        public ISqlUtil SqlUtil
        {
            get
            {
                return mTransaction.SqlUtil;
            }
        }

        public bool Locked
        {
            get
            {
                return mTransaction.Locked;
            }
        }

        public void Lock()
        {
            mTransaction.Lock();
        }

        public void UnLock()
        {
            mTransaction.UnLock();
        }

        public bool InTransaction
        {
            get
            {
                // Reports false even when the wrapped transaction has one open, because this
                // wrapper's Begin never starts one.
                return false;
            }
        }

        private readonly IDmoTransaction mTransaction;
    }
}
