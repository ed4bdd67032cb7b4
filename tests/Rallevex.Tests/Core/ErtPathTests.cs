/*
 * Checks the three ways ErtHelper.GetErtPathForType finds a type's path: an ErtPath attribute, an
 * abbreviation for its namespace, or the namespace itself.
 */
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.JsonRpc;
using Xunit;

namespace Rallevex.Tests.Core
{
    public class ErtPathTests
    {
        [ErtPath("/app/Orders")]
        private sealed class MarkedType
        {
        }

        private sealed class PlainType
        {
        }

        [Fact]
        public void ErtPathOfATypeComesFromItsAttributeItsAbbrOrItsNamespace()
        {
            // ErtPath attribute; ErtAbbr("sbin", "Rallevex.EnterpriseServices.JsonRpc"); no abbr.
            Assert.Equal("/app/Orders", ErtHelper.GetErtPathForType(typeof(MarkedType)));
            Assert.Equal("/sbin/ObjectMeta", ErtHelper.GetErtPathForType(typeof(ObjectMeta)));
            // Without either, dots become slashes and the enclosing test class is left out of the
            // path.
            Assert.Equal("/Rallevex/Tests/Core/PlainType", ErtHelper.GetErtPathForType(typeof(PlainType)));
        }
    }
}
