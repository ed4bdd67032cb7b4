/*
 * Emits the IL that turns a boxed object on the evaluation stack into a value of a given type, as
 * the field setter needs before Stfld.
 */
using System;
using System.Reflection.Emit;

namespace Rallevex.Utils.ObjectManipulators
{
    static class Util
    {
        public static void LoadValue(ILGenerator ilgen, Type type)
        {
            PCheck.IsNotNullA(ilgen, "ilgen");
            PCheck.IsNotNullA(type, "type");

            // Unbox leaves only a managed pointer to the boxed data, so a load follows to put the
            // value itself on the stack; reference types just need a Castclass check.
            if (type.IsValueType)
            {
                ilgen.Emit(OpCodes.Unbox, type);
                LoadObject(ilgen, type);
                return;
            }
            else
                ilgen.Emit(OpCodes.Castclass, type);
        }

        private static void LoadObject(ILGenerator ilgen, Type valueType)
        {
            // Enums report their underlying type's code, so an int-based enum uses Ldind_I4. Int64
            // and UInt64 share Ldind_I8 because both are eight bytes. Boolean, Char, Decimal,
            // DateTime and other structs fall to Ldobj, which loads any value type.
            switch (Type.GetTypeCode(valueType))
            {
                case TypeCode.SByte:
                    ilgen.Emit(OpCodes.Ldind_I1);
                    return;
                case TypeCode.Int16:
                    ilgen.Emit(OpCodes.Ldind_I2);
                    return;
                case TypeCode.Int32:
                    ilgen.Emit(OpCodes.Ldind_I4);
                    return;
                case TypeCode.Int64:
                    ilgen.Emit(OpCodes.Ldind_I8);
                    return;
                case TypeCode.Byte:
                    ilgen.Emit(OpCodes.Ldind_U1);
                    return;
                case TypeCode.UInt16:
                    ilgen.Emit(OpCodes.Ldind_U2);
                    return;
                case TypeCode.UInt32:
                    ilgen.Emit(OpCodes.Ldind_U4);
                    return;
                case TypeCode.UInt64:
                    ilgen.Emit(OpCodes.Ldind_I8);
                    return;
                case TypeCode.Single:
                    ilgen.Emit(OpCodes.Ldind_R4);
                    return;
                case TypeCode.Double:
                    ilgen.Emit(OpCodes.Ldind_R8);
                    return;
                default:
                    ilgen.Emit(OpCodes.Ldobj, valueType);
                    return;
            }
        }
    }
}
