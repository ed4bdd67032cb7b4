/*
 * Base for parsers that read a Dictionary through an ISqlUtil. Parse calls ParseTables and then
 * ParseViews, and wraps both results in a Dictionary. Subclasses name their provider and DBMS and
 * override the two virtual methods for their database. Without an override, each method returns an
 * empty collection.
 */
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 数据库字典解析器
    /// </summary>
    public abstract class DictionaryParser : IDictionaryParser, IMultiDbEnabled
    {
        /// <summary>
        /// 数据提供程序
        /// </summary>
        public abstract DbProviderType DbProvider { get; }

        #region IDictionaryParser 成员
        /// <summary>
        /// DBMS
        /// </summary>
        public abstract DbmsType DBMS { get; }

        /// <summary>
        /// 解析数据库字典
        /// </summary>
        /// <param name="sqlUtil"></param>
        /// <returns></returns>
        public Dictionary Parse(ISqlUtil sqlUtil)
        {
            // Tables are always read before views, both through the same ISqlUtil.
            NamePairCollection<TableDef> tables = ParseTables(sqlUtil);
            NamePairCollection<ViewDef> views = ParseViews(sqlUtil);
            return new Dictionary(tables, views);
        }

        /// <summary>
        /// 数据库表解析器
        /// </summary>
        /// <param name="sqlUtil"></param>
        /// <returns></returns>
        public virtual NamePairCollection<TableDef> ParseTables(ISqlUtil sqlUtil)
        {
            // Default for a subclass that reads no tables: an empty collection, so Parse still
            // returns a valid Dictionary.
            return new NamePairCollection<TableDef>();
        }

        /// <summary>
        /// 数据库视图解析器
        /// </summary>
        /// <param name="sqlUtil"></param>
        /// <returns></returns>
        public virtual NamePairCollection<ViewDef> ParseViews(ISqlUtil sqlUtil)
        {
            // Same as ParseTables: empty unless overridden.
            return new NamePairCollection<ViewDef>();
        }
        #endregion
    }
}
