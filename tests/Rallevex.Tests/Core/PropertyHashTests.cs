/*
 * Checks that DmoIdentity compares by type and key values: the same keys added in another order
 * give equal identities and equal hash codes, while a different LineNo gives unequal ones.
 */
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;
using Xunit;

namespace Rallevex.Tests.Core
{
    public class PropertyHashTests
    {
        public sealed class OrderLine
        {
            public int OrderID { get; set; }
            public int LineNo { get; set; }
        }

        [Fact]
        public void IdentitiesWithTheSameKeysInAnyOrderAreEqualAndTheirKeysFreeze()
        {
            PropertyHash keys = new PropertyHash(2) { { "OrderID", 7 }, { "LineNo", 2 } };
            DmoIdentity a = new DmoIdentity(typeof(OrderLine), keys);
            DmoIdentity b = new DmoIdentity(typeof(OrderLine), new PropertyHash(2) { { "LineNo", 2 }, { "OrderID", 7 } });
            DmoIdentity c = new DmoIdentity(typeof(OrderLine), new PropertyHash(2) { { "LineNo", 3 }, { "OrderID", 7 } });

            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(c));
            Assert.Equal((object)7, a.Keys["OrderID"]);
            // Once keys has been given to a DmoIdentity, adding to it throws, so an identity's
            // keys cannot change after it is built.
            Assert.Throws<RallevexLibException>(() => keys.Add("Extra", 1));
        }
    }
}
