/*
 * Repeatable class attribute that pairs an alias string with a domain object type; it only stores
 * the two constructor values.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class AliasAttribute : Attribute
    {
        private readonly string mAlias;

        private readonly Type mDmoClass;

        public AliasAttribute(string alias, Type dmoClass)
        {
            mAlias = alias;
            mDmoClass = dmoClass;
        }

        public string Alias
        {
            get { return mAlias; }
        }

        public Type DmoClass
        {
            get { return mDmoClass; }
        }
    }
}
