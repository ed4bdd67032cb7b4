/*
 * Implements IRpcType with members that return null; FromJson reads nothing and ToJson writes
 * nothing.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc {
    abstract class IRpcTypeContract : IRpcType {
        public Type Type {
            get { return null; }
        }

        public string TypeString {
            get { return null; }
        }

        public object FromJson(ForwardReader reader) {
            return null;
        }

        public void ToJson(JsonWriter writer, object val) { }
    }
}
