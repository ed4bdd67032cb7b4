using System.Collections;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// The values of an object's extension properties, by property name; a missing name reads as
    /// null. A class exposes it through a property marked [ExtProperty].
    /// </summary>
    public class ExtPropertyCollection : Hashtable, IExtPropertyCollection
    {
        public object this[string name]
        {
            get { return base[name]; }
            set { base[name] = value; }
        }
    }
}
