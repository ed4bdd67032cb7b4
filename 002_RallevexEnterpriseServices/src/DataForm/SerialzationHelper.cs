/*
 * Deserialized from a stored "type" entry and replaced, through IObjectReference, by the DFInfo
 * registered for that type. Every deserialized reference thus maps onto the shared descriptor
 * instead of a copy.
 */
using System;
using System.Runtime.Serialization;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    sealed class SerialzationHelper : ISerializable, IObjectReference
    {
        private readonly ITypeDesc type;

        private SerialzationHelper(SerializationInfo info, StreamingContext context)
        {
            this.type = (ITypeDesc)info.GetValue("type", typeof(ITypeDesc));
        }

        #region ISerializable 成员

        /// <summary>
        /// Serializing this object directly is not supported and always throws.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new RallevexLibException("dotnet runtime engine error");
        }

        #endregion

        #region IObjectReference 成员

        public object GetRealObject(StreamingContext context)
        {
            return DFInfo.Get( type );
        }

        #endregion
    }
}
