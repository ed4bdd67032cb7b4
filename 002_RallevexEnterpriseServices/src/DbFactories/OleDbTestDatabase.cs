/*
 * Provides a throwaway Jet OleDb test database for Excel or dBase: the constructor creates a
 * temporary store and a matching connection string, CreateSqlUtil reaches it through OleDbSqlUtil,
 * and Dispose deletes the store. Excel uses a single .xls file path, dBase a temporary folder
 * whose files act as tables. Any other DBMS is rejected in the constructor.
 */
namespace Rallevex.EnterpriseServices.DbFactories
{
    using Rallevex.Utils;
    using Rallevex.Utils.Data;
    using Rallevex.Utils.IO;
    using System;
    using System.IO;

    internal sealed class OleDbTestDatabase : ITestDatabase
    {
        private readonly DbmsType mDbms;
        private readonly string mConnectionString;
        private readonly string mDbFile;

        public OleDbTestDatabase(DbmsType dbms)
        {
            mDbms = dbms;
            switch (dbms)
            {
                case DbmsType.Excel8Linux:
                    mDbFile = CreateExcel();
                    mConnectionString = CreateExcelConnectionString(mDbFile);
                    break;
                case DbmsType.DBase:
                    mDbFile = CreateDBase();
                    mConnectionString = CreateDBaseConnectionString(mDbFile);
                    break;
                default:
                    throw new RallevexLibException("OleDbTestDatabase only support excel and dBase");
            }
        }

        private static string CreateDBase()
        {
            // System.Data.OleDb driver regards the file in the folder as a table,
            // and the folder as a database
            // so we must create a new folder
            return FileUtil.CreateTempDirectory();
        }

        /// <summary>
        /// The folder, not a file, is the data source; the dBASE IV extended property selects the
        /// format.
        /// </summary>
        private static string CreateDBaseConnectionString(string dbFolder)
        {
            return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=dBASE IV;User ID=Admin;Password=;", dbFolder);
        }

        private static string CreateExcelConnectionString(string dbFile)
        {
            // HDR=Yes makes the first sheet row the column names; the quotes keep both extended
            // properties together as one value.
            return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=Yes\";", dbFile);
        }

        /// <summary>
        /// A temp path ending in .xls is obtained, then the file there is deleted, so only the path
        /// is handed on.
        /// </summary>
        private static string CreateExcel()
        {
            string tempFile = FileUtil.GetTempFile(Path.GetTempPath(), "testdb", ".xls");
            FS.DeleteFile(tempFile);
            return tempFile;
        }
        /// <summary>
        /// Removal mirrors the constructor's choice: a file for Excel, a folder for dBase.
        /// </summary>
        public void Dispose()
        {
            switch (mDbms)
            {
                case DbmsType.Excel8Linux:
                    FileUtil.SafeDelete(mDbFile);
                    break;
                case DbmsType.DBase:
                    FileUtil.SafeDeleteDirectory(mDbFile);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(mDbms.ToString());
            }
        }
        public DbProviderType DbProvider
        {
            get
            {
                return DbProviderType.OleDb;
            }
        }

        public DbmsType DBMS
        {
            get
            {
                return mDbms;
            }
        }

        /// <summary>
        /// Each call returns a new OleDbSqlUtil on the same connection string.
        /// </summary>
        public Rallevex.Utils.Data.ISqlUtil CreateSqlUtil()
        {
            return new OleDbSqlUtil(mConnectionString);
        }

        public string ConnectionString
        {
            get
            {
                return mConnectionString;
            }
        }
    }
}
