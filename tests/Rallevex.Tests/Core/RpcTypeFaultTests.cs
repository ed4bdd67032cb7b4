/*
 * Checks that RpcType.Parse of an RpcObject whose only property is a get-only list of
 * NamedValue<Color> gives a serializer that writes the list and reads the same values back into a
 * new RtPalette, even though Colors has no setter.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.Tests.Utils;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Core
{
    [RpcObject]
    public sealed class RtPalette
    {
        private readonly List<NamedValue<NamedValueLookupTests.Color>> mColors = new List<NamedValue<NamedValueLookupTests.Color>>();

        public List<NamedValue<NamedValueLookupTests.Color>> Colors
        {
            get { return mColors; }
        }
    }

    public class RpcTypeFaultTests
    {
        [Fact]
        public void AReadOnlyListOfNamedValuesRoundTrips()
        {
            NamedValueLookupTests.EnsureInit();
            IRpcType rpcType = RpcType.Parse(typeof(RtPalette));
            RtPalette palette = new RtPalette();
            palette.Colors.Add(new NamedValue<NamedValueLookupTests.Color>(2));

            string json = rpcType.ToJson(palette);
            RtPalette back = (RtPalette)rpcType.FromJson(json);

            // Each NamedValue goes out as its bare number, 2 here, not as an object.
            Assert.Equal("{\"Colors\":[2]}", json);
            Assert.Equal(new short[] { 2 }, back.Colors.ConvertAll(x => x.Value));
        }
    }
}
