/*
 * Two attributes describe a view assembled from aliased sources. ViewJoin, repeatable on a class,
 * links a property under one alias to a property under another, one pair per attribute. ViewMap
 * marks a view property with the alias and property it takes its value from. Both only store the
 * strings given to their constructors.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ViewJoinAttribute : Attribute
    {
        private readonly string mAliasA;
        private readonly string mPropertyA;

        private readonly string mAliasB;
        private readonly string mPropertyB;

        /// <summary>
        /// Stored without validation; alias and property names are matched only wherever they are
        /// consumed.
        /// </summary>
        public ViewJoinAttribute(string aliasA, string propertyA, string aliasB, string propertyB)
        {
            mAliasA = aliasA;
            mPropertyA = propertyA;
            mAliasB = aliasB;
            mPropertyB = propertyB;
        }

        public string AliasA
        {
            get { return mAliasA; }
        }

        public string PropertyA
        {
            get { return mPropertyA; }
        }

        public string AliasB
        {
            get { return mAliasB; }
        }

        public string PropertyB
        {
            get { return mPropertyB; }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ViewMapAttribute : Attribute
    {
        private readonly string mAlias;
        private readonly string mProperty;

        /// <summary>
        /// The alias should match one used in a ViewJoin on the class.
        /// </summary>
        public ViewMapAttribute(string alias, string property)
        {
            mAlias = alias;
            mProperty = property;
        }

        public string Alias
        {
            get { return mAlias; }
        }

        public string Property
        {
            get { return mProperty; }
        }
    }
}
