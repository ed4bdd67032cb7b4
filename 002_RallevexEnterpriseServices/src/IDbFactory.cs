using System.Data;

using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// Direct runs without a container, so no transactions are applied; ControlCenter keeps normal
    /// database behaviour.
    /// </summary>
    public enum DmoSettingsType
    {
        /// <summary>
        /// 不加容器的DmoSettings，应用程序不会等到任何的事务
        /// </summary>
        Direct,
        /// <summary>
        /// 使用ControlCenter的DmoSettings，正常的数据库行为将会被保证
        /// </summary>
        ControlCenter
    }

    /// <summary>
    /// 数据库操作相关工厂
    /// </summary>
    public interface IDbFactory : IMultiDbEnabled
    {
        /// <summary>
        /// 创建SqlUtil
        /// </summary>
        /// <param name="conString"></param>
        /// <returns></returns>
        Rallevex.Utils.Data.ISqlUtil CreateSqlUtil(string conString);
        /// <summary>
        /// 创建SqlUtil
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        Rallevex.Utils.Data.ISqlUtil CreateSqlUtil(IDbConnection con);
        /// <summary>
        /// 数据结构解析器
        /// </summary>
        /// <returns></returns>
        DictionaryParser CreateParser();
        /// <summary>
        /// 当前DB使用的的SQL生成类
        /// </summary>
        /// <returns></returns>
        ISqlDomProvider CreateSqlDomProvider();
        /// <summary>
        /// 测试数据库
        /// </summary>
        /// <param name="clearDB">是否清空</param>
        ITestDatabase CreateTestDatabase(bool clearDB);

        /// <summary>
        /// A DDL generator, used by SqlGenerator to produce CREATE and ALTER TABLE statements.
        /// </summary>
        ISqlGenerator CreateSqlGenerator();

        SqlFeatures SqlFeatures { get; }
    }
}
