/*
 * Builds database dictionary definitions from domain object classes. Each class goes to the first
 * registered driver whose Suitable accepts it: DqlViewDriver turns classes carrying a view
 * definition into ViewDefs, and TableDriver turns all other classes into TableDefs. TableParser
 * reads fields into columns, keys and defaults, then reads class-level index attributes, then
 * decides whether the primary key is clustered. ViewParser compiles the DQL view definition into a
 * SQL Server "create view" statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.Contracts;
using System.Linq;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Dql;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
using DBIA2 = Rallevex.EnterpriseServices.DomainObjects2.DBIndexAttribute;
using DBICA2 = Rallevex.EnterpriseServices.DomainObjects2.DBIndexIncludeAttribute;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 从DomainObject领域对象解析出数据库字典信息
    /// </summary>
    public static class DomainObjectParser
    {
        /// <summary>
        /// RegisterDriver inserts at the front, so registering TableDriver first and DqlViewDriver
        /// second makes DqlViewDriver be asked first.
        /// </summary>
        static DomainObjectParser()
        {
            mDrivers = new List<IDomainObjectParserDriver>(3);
            RegisterDriver(new TableDriver());
            RegisterDriver(new DqlViewDriver());
        }

        private static readonly List<IDomainObjectParserDriver> mDrivers;

        /// <summary>
        /// 根据数据库Model层元素对象解析成数据库表
        /// </summary>
        /// <param name="dmoClass"></param>
        /// <returns>数据库表</returns>
        public static TableDef Parse(Type dmoClass)
        {
            // Goes straight to TableParser without asking any driver, so a view class also yields
            // a TableDef here.
            return new TableParser(dmoClass).Parse();
        }

        /// <summary>
        /// 根据数据库Model层元素对象解析成数据库表, 和相关对象
        /// </summary>
        /// <param name="dmos"></param>
        /// <returns>数据库元素</returns>
        public static Dictionary Parse(IEnumerable<Type> dmos)
        {
            var dict = new Dictionary();
            foreach (var dmoClass in dmos)
            {
                // TableDriver is always registered and accepts every type, so a matching driver is
                // always found.
                GetSuitableDriver(dmoClass).Parse(dict, dmoClass);
            }
            return dict;
        }

        internal static DefaultDef CreateDefaultDef(TableDef tbl, ColumnDef col, object value)
        {
            // For table "Orders" and column "Status", the default constraint is named
            // "DF_Orders_Status".
            string name = GetDbObjectName("DF_", tbl, col);
            return new DefaultDef(name, value);
        }

        internal static string GetDbObjectName(string prefix, TableDef tbl, ColumnDef col) { return prefix + tbl.PhyName + "_" + col.PhyName; }

        /// <summary>
        /// Later registrations take priority over earlier ones, including over the two built-in
        /// drivers.
        /// </summary>
        public static void RegisterDriver(IDomainObjectParserDriver driver) { mDrivers.Insert(0, driver); }

        #region 私有
        private static IDomainObjectParserDriver GetSuitableDriver(Type dmoClass)
        {
            return mDrivers.First(x => x.Suitable(dmoClass));
        }

        #region 内嵌类
        private sealed class TableDriver : IDomainObjectParserDriver
        {
            public bool Suitable(Type dmoClass)
            {
                // Catch-all driver: it stays last in the list and takes any class no other driver
                // accepted.
                return true;
            }

            public void Parse(Dictionary dictionary, Type dmoClass)
            {
                var tbl = new TableParser(dmoClass).Parse();
                dictionary.Tables.Add(tbl);
            }
        }

        private sealed class DqlViewDriver : IDomainObjectParserDriver
        {
            public bool Suitable(Type dmoClass)
            {
                return ViewParser.IsDmoView(dmoClass);
            }

            public void Parse(Dictionary dictionary, Type dmoClass)
            {
                var view = new ViewParser(dmoClass).Parse();
                dictionary.Views.Add(view);
            }
        }

        private sealed class TableParser
        {
            private readonly TableDef mTable;
            private readonly DmoInfo mDmoInfo;
            private readonly Type mDmoClass;

            /// <summary>
            /// The table is named after the class's mapped database object, which DmoInfo resolves.
            /// </summary>
            public TableParser(Type dmoClass)
            {
                mDmoClass = dmoClass;
                mDmoInfo = DmoInfo.Get(dmoClass);
                mTable = new TableDef(mDmoInfo.MappedDBObject);
            }

            /// <summary>
            /// The order matters. The primary key is formed while fields are parsed, and indexes
            /// must exist before include and type attributes look them up by name. The clustered
            /// check needs index types already set.
            /// </summary>
            public TableDef Parse()
            {
                ParseFields();
                ParseDBIndexAttributes();
                AdjustPrimaryKeyClustered();
                return mTable;
            }

            private void AdjustPrimaryKeyClustered()
            {
                if (mTable.PrimaryKey != null)
                {
                    // The primary key is clustered only when no index is declared Clustered. For
                    // example, a DBIndexType attribute marking IX_A as Clustered leaves the key
                    // nonclustered.
                    mTable.PrimaryKey.Clustered = !HasClusteredIndex();
                }
            }

            private bool HasClusteredIndex()
            {
                return mTable.Indexes.Any(x => x.IndexType == IndexType.Clustered);
            }

            private void ParseDBIndexAttributes()
            {
                // ParseDBIndex creates the indexes. The include and type steps then use the
                // indexer, which throws for an index name no DBIndex attribute declared.
                ParseDBIndex();
                ParseDBIndexInclude();
                ParseDBIndexType();
            }

            private void ParseDBIndexType()
            {
                // Reads only one DBIndexTypeAttribute, and only from the class itself, because
                // inherit is false.
                var attr = (DBIndexTypeAttribute)Attribute.GetCustomAttribute(mDmoClass, typeof(DBIndexTypeAttribute), false);
                if (attr != null)
                {
                    mTable.Indexes[attr.IndexName].IndexType = attr.Type;
                }
            }

            private void ParseFields() { mDmoInfo.Fields.EForEach(Parse); }

            private void ParseDBIndexInclude()
            {
                foreach (var attr in GetDBIndexInclueAttributes())
                {
                    var index = mTable.Indexes[attr.IndexName];
                    // Include entries name properties. Each is turned into its column name through
                    // the field with that property name.
                    index.Includes.AddRange(attr.Props.Select<string, string>(GetColumnName));
                }
            }

            private IEnumerable<DBICA2> GetDBIndexInclueAttributes() { return GetDmoClassAttributes<DBICA2>(); }

            private void ParseDBIndex()
            {
                // Sorting by Order within each name adds a composite index's columns in their
                // declared sequence, whatever order reflection returns the attributes in.
                var attrs = GetDBIndexAttributes().OrderBy(attr => attr.IndexName).ThenBy(attr => attr.Order); // 索引名可以相同，只要列名不同 
                foreach (var attr in attrs)
                {
                    var index = GetOrCreateIndex(attr);
                    string col = GetColumnName(attr.Prop);
                    var indexCol = new IndexColumnDef(col, attr.IsDesc);
                    index.Columns.Add(indexCol);
                }
            }

            private IEnumerable<DBIA2> GetDBIndexAttributes() { return GetDmoClassAttributes<DBIA2>(); }

            /// <summary>
            /// Inherit is false, so attributes declared on base classes are ignored.
            /// </summary>
            private IEnumerable<T> GetDmoClassAttributes<T>() where T : Attribute { return (T[])Attribute.GetCustomAttributes(mDmoClass, typeof(T), false); }

            private string GetColumnName(string propName) { return GetColumnName(mDmoInfo.Fields[propName]); }

            private IndexDef GetOrCreateIndex(DBIA2 attr)
            {
                string indexName = attr.IndexName;
                IndexDef index;
                // The first attribute for a name creates the index as Normal. ParseDBIndexType may
                // change its type afterwards.
                if (!mTable.Indexes.TryGetValue(indexName, out index))
                {
                    index = new IndexDef(IndexType.Normal, indexName, mTable.PhyName);
                    mTable.Indexes.Add(index);
                }
                return index;
            }

            private void ParseKey(IDmoFieldInfo field, ColumnDef col)
            {
                // A flag test, so any kind that includes IsKey puts the column in the primary key
                // and makes it non-nullable.
                if ((field.Kind & DmoFieldKind.IsKey) == DmoFieldKind.IsKey)
                {
                    AddKeyColumn(col.PhyName);
                    col.AllowNull = false;
                }
                // An equality test, unlike the key test above: only a kind exactly equal to
                // identitykey marks the column as identity.
                col.IsIdentity = field.Kind == DmoFieldKind.identitykey;
            }

            private void AddKeyColumn(string keyColumn) { mTable.CreateOrAddPrimarKey(keyColumn, null, true); }

            private void AddColumn(ColumnDef col)
            {
                // Names are compared case-insensitively by the collection, so the first column
                // with a given physical name is kept.
                if (mTable.Columns.Contains(col.PhyName) == false)
                    mTable.Columns.Add(col);
            }

            private void Parse(IDmoFieldInfo field)
            {
                // Fields flagged NoColumn produce no column, no key and no default.
                if ((field.ActionFlags & DmoFieldActionFlags.NoColumn) != 0) { return; }
                // The steps run in a fixed order. The DBColumn attribute merge comes after the
                // DateTime and lookup adjustments, and the row-version and key steps come after
                // the merge, so their AllowNull=false and defaults are applied last.
                var col = new ColumnDef(GetColumnName(field), field.TypeConverter.GetDBType());
                AddColumn(col);
                AdjustDateTime(col);
                AdjustLookupValue(field, col);
                AdjustByDbColumn(field, col);
                AdjustRowVersion(field, col);
                ParseKey(field, col);
            }

            private void AdjustLookupValue(IDmoFieldInfo field, ColumnDef col)
            {
                if (field.FieldType == TypeDesc.Get(typeof(LookupValue)))
                {
                    // LookupValue columns get a default of 0, in a constraint named through
                    // CreateDefaultDef.
                    col.Default = CreateDefaultDef(mTable, col, 0);
                }
            }

            private static void AdjustDateTime(ColumnDef col)
            {
                if (col.Meta.DotNetType.Kind == TypeKind.DateTime)
                {
                    // Every DateTime column is stored as SQL Server smalldatetime, which has
                    // minute precision and a narrower date range than datetime.
                    col.Meta.SqlDbType = SqlDbType.SmallDateTime;
                }
            }

            private void AdjustRowVersion(IDmoFieldInfo field, ColumnDef col)
            {
                if (IsRowVersionField(field))
                {
                    col.AllowNull = false;
                    // Row-version columns are made non-nullable and start at 0 through a named
                    // default constraint.
                    col.Default = CreateDefaultDef(mTable, col, 0);
                }
            }

            private static bool IsRowVersionField(IDmoFieldInfo field) { return field.Kind == DmoFieldKind.rowVersion; }

            private void AdjustByDbColumn(IDmoFieldInfo field, ColumnDef col)
            {
                DBColumnAttributeBase attr = field.GetDbColumn();
                if (attr != null)
                {
                    attr.Merge(mTable, col);
                }
            }

            /// <summary>
            /// The field's SQL expression is built with an empty join manager and empty aliases.
            /// GetColumnName takes only its column name from it.
            /// </summary>
            private static ColumnRef GetColumnRef(IDmoFieldInfo field) { return field.FieldSqlCreator.BuildExpression(JoinManager.Empty, JoinAlias.Empty, JoinAlias.Empty); }

            private static string GetColumnName(IDmoFieldInfo field) { return GetColumnRef(field).Column; }
        }

        private sealed class ViewParser
        {
            private readonly Type mDmoClass;
            public ViewParser(Type dmoClass) { mDmoClass = dmoClass; }

            public ViewDef Parse()
            {
                // Only reached through DqlViewDriver, which has already checked that this
                // attribute and its Definition are present.
                var attr = GetMapToViewAttribute(mDmoClass);
                // The view name comes from the attribute, resolved against the class's type
                // description.
                string viewName = attr.GetMappedDBObject(TypeDesc.Get(mDmoClass));
                string viewDef = GenViewDefinition(attr, viewName);
                return new ViewDef(viewName, viewDef);
            }

            /// <summary>
            /// For view "V_Orders" this yields "create view [V_Orders] as " followed by the
            /// compiled SQL.
            /// </summary>
            private static string GenViewDefinition(MapToViewAttribute attr, string viewName) { return "create view [" + viewName + "] as " + CompileDql(attr.Definition); }

            private static string CompileDql(string dql)
            {
                IStatement statement = DqlCompiler.Parse(dql);
                var dqlContext = new DqlContext();
                var query = statement.Build(dqlContext);
                // Always compiled for SQL Server. A view takes no parameters: each value is written
                // into the text, the last first so that @P1 does not match the start of @P10.
                var result = query.NewBuild(DbProviderType.SqlClient, DbmsType.SqlServer);
                string sql = result.Sql;
                foreach (IDbDataParameter parameter in result.Parameters.Reverse())
                    sql = sql.Replace(parameter.ParameterName, new ConstValueDom(parameter.Value).GetSqlString());
                return sql;
            }

            private static MapToViewAttribute GetMapToViewAttribute(Type dmoClass)
            {
                return ((MapToViewAttribute)Attribute.GetCustomAttribute(dmoClass, typeof(MapToViewAttribute), false));
            }

            public static bool IsDmoView(Type dmoClass)
            {
                var attr = GetMapToViewAttribute(dmoClass);
                // A class counts as a view only when it has MapToViewAttribute and that attribute
                // carries a DQL Definition.
                return attr != null && attr.Definition != null;
            }

        }

        #endregion

        #endregion
    }
}
