/*
 * Answers SQL Server DDL requests by handing each one to a newly built generator: GenCreateTable
 * uses SqlCreateTableGenerator and GenAlterTable uses SqlAlterTableGenerator, each returning the
 * text from its Gen. A fresh generator per call keeps statements from earlier calls out of the
 * result, because each generator appends to its own buffer.
 */
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DbFactories {
    /// <summary>
    /// SqlClient 平台的 Sql 语句生成
    /// </summary>
    internal sealed class SqlClientSqlGenerator : ISqlGenerator, IMultiDbEnabled {
        /// <summary>
        /// Fixed values that tie this generator to the SqlClient provider and SQL Server.
        /// </summary>
        public DbProviderType DbProvider { get { return DbProviderType.SqlClient; } }
        public DbmsType DBMS { get { return DbmsType.SqlServer; } }

        /// <summary>
        /// 返回创建表结构的DDL方法，输入表对象新建出数据库对应表的DDL语句
        /// </summary>
        /// <param name="table">要生成建立数据库表结构的表对象</param>
        /// <returns>将要在数据库执行的创建表结构的DDL语句</returns>
        public string GenCreateTable(TableDef table) {
            var gen = new SqlCreateTableGenerator(table);
            return gen.Gen();
        }

        /// <summary>
        /// 返回修复表结构的方法，输入两个表对象对应的表结构，将产生的不同转换为DDL语句反映在数据库中
        /// </summary>
        /// <param name="dbTable">数据库中旧表结构的表对象</param>
        /// <param name="expectTable">程序中新表结构的表对象</param>
        /// <returns>将要在数据库上执行的更新表结构的DDL语句</returns>
        public string GenAlterTable(TableDef dbTable, TableDef expectTable) {
            var gen = new SqlAlterTableGenerator(dbTable, expectTable);
            return gen.Gen();
        }
    }
}
