/*
 * An immutable short value tagged with an ID type and a display name, which reports its RPC type
 * string as namedvalue(idType) under Protocol.Zero.
 */
namespace Rallevex.JsonRpc.Client.Data
{
    using System.Globalization;

    public sealed class NamedValue : IHasRpcTypeString
    {
        readonly string mIdType;
        readonly short mValue;
        readonly string mName;

        internal NamedValue(string idType, short value, string name = null)
        {
            mIdType = idType;
            mValue = value;
            // With no name given, the display name is the number formatted in invariant culture,
            // so a value of -5 gives "-5".
            mName = name ?? value.ToString(CultureInfo.InvariantCulture);
        }

        public short Value { get { return mValue; } }
        public string Name { get { return mName; } }
        public override string ToString()
        {
            return Name;
        }

        public static NamedValue Create(JsonRpcClient client, string idtype, short val)
        {
            return client.CreateNamedValue(idtype, val);
        }

        public static NamedValue Create(string idtype, short val)
        {
            // This overload passes RpcFacade.Default as the client.
            return Create(RpcFacade.Default, idtype, val);
        }

        #region Interface

        /// <summary>
        /// These explicit interface members are reachable only through an IHasRpcTypeString
        /// reference.
        /// </summary>
        string IHasRpcTypeString.TypeString
        {
            get { return "namedvalue(" + mIdType + ")"; }
        }

        Protocol IHasRpcTypeString.Protocol
        {
            get { return Protocol.Zero; }
        }

        #endregion
    }
}
