/*
 * Event arguments that carry one data row as an OrderedDictionary. The column-computing variant
 * also lets a handler hand back a computed value through Result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    public abstract class DataRowEventArgs:EventArgs
    {
        private readonly OrderedDictionary m_dataRow;

        protected DataRowEventArgs(OrderedDictionary dataRow)
        {
            m_dataRow = dataRow;
        }

        public OrderedDictionary DataRow
        {
            get { return m_dataRow; }
        }
    }

    //IUDataImporter导入到数据库中时计算列的参数EventArgs
    //导入时导的列都是来自excel中的列，我们将excel中的列称为导入列，
    //数据库中的列称为数据库列
    public class ColumnComputingEventArgs:DataRowEventArgs
    {
        private object m_result;

        public ColumnComputingEventArgs(OrderedDictionary dataRow):base(dataRow)
        {
            // Result starts as DBNull.Value, so a handler that never sets it yields a database
            // null rather than a .NET null.
            m_result = DBNull.Value;
        }

        public object Result
        {
            get { return m_result; }
            set { m_result = value; }
        }
    }
}
