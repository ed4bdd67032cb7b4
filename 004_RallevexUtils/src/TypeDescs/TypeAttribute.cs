/*
 * An attribute lets a class or struct name a factory type. That factory's Create should build the
 * ITypeDesc for a given Type.
 */
using System;

namespace Rallevex.Utils.TypeDescs
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class TypeDescFactoryAttribute : Attribute
    {
        private readonly Type mFactoryClass;

        public TypeDescFactoryAttribute(Type factoryClass)
        {
            // The Type is stored as given; nothing here checks that it implements
            // ITypeDescFactory.
            mFactoryClass = factoryClass;
        }

        public Type FactoryClass
        {
            get { return mFactoryClass; }
        }
    }

    public interface ITypeDescFactory
    {
        ITypeDesc Create(Type t);
    }
}
