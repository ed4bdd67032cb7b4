/*
 * Holds the parsed contents of a database dictionary: tables and views, each kept in a
 * NamePairCollection keyed by physical name. Parsers build an instance and fill or hand in these
 * collections. ToPPrintable exposes both as lists.
 */
using System.Collections.Generic;
using System.Linq;
using Rallevex.Json;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 自定义数据库元素
    /// </summary>
    public class Dictionary : IPPrintable
    {
        private readonly NamePairCollection<TableDef> mTables;
        private readonly NamePairCollection<ViewDef> mViews;

        public Dictionary()
            :this(new NamePairCollection<TableDef>(), new NamePairCollection<ViewDef>())
        {
        }

        /// <summary>
        /// Keeps the given collections as they are rather than copying them. DictionaryParser.Parse
        /// uses this to wrap its results.
        /// </summary>
        internal Dictionary(NamePairCollection<TableDef> tables, NamePairCollection<ViewDef> views)
        {
            mTables = tables;
            mViews = views;
        }

        /// <summary>
        /// 表的字典(字典的元素是TableDef类)
        /// </summary>
        public NamePairCollection<TableDef> Tables { get { return mTables; } }

        /// <summary>
        /// 视图的字典(字典的元素是ViewDef类)
        /// </summary>
        public NamePairCollection<ViewDef> Views { get { return mViews; } }

        #region IPPrintable 成员
        object IPPrintable.ToPPrintable()
        {
            // Yields a two-entry map whose lists snapshot the current tables and views in
            // collection order.
            return new Dictionary<string, object>(2) { {"tables", Tables.ToList()}, {"views", Views.ToList()} };
        }
        #endregion
    }
}
