/*
 * Immutable pair of a name and a short number; under DEBUG the constructor rejects a null name.
 */
using System;

namespace Rallevex.Utils
{
    public struct NameValuePair
    {
        public readonly string Name;
        public readonly short Value;

        public NameValuePair(string name, short number)
        {
            PCheck.IsNotNullA(name, "name");
            this.Name = name;
            this.Value = number;
        }

        public override string ToString()
        {
            return String.Concat(Name, ", ", Value);
        }
    }
}
