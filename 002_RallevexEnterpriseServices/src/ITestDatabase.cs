/*
 * A disposable test database that exposes its connection string and creates an ISqlUtil.
 */
using System;

namespace Rallevex.EnterpriseServices {
    public interface ITestDatabase : IDisposable, Rallevex.Utils.Data.IMultiDbEnabled {
        Rallevex.Utils.Data.ISqlUtil CreateSqlUtil();
        string ConnectionString { get; }
    }

}
