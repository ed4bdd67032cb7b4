using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// Converts one rpc type to and from JSON. FromJson starts on the value's first token and ends
    /// on its last one.
    /// </summary>
    public interface IRpcType
    {
        Type Type { get; }

        object FromJson(ForwardReader reader);

        void ToJson(JsonWriter writer, object val);

        /// <summary>
        /// The value a property takes under Protocol.One, which sends no default values.
        /// </summary>
        object Pro1DefaultValue { get; }
    }
}
