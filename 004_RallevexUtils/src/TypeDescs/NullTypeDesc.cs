/*
 * Implements ITypeDesc for the absence of a type: every query gives an empty answer, meaning no
 * attributes, no properties, a null instance, kind Empty and the name "Null", while AllowNull is
 * true and both nullable wrappers return the same object. For serialization it stores no data and
 * redirects the formatter to SerialHelper. On deserialization, SerialHelper's GetRealObject
 * returns TypeDesc.Null, so the stream yields that shared object instead of a fresh NullTypeDesc.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.TypeDescs
{
    [Serializable]
    sealed class NullTypeDesc : ITypeDesc, ISerializable
    {
        public bool IsDefined<T>() where T : Attribute
        {
            return false;
        }

        public T GetAttribute<T>() where T : Attribute
        {
            return null;
        }

        public IEnumerable<T> GetAttributes<T>() where T : Attribute
        {
            return EnumerableUtil.Null<T>();
        }

        public string Name
        {
            get { return "Null"; }
        }


        public IDictionary<string, IPropertyDesc> Properties
        {
            get { return CollectionUtil.GetNullDictionary<string, IPropertyDesc>(); }
        }

        public string FullName
        {
            get { return "Null"; }
        }


        public Object CreateInstance()
        {
            return null;
        }

        public TypeKind Kind
        {
            get { return TypeKind.Empty; }
        }

        public bool AllowNull
        {
            get { return true; }
        }

        public ITypeDesc UnWrapNullable()
        {
            return this;
        }

        public ITypeDesc WrapNullable()
        {
            return this;
        }

        public override string ToString()
        {
            return FullName;
        }


        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // SetType makes the formatter create a SerialHelper when reading; nothing else needs
            // storing because this class has no fields.
            info.SetType(typeof(SerialHelper));
        }

        [Serializable]
        sealed class SerialHelper : IObjectReference
        {
            public object GetRealObject(StreamingContext context)
            {
                return TypeDesc.Null;
            }
        }
    }
}
