/*
 * Checks that a name starting with a brace, including one already starting with the "{}" escape,
 * is written so that loading gives back the exact text.
 */
using System.IO;
using System.Text;
using Rallevex.EnterpriseServices.DFXaml2;
using Xunit;

namespace Rallevex.Tests.Xaml
{
    public class XamlTextTests
    {
        [Theory]
        [InlineData("{draft}")]
        [InlineData("{}keep")]
        public void TextStartingWithABraceRoundTrips(string name)
        {
            MemoryStream ms = new MemoryStream();
            using (StreamWriter w = new StreamWriter(ms))
            {
                DFXamlUtil.WriteXaml(w, new XCustomer { Name = name });
            }
            XCustomer back = (XCustomer)DFXamlUtil.Load(new MemoryStream(ms.ToArray()));
            Assert.Equal(name, back.Name);
        }
    }
}
