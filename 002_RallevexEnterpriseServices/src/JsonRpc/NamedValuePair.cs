/*
 * Holds a name, an integer value and an optional list of mask strings as an RPC object. The
 * JsonConstructor-marked constructor stores the given list reference as is, and Masks can be
 * replaced afterwards.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    [RpcObject]
    sealed class NamedValuePair
    {
        private readonly string mName;
        private readonly int mValue;
        private List<string> mMasks;

        private NamedValuePair() {}

        [JsonConstructor]
        public NamedValuePair(string name, int value, List<string> masks)
        {
            mName = name;
            mValue = value;
            mMasks = masks;
        }

        public int Value => mValue;
        public string Name => mName;

        public List<string> Masks
        {
            get { return mMasks; }
            set { mMasks = value; }
        }
    }
}
