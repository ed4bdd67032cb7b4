/*
 * Supplies one destination column's value for a transferred row. It reads the named source column
 * from the row dictionary and converts that value to the destination column's .NET type. Null and
 * DBNull both become DBNull, and a format, cast or overflow failure is raised as
 * InValidValueException.
 */
using System;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains
{
	public class MappedColumn : TransferColumn
	{
		readonly ColumnDef mDestCol;
		readonly string m_sourceColumn;
		
		public MappedColumn(ColumnDef destCol, string sourceColumn)
			: base(destCol.PhyName)
		{
			PCheck.IsNotNullA(destCol, "destCol");
			mDestCol = destCol;
			m_sourceColumn = sourceColumn;
		}
		
		public string SourceColumn {
			get { return m_sourceColumn;}
		}

		#region implementation TransferColumn
		public override object GetValue(OrderedDictionary rowData)
		{
			PCheck.IsNotNullA(rowData, "rowData");
			
			// The OrderedDictionary key indexer returns null for a key it lacks, so a missing
			// source column also yields DBNull.
			object val = rowData[this.SourceColumn];
			if (val == DBNull.Value || val == null)
				return DBNull.Value;
			try
			{
				return Converter.ChangeType(val, mDestCol.Meta.DotNetType);
			}
			catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
			{
				// A value that cannot be converted rejects its row like any other invalid value.
				throw new InValidValueException(ex.Message, ex);
			}
		}
		#endregion
	}
}
