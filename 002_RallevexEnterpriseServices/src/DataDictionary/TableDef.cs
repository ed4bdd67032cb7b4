using System;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// A table: its columns, indexes and primary key (null when it has none).
    /// </summary>
    [Serializable]
    public sealed class TableDef : NamePair
    {
        private readonly NamePairCollection<ColumnDef> mColumns = new NamePairCollection<ColumnDef>();
        private readonly NamePairCollection<IndexDef> mIndexes = new NamePairCollection<IndexDef>();
        private PrimaryKeyDef mPrimaryKey;

        public TableDef(string phyName)
            : base(phyName, null)
        {
        }

        public NamePairCollection<ColumnDef> Columns
        {
            get { return mColumns; }
        }

        public NamePairCollection<IndexDef> Indexes
        {
            get { return mIndexes; }
        }

        public PrimaryKeyDef PrimaryKey
        {
            get { return mPrimaryKey; }
        }

        /// <summary>
        /// Adds a column to the primary key, creating the key on the first call; a null keyName
        /// names it PK_table.
        /// </summary>
        public void CreateOrAddPrimarKey(string column, string keyName, bool clustered)
        {
            if (mPrimaryKey == null)
                mPrimaryKey = new PrimaryKeyDef(keyName ?? "PK_" + PhyName, clustered, column);
            else
                mPrimaryKey.Columns.Add(column);
        }
    }
}
