/*
 * Produces SQL text from DataDictionary table definitions for a target database. It can produce a
 * full create script, or an alter script from the pair dbTable and expectTable.
 */
namespace Rallevex.EnterpriseServices {
    public interface ISqlGenerator : Rallevex.Utils.Data.IMultiDbEnabled {
        /// <summary>
        /// 生成创建表的删除、创建语句，以及数据和索引
        /// </summary>
        string GenCreateTable(Rallevex.EnterpriseServices.DataDictionary.TableDef table);

        string GenAlterTable(Rallevex.EnterpriseServices.DataDictionary.TableDef dbTable,
            Rallevex.EnterpriseServices.DataDictionary.TableDef expectTable);
    }
}
