/*
 * Models an SQL UPDATE. UpdateDom holds a target table, an UpdateColumnCollection of
 * column=expression pairs, a lazily created FromDom and a WhereDom, and Build writes them in that
 * order into a BuildContext. Values added as plain objects become ConstExpression nodes, while
 * ISqlDom arguments are written as given.
 */
using System;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
	/// <summary>
	/// UpdateColumn
	/// </summary>
    [Serializable]
	public class UpdateColumn : ISqlDom
	{
	    #region ISqlDom Members
		private readonly ColumnRef mColumn;
		private readonly ISqlDom mExpression;
		public UpdateColumn(ColumnRef column, ISqlDom expression)
		{
			mColumn = column;
			mExpression = expression;
		}

		/// <summary>
		/// 转换成字符串
		/// </summary>
		/// <param name="context">构造器上下文</param>
		public BuildStates Build(BuildContext context)
		{
			// Writes the column name through AppendDBObject, then "=", then the expression through
			// SqlDomUtil.BuildInnerSqlDom, giving for example Name=<expression text>.
			context.AppendDBObject(Column.Column);
			context.Append("=");

            SqlDomUtil.BuildInnerSqlDom(context, this.Expression);

			return BuildStates.None;
		}

		#endregion

		public ColumnRef Column
		{
			get
			{
				return mColumn;
			}
		}

		public ISqlDom Expression
		{
			get
			{
				return mExpression;
			}
		}
	}

	/// <summary>
	/// UpdateColumnCollection
	/// </summary>
    [Serializable]
    public class UpdateColumnCollection : SqlDomCollection<UpdateColumn>
	{
		/// <summary>
		/// Pairs are joined with ", " when the collection builds.
		/// </summary>
		public UpdateColumnCollection() : base(", ", 100)
		{
		}


		public void Add(string column, object value)
		{
			this.Add(new ColumnRef(column), value);
		}

		/// <summary>
		/// Plain values are wrapped in ConstExpression, so null renders as NULL and anything else
		/// as a new variable. An argument statically typed as ISqlDom binds to the ISqlDom
		/// overloads instead, because C# picks the more specific parameter type.
		/// </summary>
		public void Add(ColumnRef column, object value)
		{
			base.Add(new UpdateColumn(column, new ConstExpression(value)));
		}

		public void Add(string column, ISqlDom expression)
		{
			this.Add(new ColumnRef(column), expression);
		}

		public void Add(ColumnRef column, ISqlDom expression)
		{
			base.Add(new UpdateColumn(column, expression));
		}
	}


	/// <summary>
	/// UpdateDom UPDATE语句
	/// </summary>
    [Serializable]
	public class UpdateDom : ISqlDom
	{
		private string mTable;
        private FromDom mFrom;
		private readonly UpdateColumnCollection mColumns = new UpdateColumnCollection();
		private WhereDom mWhere = new WhereDom();

		/// <summary>
		/// 创建更新操作
		/// </summary>
		public UpdateDom(string table)
		{
			mTable = table;
		}

		/// <summary>
		/// 表名
		/// </summary>
		public string Table
		{
			get
			{
				return mTable;
			}
			set
			{
				mTable = value;
			}
		}

		/// <summary>
		/// 要更新的列
		/// </summary>
		public UpdateColumnCollection Columns
		{
			get
			{
				return mColumns;
			}
		}

        public FromDom From
        {
            get
            {
                // Build emits the FromDom whenever mFrom exists, so merely reading this property
                // adds its output to the statement.
                if (mFrom == null) mFrom = new FromDom();
                return mFrom;
            }
        }

		public WhereDom Where
		{
			get
			{
				return mWhere;
			}
			set
			{
				mWhere = value;
			}
		}

        #region ISqlDom Members

        public BuildStates Build(BuildContext context)
        {
            // The column check runs before anything is appended to the context.
            PCheck.Assert(Columns.Count > 0, "UpdateDom.Columns集合不允许为空");

            context.Append("UPDATE ");
            context.AppendDBObject(this.Table);
            context.Append(" SET ");
            this.Columns.Build(context);

			if (mFrom != null)
			{
				context.Append(" ");
				mFrom.Build(context);
			}

            // WHERE is written only when it holds conditions, so an empty Where produces an UPDATE
            // of every row.
            if (Where.Conditions.Count > 0)
            {
                context.Append(" ");
                Where.Build(context);
            }
            return BuildStates.None;
		}

		#endregion
	}
}
