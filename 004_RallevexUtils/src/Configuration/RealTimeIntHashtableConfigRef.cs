/*
 * Real-time config reference for int hashtables, tagged as IntegerHashtable; like the other
 * hashtable refs, it reports a change whenever the center yields a different hashtable instance.
 */
namespace Rallevex.Utils.Configuration
{
    [ConfigurationItemRef(ItemDataType.IntegerHashtable)]
    public class RealTimeIntHashtableConfigRef : RealTimeHashtableConfigRefBase<int, IntHashtable>
    {
        public RealTimeIntHashtableConfigRef() : base() { }

        public RealTimeIntHashtableConfigRef(IntHashtable defaultValue) : this(null, defaultValue) { }
        internal RealTimeIntHashtableConfigRef(string name, IntHashtable defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
