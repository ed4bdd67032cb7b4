/*
 * Real-time config reference for int values, tagged as ItemDataType.Integer, that treats any
 * difference under == as a change.
 */
namespace Rallevex.Utils.Configuration
{
    [ConfigurationItemRef(ItemDataType.Integer)]
    public class RealTimeIntConfigRef : RealTimeConfigRefBase<int>
    {
        public RealTimeIntConfigRef(int defaultValue) : this(null, defaultValue) { }
        internal RealTimeIntConfigRef(string name, int defaultValeu)
            : base(name, defaultValeu, ((x,y)=>x == y))
        {
        }
    }
}
