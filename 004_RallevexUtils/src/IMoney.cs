/*
 * Declares a money value: a decimal amount and its IDType Type.
 */
using System;

namespace Rallevex.Utils
{
    public interface IMoney
    {
        Type IDType { get; }

        decimal Value { get; }
    }
}
