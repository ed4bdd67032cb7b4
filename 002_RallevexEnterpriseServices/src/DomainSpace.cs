using System.Collections.Generic;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// Named domain values shared by the parts of a form or carried by a message.
    /// </summary>
    public class DomainSpace : Dictionary<string, object>
    {
        public T As<T>(string name)
        {
            return (T)this[name];
        }

        /// <summary>
        /// Copies every entry of the other space, replacing values under the same names.
        /// </summary>
        public void CopyFrom(DomainSpace other)
        {
            foreach (KeyValuePair<string, object> pair in other)
            {
                this[pair.Key] = pair.Value;
            }
        }
    }
}
