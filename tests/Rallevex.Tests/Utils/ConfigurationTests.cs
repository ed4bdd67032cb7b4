/*
 * Writes a nut file and loads it into the default configuration center, then fills a prefixed
 * options object from it. The test checks values read from the file, a constructor default for an
 * absent key, and an escaped list separator. After a second load, the real-time Mode reports the
 * change while the ordinary Port keeps its first value.
 */
using System.Collections.Generic;
using System.IO;
using Rallevex.Utils.Configuration;
using Rallevex.Utils.IO;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class ConfigurationTests
    {
        /// <summary>
        /// With this prefix, each property is read from a key of the form U2Test.&lt;property
        /// name&gt;, as in the file written below.
        /// </summary>
        [ConfigurationEnabled(Prefix = "U2Test")]
        public sealed class ServerOptions
        {
            public IntConfigRef Port { get; } = new IntConfigRef(80);

            public StringListConfigRef Hosts { get; } = new StringListConfigRef();

            public IntConfigRef Missing { get; } = new IntConfigRef(5);

            public RealTimeStringConfigRef Mode { get; } = new RealTimeStringConfigRef("none");
        }

        [Fact]
        public void ConfigRefsReadANutFileThroughTheCenter()
        {
            using (var dir = new TempDirectory())
            {
                string file = dir.CombinePath("app.nut");
                // In Hosts a ':' separates elements, and the backslash keeps the second ':' as
                // part of the text, so "a:b\:c" gives the two elements "a" and "b:c".
                File.WriteAllText(file, "U2Test.Port=8080\nU2Test.Hosts=a:b\\:c\nU2Test.Mode=fast\n");
                ConfigurationCenter.Default.Load(file);

                var options = new ServerOptions();
                ConfigurationUtil.Fill(options);

                Assert.Equal(8080, options.Port.Value);
                Assert.Equal(new[] { "a", "b:c" }, options.Hosts.Value);
                // The file has no U2Test.Missing key, so the constructor default of 5 stands.
                Assert.Equal(5, options.Missing.Value);
                Assert.Equal("fast", options.Mode.Value);

                var changes = new List<string>();
                // The handler is added before the second load so that it records the fast-to-slow
                // change; it receives the previous value first, then the current one.
                options.Mode.Changed += (last, current) => changes.Add(last + ">" + current);
                File.WriteAllText(file, "U2Test.Port=9090\nU2Test.Mode=slow\n");
                ConfigurationCenter.Default.Load(file);
                ConfigurationCenter.Default.RaiseChanged();

                Assert.Equal(new[] { "fast>slow" }, changes);
                Assert.Equal("slow", options.Mode.Value);
                // Port is a plain IntConfigRef, so it keeps 8080 even though the file now says
                // 9090.
                Assert.Equal(8080, options.Port.Value);
            }
        }
    }
}
