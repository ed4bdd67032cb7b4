/*
 * Describes a primary key by its physical name, a clustered flag and an ordered list of column
 * names; the name goes to the NamePair base with null as the second argument.
 */
namespace Rallevex.EnterpriseServices.DataDictionary
{
    using System.Collections.Generic;

    public sealed class PrimaryKeyDef : NamePair
    {
        public PrimaryKeyDef()
            : base("", null)
        {
        }

        /// <summary>
        /// Columns are added in the order given, so the key's column order follows the argument
        /// order.
        /// </summary>
        public PrimaryKeyDef(string phyName, bool clustered, params string[] columns)
            : base(phyName, null)
        {
            Clustered = clustered;
            Columns.AddRange(columns);
        }

        private bool mClustered;

        public bool Clustered
        {

            get { return mClustered; }
            set { mClustered = value; }
        }

        private readonly List<string> mColumns = new List<string>(1);

        public List<string> Columns
        {
            get
            {
                return mColumns;
            }
        }
    }
}
