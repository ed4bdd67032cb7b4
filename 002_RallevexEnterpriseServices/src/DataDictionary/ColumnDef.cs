/*
 * Describes one data-dictionary column: a physical and display name pair from NamePair, its
 * MetaType, optional unique and default definitions, and an identity flag. Every constructor
 * chains to the three-argument one, which fills a missing display name with the physical name and
 * a missing type with a default string MetaType.
 */
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    public class ColumnDef : NamePair
    {
        MetaType mMeta;

        UniqueDef mUnique;

        DefaultDef mDefault;

        bool mIsIdentity=false;

        public ColumnDef()
            : this(string.Empty, MetaType.CreateDefault(typeof(string)))
        { }

        public ColumnDef(string phyName)
            : this(phyName, phyName)
        { }
        public ColumnDef(string phyName, MetaType meta)
            : this(phyName, phyName, meta)
        { }
        public ColumnDef(string phyName, string displayName)
            : this(phyName, displayName, MetaType.CreateDefault(typeof(string)))
        { }
        public ColumnDef(string phyName, string displayName, MetaType meta)
            : base(phyName, displayName)
        {
            mMeta = meta;
        }
        /// <summary>
        /// Keeps no value of its own and reads and writes Meta, so Meta must be non-null first.
        /// </summary>
        public bool AllowNull
        {
            get { return Meta.AllowNull; }
            set { Meta.AllowNull = value; }
        }
        public UniqueDef Unique { get => mUnique; set => mUnique = value; }
        public DefaultDef Default { get => mDefault; set => mDefault = value; }
        public bool IsIdentity { get => mIsIdentity; set => mIsIdentity = value; }

        public MetaType Meta
        {
            get { return mMeta; }
            set { mMeta = value; }
        }
    }
}
