/*
 * A mutable pair of strings, marked as an rpc object.
 */
using Rallevex.Utils.Collections;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    [RpcObject]
    public sealed class StrPair
    {
        /// <summary>
        /// The parameterless form sets both items to empty strings, so a fresh pair starts with no
        /// nulls.
        /// </summary>
        public StrPair()
            : this(string.Empty, string.Empty)
        {
 
        }

        public StrPair(string item1, string item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public string Item1 { get; set; }
        public string Item2 { get; set; }
    }
}
