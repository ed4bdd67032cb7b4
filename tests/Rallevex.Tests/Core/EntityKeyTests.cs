/*
 * Checks that an EntityKey of a registered class, number 42, comes back equal, with its number and
 * class, from its Int64 form sent through a double, and from that Int64's decimal text through the
 * type converter.
 */
using System.ComponentModel;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DomainObjects2;
using Xunit;

namespace Rallevex.Tests.Core
{
    public class EntityKeyTests
    {
        [DmoTypeID(128, 5)]
        public sealed class KeyedOrder
        {
            public EntityKey ID { get; set; }
        }

        [Fact]
        public void EntityKeySurvivesInt64DoubleAndTextKeepsItsClassAndSortsByNumber()
        {
            // Registration comes before GetID, and the decoded key must still resolve its class to
            // KeyedOrder.
            DmoTypeIDAttribute.Register(typeof(KeyedOrder));
            EntityKey key = new EntityKey(DmoTypeIDAttribute.GetID(typeof(KeyedOrder)), 42);

            // EntityKeyRpcType carries the Int64 form as a JSON double.
            EntityKey back = EntityKey.FromInt64((long)(double)key.ToInt64());
            Assert.Equal(key, back);
            Assert.Equal(42, back.No);
            Assert.Equal(typeof(KeyedOrder), back.EntityClass);
            Assert.Equal(key, TypeDescriptor.GetConverter(typeof(EntityKey)).ConvertFrom(key.ToInt64().ToString()));
            // EntityKeyInserterFactory takes the next number from MAX of the column.
            Assert.True(new EntityKey(133, 41).ToInt64() < key.ToInt64());
        }
    }
}
