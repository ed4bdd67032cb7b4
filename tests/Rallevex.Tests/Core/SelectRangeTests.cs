using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Core
{
    public class SelectRangeTests
    {
        [Fact]
        public void SqlServerIsAskedForTheSkippedRowsTooAndGetsThemAsTop()
        {
            // SQL Server has no OFFSET here: the reader skips the first rows itself.
            SelectRange range = new SelectRange(10, 20).Normalize(DbProviderType.SqlClient, DbmsType.SqlServer);
            Assert.Equal(SelectRange.Top(30), range);

            SelectDom select = new SelectDom { Range = range };
            select.From.Add(TableSource.Table("Orders"));
            Assert.Equal("SELECT TOP 30 * FROM [Orders]", SqlDom.Build(select, DBType.SqlServer).Sql);

            // An unlimited length stays unlimited: no TOP at all.
            Assert.Equal(SelectRange.All, new SelectRange(10, long.MaxValue).Normalize(DbProviderType.SqlClient, DbmsType.SqlServer));
        }
    }
}
