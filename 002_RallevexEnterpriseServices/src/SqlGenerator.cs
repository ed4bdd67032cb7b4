/*
 * Extension methods that produce CREATE and ALTER table SQL for a TableDef. Each call looks up the
 * factory for the given provider with DbmsType.UnDefine, creates a fresh ISqlGenerator and returns
 * its text unchanged.
 */
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices
{
	internal static class SqlGenerator
	{
		public static string GenCreateTable(this TableDef table, Rallevex.Utils.Data.IMultiDbEnabled multiDb)
		{
			ISqlGenerator gener = DbFactory.GetFactory(multiDb.DbProvider,Rallevex.Utils.Data.DbmsType.UnDefine).CreateSqlGenerator();
			return gener.GenCreateTable(table);
		}

		public static string GenAlterTable(this TableDef dbTable, TableDef expectTable, Rallevex.Utils.Data.IMultiDbEnabled multiDb)
		{
			ISqlGenerator gener = DbFactory.GetFactory(multiDb.DbProvider,Rallevex.Utils.Data.DbmsType.UnDefine).CreateSqlGenerator();
			return gener.GenAlterTable(dbTable, expectTable);
		}
	}
}
