/*
 * Helpers that write IL through an ILGenerator: one turns the object on the evaluation stack into
 * a target type, the other pushes a method argument with the shortest load opcode that fits.
 */
using System;
using System.Reflection.Emit;

namespace Rallevex.Utils
{
    public static class EmitUtil
    {
        /// <summary>
        /// Turns the object on the stack into type: unbox for a value type, castclass otherwise.
        /// </summary>
        public static void UnboxOrCast(ILGenerator gen, Type type)
        {
            // For a value type, unbox.any copies the value out of its box, where castclass would
            // only check the reference.
            if (type.IsValueType)
            {
                gen.Emit(OpCodes.Unbox_Any, type);
            }
            else
            {
                gen.Emit(OpCodes.Castclass, type);
            }
        }

        /// <summary>
        /// Pushes argument index, using the shortest opcode.
        /// </summary>
        public static void LoadArg(ILGenerator gen, int index)
        {
            switch (index)
            {
            case 0:
                gen.Emit(OpCodes.Ldarg_0);
                break;
            case 1:
                gen.Emit(OpCodes.Ldarg_1);
                break;
            case 2:
                gen.Emit(OpCodes.Ldarg_2);
                break;
            case 3:
                gen.Emit(OpCodes.Ldarg_3);
                break;
            default:
                // Indexes 4 to 255 fit the one-byte operand of ldarg.s, so 200 emits ldarg.s 200,
                // while 300 takes ldarg with a two-byte operand.
                if (index <= byte.MaxValue)
                {
                    gen.Emit(OpCodes.Ldarg_S, (byte)index);
                }
                else
                {
                    gen.Emit(OpCodes.Ldarg, (short)index);
                }
                break;
            }
        }
    }
}
