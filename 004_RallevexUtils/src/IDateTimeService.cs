/*
 * Declares a clock that exposes the current time as Now.
 */
using System;

namespace Rallevex.Utils
{
    public interface IDateTimeService
    {
        DateTime Now { get; }
    }
}
