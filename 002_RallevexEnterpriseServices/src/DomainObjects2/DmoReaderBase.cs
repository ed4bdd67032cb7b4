/*
 * Base for readers that run a selectable query in a session and keep the open data reader, plus a
 * lock on the session's transaction, until DoDispose. The constructor builds the query, runs the
 * BeforeQuery hook, locks, and executes. When the database lacks offset support, it emulates the
 * range offset by reading past the skipped rows.
 */
using System;
using System.Data;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    internal abstract class DmoReaderBase<T>
        where T : ISelectableQuery
    {
        protected readonly IDmoSessionService mSession;
        protected readonly T mQuery;
        private readonly SqlFeatures mSqlFeatures;

        public readonly IDataReader mReader;

        protected DmoReaderBase(IDmoSessionService session, T query)
        {
            mSession = session;
            mQuery = query;
            mSqlFeatures = DbFactory.GetSqlFeatures((IMultiDbEnabled) session);


            var builtQuery = query.NewBuild(mSession);
            // Runs from the base constructor, so an override sees derived fields before the
            // derived constructor body has set them.
            BeforeQuery();
            session.Transaction.Lock();
            // On failure the lock is released and any opened reader is disposed before rethrowing,
            // since no DoDispose call can follow a constructor that threw.
            try
            {
                mReader = builtQuery.ExecuteReader(session.Transaction.SqlUtil);
                if (!SupportOffset) SkipRows(mQuery.Range);
            }
            catch
            {
                if (mReader != null)
                    mReader.Dispose();
                session.Transaction.UnLock();
                throw;
            }
        }

        private bool SupportOffset
        {
            get { return (mSqlFeatures & SqlFeatures.SupportOffset) != 0; }
        }

        protected bool SupportLength
        {
            get { return (mSqlFeatures & SqlFeatures.SupportLength) != 0; }
        }

        private void SkipRows(SelectRange range)
        {
            // With Offset 3 this makes three Read calls, and it stops early if the result has
            // fewer rows.
            for (long i = 0; i < range.Offset; ++i)
                if (!mReader.Read()) return;
        }

        protected virtual void BeforeQuery()
        {
        }

        /// <summary>
        /// Pairs with the Lock taken in the constructor; the reader is closed before the
        /// transaction is unlocked.
        /// </summary>
        protected void DoDispose()
        {
            mReader.Dispose();
            mSession.Transaction.UnLock();
        }
    }
}
