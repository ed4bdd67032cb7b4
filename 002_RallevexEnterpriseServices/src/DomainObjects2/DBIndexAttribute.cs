/*
 * Class-level attributes that describe database indexes for a domain class; the three attributes
 * are linked to each other only by matching IndexName strings. Each DBIndexAttribute contributes
 * one key property to the named index. Several can share a name and are placed by Order and marked
 * ascending or descending. DBIndexIncludeAttribute lists extra properties for a named index, and
 * DBIndexTypeAttribute sets an index type. None of them is inherited by subclasses.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// 数据库从表的索引
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class DBIndexAttribute : System.Attribute {
        private readonly string mProp;
        private readonly string mIndexName;
        private readonly bool mIsDesc;
        private readonly int mOrder;

        /// <summary>
        /// 数据库从表的索引
        /// </summary>
        /// <param name="prop">属性名，可多层，如Purchase.Code</param>
        /// <param name="isDesc">是否倒序</param>
        /// <param name="order">排序位置，从小到大</param>
        public DBIndexAttribute(string indexName, string prop, bool isDesc, int order) {
            mProp = prop;
            mIndexName = indexName;
            mIsDesc = isDesc;
            mOrder = order;
        }

        public int Order {
            get { return mOrder; }
        }

        public bool IsDesc {
            get {
                return mIsDesc;
            }
        }

        public string IndexName {
            get {
                return mIndexName;
            }
        }

        public string Prop {
            get {
                return mProp;
            }
        }
    }

    /// <summary>
    /// AllowMultiple lets one class name included properties for several indexes, one attribute per
    /// index name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class DBIndexIncludeAttribute : System.Attribute {
        private readonly string mIndexName;
        private readonly string[] mProps;

        /// <summary>
        /// With no props given, mProps is an empty array, not null.
        /// </summary>
        public DBIndexIncludeAttribute(string indexName, params string[] props) {
            mIndexName = indexName;
            mProps = props;
        }

        public System.Collections.Generic.IEnumerable<string> Props {
            get { return mProps; }
        }

        public string IndexName {
            get {
                return mIndexName;
            }
        }
    }

    /// <summary>
    /// AllowMultiple is left at its default of false, so a class can carry only one of these, and
    /// only one of its indexes can have its type set this way.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DBIndexTypeAttribute : System.Attribute
    {
        private readonly string mIndexName;
        private readonly Rallevex.EnterpriseServices.DataDictionary.IndexType mType;

        public DBIndexTypeAttribute(string indexName, Rallevex.EnterpriseServices.DataDictionary.IndexType type)
        {
            mIndexName = indexName;
            mType = type;
        }

        public Rallevex.EnterpriseServices.DataDictionary.IndexType Type
        {
            get
            {
                return mType;
            }
        }

        public string IndexName
        {
            get
            {
                return mIndexName;
            }
        }
    }
}
