/*
 * Accumulates one SQL statement while a DOM tree builds itself. Nodes append text to the shared
 * StringBuilder, quote identifiers with the provider's quote strings, and add values as numbered
 * parameters that the provider creates. Errors are collected rather than thrown. Build then turns
 * the text and parameter list into a SqlExecutor, or throws a SqlDomBuildError listing every
 * recorded error if any were added.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    public sealed class BuildContext
    {
        readonly string mLeftQuote;
        readonly string mRightQuote;
        
        /// <summary>
        /// Internal so that nodes can read Length and Remove text they appended, as
        /// ConditionBasedDom and SqlDomCollection do to undo output that turned out empty.
        /// </summary>
        internal readonly StringBuilder mSB = new StringBuilder();
        
        private readonly ISqlDomProvider mProvider;
        private readonly List<IDbDataParameter> mParameters = new List<IDbDataParameter>();
        
        private int mVarCounter;
        private readonly SqlFeatures mSqlFeatures;
        /// <summary>
        /// Stays null until the first AppendError, so the null check in Build means that no error
        /// was recorded.
        /// </summary>
        private StringBuilder mErrors;

        internal BuildContext(ISqlDomProvider provider)
        {
            mLeftQuote = provider.LeftQuote;
            mRightQuote = provider.RightQuote;
            mProvider = provider;
            mSqlFeatures = DbFactory.GetSqlFeatures(provider);
        }

        internal void AppendDBObject(string dbObject)
        {
            PCheck.Assert(!string.IsNullOrEmpty(dbObject));
            mSB.Append(mLeftQuote);
            mSB.Append(dbObject);
            mSB.Append(mRightQuote);
        }

        internal void AppendStringConst(string str)
        {
            mSB.Append('\'');
            mSB.Append(str);
            mSB.Append('\'');
        }

        public void Append(string str)
        {
            mSB.Append(str);
        }

        internal void AppendLine()
        {
            mSB.AppendLine();
        }

        internal SqlExecutor Build()
        {
            if(mErrors!=null)
                throw new SqlDomBuildError("SqlDom Error:\n" + mErrors);
            return new SqlExecutor(mSB.ToString(), mParameters);
        }

        internal void AppendNewVariable(object value)
        {
            string name = NewParamName();
            mParameters.Add(mProvider.CreateDataParameter(name, value));
            Append(name);
        }


        internal void AppendNewVariable(MetaType dbType,object value)
        {
            string name = NewParamName();
            mParameters.Add(mProvider.CreateDataParameter(name, dbType,value));
            Append(name);
        }

        private string NewParamName()
        {
            // The pre-increment makes names start at @P1 and continue @P2, @P3 and so on; each
            // name is unique within this context.
            return "@P" + (++mVarCounter);
        }

        internal ISqlDomProvider Provider
        {
            get { return mProvider; }
        }

        internal SqlFeatures SqlFeatures
        {
            get { return mSqlFeatures; }
        }

        private StringBuilder Errors
        {
            get { return mErrors ?? (mErrors = new StringBuilder()); }
        }

        public void AppendError(string errorMsg)
        {
            Errors.AppendLine(errorMsg);
        }
    }
}
