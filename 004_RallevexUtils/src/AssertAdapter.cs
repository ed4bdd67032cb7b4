/*
 * Compares two values by dispatching on their runtime type to equality adapters found by the
 * nested Scanner. AreEqual asks the singleton Scanner for a delegate for that type. Arrays get an
 * element-wise comparer that recurses back into AreEqual, and types with no adapter fall back to
 * object.Equals. Each adapter found is wrapped in an emitted method that casts or unboxes both
 * object arguments before calling it.
 */
using System;
using System.Collections;
using System.Diagnostics.Contracts;
using Rallevex.Utils.Internal;

namespace Rallevex.Utils
{
    public static class AssertAdapter
    {
        public static bool AreEqual(object expected, object actual)
        {
            // Adapters are looked up only when both values are non-null and have exactly the same
            // runtime type, so an int[] compared with a long[] goes straight to object.Equals.
            if (expected != null 
                && actual != null 
                && expected.GetType() == actual.GetType())
            {
                var adapter = (Func<object, object, bool>)Scanner.Default.GetAdapter(expected.GetType());
                return adapter(expected, actual);
            }
            return object.Equals(expected, actual);
        }

        /// <summary>
        /// 比较两个数组，数组的长度必须相同
        /// </summary>
        static bool SequenceEquals(IList expected, IList actual)
        {
            if (expected.Count != actual.Count)
                return false;
            // Each element goes back through AreEqual, so nested arrays are compared element by
            // element; for example, [1,2] against [1,3] fails at index 1.
            for (int i = 0; i < expected.Count; i++)
                if (!AreEqual(expected[i], actual[i]))
                    return false;
            return true;
        }
        
        sealed class Scanner : AdapterMethodScanner
        {
            Scanner() 
                : base(typeof(AssertAdapterClassAttribute)
                , typeof(EqualAdapterAttribute),
                new Func<object, object, bool>(object.Equals),
                new Func<object, object , bool>(CompareArray))
            {
            }
            
            protected override Delegate CreateAdapter(System.Reflection.MethodInfo method, Type parameterType)
            {
                // Tying the dynamic method to the adapter's module lets the emitted call reach
                // adapter methods on non-public classes in that module.
                var printer = new System.Reflection.Emit.DynamicMethod("", typeof(bool), new[] { typeof(Object), typeof(Object) }, method.Module);
                var emitter = printer.GetILGenerator();

                emitter.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                EmitUtil.UnboxOrCast(emitter, parameterType);
                emitter.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
                EmitUtil.UnboxOrCast(emitter, parameterType);
                emitter.Emit(System.Reflection.Emit.OpCodes.Call, method);
                emitter.Emit(System.Reflection.Emit.OpCodes.Ret);

                return printer.CreateDelegate(typeof(Func<object, object , bool>));
            }

            protected override void ValidAdapter(System.Reflection.MethodInfo method)
            {
                // A marked equality adapter must take two parameters of one type and return bool,
                // to match the emitted (object, object) to bool wrapper.
                var param = method.GetParameters();
                Contract.Assert(param.Length == 2);
                Contract.Assert(param[0].ParameterType == param[1].ParameterType);
                Contract.Assert(method.ReturnType == typeof(bool));
            }

            static bool CompareArray(object expected, object actual)
            {
                return AssertAdapter.SequenceEquals((IList)expected, (IList)actual);
            }

            public static readonly Scanner Default = new Scanner();
        }
    }
}
