/*
 * Defers creating the real transaction until something needs it. Begin, SqlUtil, Lock and UnLock
 * create it through Database.NewTransaction. Commit, Rollback, Dispose, Locked and InTransaction
 * act only if it already exists; otherwise they do nothing or report false. Work that never
 * reaches the database therefore never creates one.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Utils
{
    using Rallevex.Utils.Data;

    internal sealed class LazyLoadTransaction : IDmoTransaction
    {
        private IDmoTransaction mInter;
        private readonly Database mDB;

        public LazyLoadTransaction(Database db)
        {
            mDB = db;
        }

        private bool InterStarted
        {
            get
            {
                return mInter != null;
            }
        }

        private IDmoTransaction Inter
        {
            get
            {
                // Created on first access and reused afterwards.
                if (InterStarted) return mInter;
                mInter = mDB.NewTransaction();
                return mInter;
            }
        }

        public void Begin()
        {
            Inter.Begin();
        }

        public void Commit()
        {
            if (InterStarted) Inter.Commit();
        }

        public void Rollback()
        {
            if (InterStarted) Inter.Rollback();
        }

        public ISqlUtil SqlUtil
        {
            get
            {
                return Inter.SqlUtil;
            }
        }

        public void Dispose()
        {
            if (InterStarted) Inter.Dispose();
        }

        public bool Locked
        {
            get
            {
                // Reading state never creates the transaction; an unstarted one counts as
                // unlocked.
                return InterStarted ? Inter.Locked : false;
            }
        }

        public void Lock()
        {
            // Locking creates the inner transaction if it does not exist yet.
            Inter.Lock();
        }

        public void UnLock()
        {
            Inter.UnLock();
        }

        public bool InTransaction
        {
            get
            {
                // False until the inner transaction exists, even if that is only because nothing
                // has used it yet.
                return InterStarted ? Inter.InTransaction : false;
            }
        }
    }
}
