/*
 * Compiles a Func<object, object> that casts its argument to the declaring type, calls the public
 * get accessor and boxes the result, giving untyped property reads without reflection per call. A
 * write-only property fails the PCheck.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Rallevex.Utils.ObjectManipulators
{
    static class DynamicPropertyGetterCreater
    {
        public static Func<object, object> Create(PropertyInfo prop)
        {
            PCheck.IsNotNullA(prop, "prop");

            PCheck.Assert(prop.CanRead, "Dmo属性'{0}.{1}'不可读", prop.DeclaringType.FullName, prop.Name);

            var valueParam = Expression.Parameter(typeof(object));
            Expression expression = Expression.Call(
                Expression.Convert(valueParam, prop.DeclaringType),
                prop.GetGetMethod());
            // Boxes value-type results such as int so every property fits the object return type.
            expression = Expression.Convert(expression, typeof(object));
            return Expression.Lambda<Func<object, object>>(expression, valueParam).Compile();
        }
    }
}
