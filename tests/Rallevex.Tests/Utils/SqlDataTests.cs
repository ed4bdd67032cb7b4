/*
 * Covers the SQL helpers: parsing and printing connection strings, mapping CLR types to SqlClient,
 * Db and OleDb types, and reading parameter type names. It also covers inlining typed literals
 * into a statement and turning SqlException numbers into error codes. The SqlException used for
 * the last test is built by reflection over SqlClient's non-public members, because no public
 * constructor exists.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using Rallevex.Utils.Data;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class SqlDataTests
    {
        [Fact]
        public void ConnectionStringParsesAndPrints()
        {
            var cs = SqlConnectionString.Parse("Data Source=127.0.0.1,1433;Initial Catalog=shop;User ID=sa;Password=x;Pooling=false");

            Assert.Equal("127.0.0.1,1433", cs.Server);
            Assert.Equal("shop", cs.Database);
            Assert.Equal("sa", cs.UserID);
            Assert.Equal("x", cs.Password);
            Assert.False(cs.Pooling);
            // Printing uses the Server and Database keywords and ends with a semicolon, rather
            // than the Data Source and Initial Catalog keywords of the input.
            Assert.Equal("Server=127.0.0.1,1433;Database=shop;User ID=sa;Password=x;Pooling=false;", cs.ToString());
        }

        [Fact]
        public void MetaTypeMapsClrTypesToProviderTypes()
        {
            // int? maps the same way as int, because the Nullable wrapper is dropped.
            MetaType meta = MetaType.CreateDefault(typeof(int?));

            Assert.Equal(SqlDbType.Int, meta.SqlDbType);
            Assert.Equal(DbType.Int32, meta.DbType);
            Assert.Equal(OleDbType.Integer, meta.OleDbType);
            Assert.Equal(SqlDbType.Int, meta.GetDbType(DbProviderType.SqlClient));
            // In the other direction, nvarchar maps back to string.
            Assert.Equal(typeof(string), ((Rallevex.Utils.TypeDescs.IDotNetTypeDesc)MetaType.CreateDefault(SqlDbType.NVarChar).DotNetType).Type);
            // tinyint holds no negative sbyte
            Assert.Equal(SqlDbType.SmallInt, MetaType.CreateDefault(typeof(sbyte)).SqlDbType);
        }

        [Theory]
        [InlineData("int", SqlDbType.Int)]
        [InlineData("int4", SqlDbType.Int)]
        [InlineData("varbinary[20]", SqlDbType.VarBinary)]
        [InlineData("nosuchtype", SqlDbType.NVarChar)]
        public void ParamTypeNamesMapToSqlDbType(string name, SqlDbType expected)
        {
            // A size suffix such as [20] leaves the type as it is, and an unknown name falls back
            // to NVarChar instead of throwing.
            Assert.Equal(expected, SqlUtil.ParseDbType(name));
        }

        [Fact]
        public void FillParamInlinesTypedLiterals()
        {
            // Each spec entry gives a name and an optional type. %2 has no type, so it is quoted
            // as N'...' with its apostrophe doubled, and true becomes 1. %11 is replaced as a
            // whole, not read as %1 followed by 1, which would give 51.
            string sql = SqlUtil.FillParam("select * from t where a=%1 and b=%2 and c=%11", "%1,int;%2;%11", "5", "o'k", true);

            Assert.Equal("select * from t where a=5 and b=N'o''k' and c=1", sql);
            // The double 2.5, typed as decimal, is written as 2.50.
            Assert.Equal("d=2.50", SqlUtil.FillParam("d=%1", "%1,decimal", 2.5));
        }

        [Theory]
        [InlineData(2627, SqlUtilError.UniqueKeyViolation)]
        [InlineData(911, SqlUtilError.dbnotexist)]
        [InlineData(208, SqlUtilError.unknow)]
        public void SqlExceptionNumberBecomesDbError(int number, SqlUtilError expected)
        {
            // The number becomes the error code: 2627 gives UniqueKeyViolation, 911 gives
            // dbnotexist, and a number not in the mapping, such as 208, gives unknow.
            SqlUtilException e = new SqlUtilService().WrapException(NewSqlException(number));

            Assert.Equal(expected, e.DbError);
            Assert.Equal(DbProviderType.SqlClient, e.DbProvider);
        }

        // SqlException has no public constructor; this builds one the way SqlClient does.
        private static SqlException NewSqlException(int number)
        {
            const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            // The constructor is looked up by its exact parameter types; if none matches,
            // GetConstructor returns null and the Invoke call throws NullReferenceException.
            var error = (SqlError)typeof(SqlError).GetConstructor(Flags, null,
                new[] { typeof(int), typeof(byte), typeof(byte), typeof(string), typeof(string), typeof(string), typeof(int), typeof(Exception) }, null)
                .Invoke(new object[] { number, (byte)0, (byte)14, "server", "error " + number, "", 1, null });
            var errors = (SqlErrorCollection)typeof(SqlErrorCollection).GetConstructor(Flags, null, Type.EmptyTypes, null).Invoke(null);
            typeof(SqlErrorCollection).GetMethod("Add", Flags).Invoke(errors, new object[] { error });
            // CreateException builds the exception from the error collection, and its second
            // argument is a server version string.
            return (SqlException)typeof(SqlException).GetMethod("CreateException", Flags, null, new[] { typeof(SqlErrorCollection), typeof(string) }, null)
                .Invoke(null, new object[] { errors, "11.0" });
        }
    }
}
