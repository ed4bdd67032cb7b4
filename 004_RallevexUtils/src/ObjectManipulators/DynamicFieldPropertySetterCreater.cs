/*
 * Builds a setter delegate that assigns a property's backing field directly, bypassing the set
 * accessor. The field is found by convention as "m" plus the property name, on the declaring class
 * or any base class. IsFieldAvailable lets callers check that such a field exists before calling
 * Create. The delegate is emitted IL that casts the target, converts the boxed value through
 * Util.LoadValue and stores it with Stfld.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace Rallevex.Utils.ObjectManipulators
{
    static class DynamicFieldPropertySetterCreater
    {
        /// <summary>
        /// 创建直接通过直接给私有字段赋值的方式给属性赋值的途径
        /// </summary>
        public static Action<object, object> Create(PropertyInfo dmoProp)
        {
            Type dmoClass = dmoProp.DeclaringType;

            PCheck.IsNotNullA(dmoProp, "dmoProp");

            // A property Name maps to the field mName, which may also be declared in a base class.
            var field = GetFieldRecursive(dmoClass, GetPropertyFieldName(dmoProp.Name));
            PCheck.IsNotNull(field, "Internal error: c945da50-d1f5-4a90-9297-aa676d698602 " + dmoProp.Name);

            // Owning the method by dmoClass with skipVisibility true lets the IL store private
            // fields.
            DynamicMethod dm = new DynamicMethod(
                DynaName(dmoClass, dmoProp),
                null,
                new Type[] { typeof(object), typeof(object) },
                dmoClass,
                true);
            ILGenerator ilgen = dm.GetILGenerator();

            ilgen.Emit(OpCodes.Ldarg_0);
            // A target of another type throws InvalidCastException, and a value of the wrong type
            // fails in the Unbox or Castclass from LoadValue.
            ilgen.Emit(OpCodes.Castclass, dmoClass);
            ilgen.Emit(OpCodes.Ldarg_1);
            Util.LoadValue(ilgen, field.FieldType);
            ilgen.Emit(OpCodes.Stfld, field);
            ilgen.Emit(OpCodes.Ret);

            return (Action<object, object>)dm.CreateDelegate(typeof(Action<object, object>));
        }

        public static bool IsFieldAvailable(PropertyInfo dmoProp)
        {
            return GetFieldRecursive(dmoProp.DeclaringType, GetPropertyFieldName(dmoProp.Name)) != null;
        }

        static string DynaName(Type dmoClass, PropertyInfo dmoProp)
        {
            return "__" + dmoClass.FullName + "_" + dmoProp.Name + "_FieldSetter";
        }

        static FieldInfo GetFieldRecursive(Type type, string fieldName)
        {
            // Interfaces and structs give null, so their properties count as having no field.
            if (!type.IsClass)
                return null;

            // NonPublic with Instance does not return private fields inherited from a base class,
            // which is why the search walks up BaseType.
            var ret = type.GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField);
            // Stops after a class that derives directly from object.
            if (ret != null || type.BaseType == typeof(object))
                return ret;
            return GetFieldRecursive(type.BaseType, fieldName);
        }

        static string GetPropertyFieldName(object propName)
        {
            return "m" + propName;
        }
    }
}
