/*
 * Assembly-level attribute carrying a table-name prefix string, fixed at construction and exposed
 * read-only through Prefix.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class AssemblyMapToTablePrefixAttribute: Attribute
    {
        readonly String mPrefix;

        public AssemblyMapToTablePrefixAttribute(String prefix)
        {
            this.mPrefix = prefix;
        }

        public String Prefix
        {
            get { return mPrefix; }
        }
    }
}
