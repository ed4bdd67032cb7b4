/*
 * String-keyed DateTime dictionary for configuration, created empty or copied from a given
 * dictionary.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Configuration
{
    [Serializable]
    public sealed class DateTimeHashtable : HashtableBase<DateTime>
    {
        public DateTimeHashtable() { }
        public DateTimeHashtable(IDictionary<string, DateTime> dict) : base(dict) { }
    }
}
