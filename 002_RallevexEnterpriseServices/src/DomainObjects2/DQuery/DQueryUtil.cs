/*
 * Chooses the type converter for a compound query value. A plain single-column value type is
 * wrapped in ForceTypeDmoTypeConverter, and other converters pass through unchanged.
 */
#region Using Directives

using System;
using EntityKey = Rallevex.Bizland.Sql.EntityKey;
using Rallevex.EnterpriseServices.DomainObjects2.DmoTypeConverters;
using Rallevex.Utils;
using Object = System.Object;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

#endregion

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal static class DQueryUtil
    {
        public static IDmoTypeConverter GetCompoundTypeConverter(IDmoTypeConverter inner)
        {
            // A missing converter falls back to DirectTypeConverter.Default rather than null.
            if (inner == null)
            {
                return DirectTypeConverter.Default;
            }
            Type t = inner.Type.NeedDotNetType();
            if (t == typeof(EntityKey)) return inner;
            // For example, int over one column is wrapped, while int?, a multi-column struct, a
            // class or EntityKey comes back unchanged.
            if (t.IsValueType && inner.MappedColumns == 1)
            {
                if (!ReflectionUtil.IsNullableType(t))
                {
                    return new ForceTypeDmoTypeConverter(inner);
                }
            }
            return inner;
        }
    }
}
