/*
 * Checks two nut config edge cases. List elements that end in a backslash must still read back as
 * separate elements. A switched item named Port must not take the value of PortSsl, whose key
 * starts with the same text.
 */
using System.IO;
using System.Linq;
using Rallevex.Utils.Configuration;
using Rallevex.Utils.IO;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class NutConfigFaultTests
    {
        [Fact]
        public void NutListElementsEndingInABackslashReadBack()
        {
            var nut = new NutFile();
            nut.SetList("dirs", new[] { @"D:\data\", @"E:\backup\" });

            Assert.Equal(new[] { @"D:\data\", @"E:\backup\" }, nut.AsStringList("dirs"));
        }

        [Fact]
        public void SwitchedItemIgnoresAnItemWhoseNameItPrefixes()
        {
            using (var dir = new TempDirectory())
            {
                string file = dir.CombinePath("app.nut");
                // Keys have the form name$switch$case, and PortSsl begins with "Port", so its line
                // must not be read as a value of Port.
                File.WriteAllText(file, "Port$Env$Dev=1\nPortSsl$Env$Dev=2\n");
                var center = new ConfigurationCenter();
                var port = new SwitchedConfigurationItem("Port", ItemDataType.Integer, "Env");
                center.Add(port);
                center.Load(file);

                // Single throws if Port has more than one Dev entry, so a value taken from PortSsl
                // would fail here as well as a wrong value would.
                Assert.Equal(1, port.AllValues.Single(x => x.Key == "Dev").Value);
            }
        }
    }
}
