/*
 * Marks a domain-object class as mapped to a database view, supplying a view-based SQL creator and
 * the mapped object name.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.SqlCreators;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class MapToViewAttribute : DmoClassMapAttribute
    {
        private readonly string mView;

        public MapToViewAttribute() : this(null)
        {
        }

        public MapToViewAttribute(string view)
        {
            mView = view;
        }

        public string Definition { get; set; }

        /// <summary>
        /// Each call returns a new ViewSqlCreator for the given class.
        /// </summary>
        internal override IDmoSqlCreator Create(ITypeDesc dmoClass)
        {
            return new ViewSqlCreator(dmoClass);
        }

        internal override string GetMappedDBObject(ITypeDesc dmoClass)
        {
            // A null view name, as the parameterless constructor sets, falls back to the base
            // class's mapping.
            return mView ?? base.GetMappedDBObject(dmoClass);
        }
    }
}
