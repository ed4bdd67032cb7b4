/*
 * Carries an EntityKey as a JSON number. The reader's value must be a boxed double, which is
 * truncated to a long; writing converts the long back to a double, so keys are exact only up to
 * 2^53.
 */
using Rallevex.Json;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class EntityKeyRpcType : IRpcType {
    public Type Type {
      get { return typeof(EntityKey?); }
    }

    public string TypeString {
      get { return "entitykey"; }
    }

    public object FromJson(ForwardReader reader) {
      return EntityKey.FromInt64((long)(double)reader.Value);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write((double)((EntityKey)val).ToInt64());
    }
  }
}
