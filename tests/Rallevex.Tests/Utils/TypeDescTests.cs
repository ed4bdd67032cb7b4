/*
 * Tests the reflection-based type descriptions. It creates an instance and reads and writes
 * properties by name, including one with a private setter. It checks the Kind given to Nullable
 * and other types, and that wrapping in Nullable returns the cached descriptor for value types
 * only. Null for a value-type property and enum types are both expected to be rejected.
 */
using System;
using Rallevex.Utils.TypeDescs;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class TypeDescTests
    {
        public class Customer
        {
            public string Name { get; set; }
            public int? Age { get; set; }
            private string mCode;
            public string Code { get { return mCode; } private set { mCode = value; } }
        }

        [Fact]
        public void ReadsAndWritesPropertiesByName()
        {
            ITypeDesc desc = TypeDesc.Get(typeof(Customer));
            object customer = desc.CreateInstance();

            desc.Properties["Name"].SetValue(customer, "Ann");
            // Age is int?, so the boxed 30 is accepted and reads back as an int.
            desc.Properties["Age"].SetValue(customer, 30);
            // a private setter is passed by for the field behind it
            desc.Properties["Code"].SetValue(customer, "c1");

            Assert.Equal("Ann", ((Customer)customer).Name);
            Assert.Equal(30, desc.Properties["Age"].GetValue(customer));
            Assert.Equal("c1", ((Customer)customer).Code);
            // Each property keeps a reference to the descriptor it belongs to.
            Assert.Same(desc, desc.Properties["Age"].Owner);
        }

        [Theory]
        [InlineData(typeof(int?), TypeKind.Int32)]
        [InlineData(typeof(Guid), TypeKind.Guid)]
        [InlineData(typeof(byte[]), TypeKind.ByteArray)]
        [InlineData(typeof(Customer), TypeKind.Object)]
        public void KindFollowsTheUnwrappedType(Type type, TypeKind kind)
        {
            Assert.Equal(kind, TypeDesc.Get(type).Kind);
        }

        [Fact]
        public void NullableWrapsOnlyValueTypes()
        {
            // Assert.Same shows that descriptors are cached per type: WrapNullable on int returns
            // the very object that Get gives for int?.
            Assert.Same(TypeDesc.Get(typeof(int?)), TypeDesc.Get(typeof(int)).WrapNullable());
            Assert.False(TypeDesc.Get(typeof(int)).AllowNull);
            // string is a reference type, so WrapNullable returns its descriptor unchanged.
            Assert.Same(TypeDesc.Get(typeof(string)), TypeDesc.Get(typeof(string)).WrapNullable());
        }

        [Fact]
        public void NullValueForValueTypePropertyIsRejected()
        {
            var desc = TypeDesc.Get(typeof(TypeDescTests.Point));
            // X is an int, so setting it to null must throw.
            Assert.ThrowsAny<Exception>(() => desc.Properties["X"].SetValue(new Point(), null));
        }

        [Fact]
        public void EnumsAreNotDescribed()
        {
            // Get throws for an enum type.
            Assert.ThrowsAny<Exception>(() => TypeDesc.Get(typeof(DayOfWeek)));
        }

        public class Point
        {
            public int X { get; set; }
        }
    }
}
