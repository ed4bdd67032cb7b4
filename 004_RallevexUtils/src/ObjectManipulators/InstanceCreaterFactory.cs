/*
 * Hands out a Func<object> per type that runs its parameterless constructor, private ones
 * included, through emitted IL. Create reads mFuncCache, which is built with doCreate as its
 * factory.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using Rallevex.Utils.Collections;

namespace Rallevex.Utils.ObjectManipulators
{
    public static class InstanceCreaterFactory
    {
        public static Func<object> Create(Type objClass)
        {
            return mFuncCache[objClass];
        }

        static Func<object> doCreate(Type objClass)
        {
            PCheck.IsNotNullA(objClass, "dmoClass");

            // NonPublic allows a private parameterless constructor; a type without one fails the
            // PCheck.
            ConstructorInfo constructor = objClass.GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance,
                null,
                Type.EmptyTypes,
                null);

            PCheck.IsNotNull(constructor, "Dmo类'{0}'没有定义默认构造函数（私有的也行）", objClass.Name);

            // Owning the method by objClass with skipVisibility true lets Newobj call a non-public
            // constructor.
            DynamicMethod dm = new DynamicMethod(NewDynaName(objClass), typeof(object), null, objClass, true);
            ILGenerator ilgen = dm.GetILGenerator();

            ilgen.Emit(OpCodes.Newobj, constructor);
            ilgen.Emit(OpCodes.Ret);

            return (Func<object>)dm.CreateDelegate(typeof(Func<object>));
        }

        private static string NewDynaName(Type objClass)
        {
            return "__NewDmoInstance__" + objClass.FullName;
        }

        static readonly OnLoadObjectCache<Type, Func<object>> mFuncCache
            = new OnLoadObjectCache<Type, Func<object>>(doCreate);
    }
}
