/*
 * Reads database structure through an ISqlUtil, either as a full Dictionary or as only the tables
 * or only the views, each returned as a NamePairCollection. It also carries IMultiDbEnabled.
 */
using System.Collections.Generic;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataDictionary {
    public interface IDictionaryParser : IMultiDbEnabled {
        /// <summary>
        /// 分析数据库连接，返回 Dictionary
        /// </summary>
        Dictionary Parse(ISqlUtil sqlUtil);

        NamePairCollection<TableDef> ParseTables(ISqlUtil sqlUtil);

        NamePairCollection<ViewDef> ParseViews(ISqlUtil sqlUtil);
    }

}
