/*
 * Declares a named value: a short number and its IDType Type.
 */
using System;

namespace Rallevex.Utils
{
    public interface INamedValue
    {
        Type IDType { get; }

        short Value { get; }
    }
}
