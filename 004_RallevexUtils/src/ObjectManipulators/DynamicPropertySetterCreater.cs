/*
 * Compiles an Action<object, object> that casts the target to the declaring type and the value to
 * the property type, then calls the public set accessor. A value of the wrong type throws
 * InvalidCastException. Null for a non-nullable value type throws NullReferenceException when
 * unboxed.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Reflection;

namespace Rallevex.Utils.ObjectManipulators
{
    static class DynamicPropertySetterCreater
    {
        public static Action<object, object> Create(PropertyInfo prop)
        {
            PCheck.IsNotNullA(prop, "prop");

            var objParam = Expression.Parameter(typeof(object));
            var valueParam = Expression.Parameter(typeof(object));
            Expression expression = Expression.Call(
                Expression.Convert(objParam, prop.DeclaringType),
                prop.GetSetMethod(),
                Expression.Convert(valueParam, prop.PropertyType));
            var func = Expression.Lambda<Action<object, object>>(expression, objParam, valueParam).Compile();
            return func;
        }
    }
}
