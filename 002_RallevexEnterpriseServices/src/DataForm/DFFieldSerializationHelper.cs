/*
 * Rebuilt by the serialization engine from stored "Class" and "Name" entries, this object resolves
 * to the shared field descriptor found through DFInfo. A deserialized field reference therefore
 * becomes that existing descriptor, not a new copy. It is only ever read back: writing it throws.
 */
using System;
using System.Runtime.Serialization;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    sealed class DFFieldSerializationHelper : ISerializable, IObjectReference
    {
        private readonly ITypeDesc mDFClass;
        private readonly string mDFField;

        /// <summary>
        /// Called by the formatter; the keys "Class" and "Name" must match those written when the
        /// field was serialized.
        /// </summary>
        private DFFieldSerializationHelper(SerializationInfo info, StreamingContext context)
        {
            mDFClass = (ITypeDesc)info.GetValue("Class", typeof(ITypeDesc));
            mDFField = info.GetString("Name");
        }

        #region ISerializable 成员

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new RallevexLibException("dotnet runtime engine error");
        }

        /// <summary>
        /// The runtime swaps this object for the returned field, looked up by name in the class's
        /// Fields.
        /// </summary>
        public object GetRealObject(StreamingContext context)
        {
            return DFInfo.Get(mDFClass).Fields[mDFField];
        }

        #endregion

    }
}
