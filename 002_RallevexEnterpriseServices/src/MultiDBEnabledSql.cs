/*
 * Holds one SqlExecutor per DbProviderType in an array indexed by the enum's integer value, so the
 * values must run from 0 to count minus one. Each slot may be set once and is checked as non-null
 * when read.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;


namespace Rallevex.EnterpriseServices
{
    public class MultiDBEnabledSql
    {
        public SqlExecutor this[DbProviderType dbType]
        {
            get
            {
                var sql = mSqls[(int)dbType];
                PCheck.IsNotNull(sql, "还没有为数据库类型'{0}'设置sql。", dbType);
                return mSqls[(int)dbType];
            }
            set
            {
                PCheck.IsNull(mSqls[(int)dbType], "已经为数据库类型'{0}'设置过sql了。", dbType);
                mSqls[(int)dbType] = value;
            }
        }

        private static readonly int ProviderCount = Enum.GetValues(typeof(DbProviderType)).Length;

        private SqlExecutor[] mSqls = new SqlExecutor[ProviderCount];
    }
}
