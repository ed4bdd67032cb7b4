/*
 * Index definitions for the data dictionary. IndexDef names an index on a database object and
 * holds its key columns, each with a sort direction, plus a list of included column names. Key
 * columns are keyed by name ignoring case, so adding the same column twice in any casing throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 索引的列定义
    /// </summary>
    public sealed class IndexColumnDef
    {
        private readonly string mColName;
        private readonly bool mIsDesc;

        /// <summary>
        /// The column sorts ascending unless desc is true.
        /// </summary>
        public IndexColumnDef(string colName, bool desc = false)
        {
            mColName = colName;
            mIsDesc = desc;
        }

        public string ColName
        {
            get { return mColName; }
        }

        public bool IsDesc
        {
            get { return mIsDesc; }
        }
    }

    public sealed class IndexColumnDefCollection : KeyedCollection<string, IndexColumnDef>
    {
        public IndexColumnDefCollection()
            : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        protected override string GetKeyForItem(IndexColumnDef item)
        {
            return item.ColName;
        }
    }

    public sealed class IndexDef : NamePair
    {
        private readonly string mDBObject;
        private readonly IndexColumnDefCollection mColumns = new IndexColumnDefCollection();
        private readonly List<string> mIncludes = new List<string>();

        public IndexDef(IndexType indexType, string name, string dbObject)
            : base(name)
        {
            this.IndexType = indexType;
            mDBObject = dbObject;
        }

        /// <summary>
        /// Shortcut for a one-column index; more columns can still be added through Columns.
        /// </summary>
        public IndexDef(IndexType indexType, string name, string dbObject, string column, bool isDesc = false)
            : this(indexType, name, dbObject)
        {
            Columns.Add(new IndexColumnDef(column, isDesc));
        }

        /// <summary>
        /// Unlike the name, the object and the collections, the index type can be changed after
        /// construction.
        /// </summary>
        public IndexType IndexType { get; set; }

        public string DBObject
        {
            get { return mDBObject; }
        }

        public IndexColumnDefCollection Columns
        {
            get { return mColumns; }
        }

        /// <summary>
        /// The list itself is returned, with no duplicate check, unlike Columns.
        /// </summary>
        public List<string> Includes
        {
            get { return mIncludes; }
        }
    }
}
