/*
 * Exercises the Rallevex IO helpers: the line-based key=value format with its escapes, typed
 * getters and round trip through Write and Parse; removal of temporary files and directories on
 * dispose; path joining; a read-only window over another stream; and an XML reader wrapper. Each
 * fact builds its own input in memory or in a temporary location, so no state is shared between
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Rallevex.Utils;
using Rallevex.Utils.IO;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class IOTests
    {
        [Fact]
        public void NutFileReadsTypedValuesAndWritesThemBack()
        {
            // The input covers each escape case: backslash-colon keeps a colon inside a list item,
            // backslash-n becomes a newline, a key may contain a space, and a value of x=1:y=2
            // reads as a dictionary.
            NutFile nut = NutFile.Parse(new StringReader("port=80\nnames=a:b\\:c\nmap=x=1:y=2\nmy key=v\\nw\n"));

            Assert.Equal(80, nut.AsInt32("port", 0));
            Assert.Equal(new[] { "a", "b:c" }, nut.AsStringList("names"));
            Assert.Equal(2, nut.AsInt32Dictionary("map")["y"]);
            Assert.Equal("v\nw", nut.AsString("my key", null));
            // A missing key gives back the supplied default, while the Require form throws
            // instead.
            Assert.Equal(7, nut.AsInt32("absent", 7));
            Assert.Throws<RallevexLibException>(() => nut.RequireInt32("absent"));

            nut.SetValue("when", new DateTime(2020, 1, 2, 3, 4, 5));
            nut.SetList("nums", new[] { 1, 2 });
            // These dictionary keys contain ':' and '=', the list and pair separators, so Write
            // must escape them for the reparse below to give the same keys.
            nut.SetDictionary("odd", new Dictionary<string, int> { { "a:b", 1 }, { "c=d", 2 } });
            var text = new StringWriter();
            nut.Write(text);
            NutFile back = NutFile.Parse(new StringReader(text.ToString()));

            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), back.RequireDateTime("when"));
            Assert.Equal(new[] { 1, 2 }, back.AsInt32List("nums"));
            Assert.Equal(new Dictionary<string, int> { { "a:b", 1 }, { "c=d", 2 } }, back.AsInt32Dictionary("odd"));
        }

        [Fact]
        public void NutFileRefusesARepeatedKey()
        {
            // A second line for the same key is expected to fail the whole parse rather than
            // overwrite the first value.
            Assert.Throws<RallevexLibException>(() => NutFile.Parse(new StringReader("a=1\na=2\n"), "x.nut"));
        }

        [Fact]
        public void TempFileAndTempDirectoryAreRemovedOnDispose()
        {
            string file;
            string dir;
            // Both objects are disposed at the end of this block, so the checks after it see the
            // cleanup.
            using (var tempFile = new TempFile())
            using (var tempDir = new TempDirectory())
            {
                file = tempFile.Path;
                dir = tempDir.Path;
                // A file is written inside the directory so the test also expects a non-empty
                // directory to be removed.
                File.WriteAllText(tempDir.CombinePath("inner.txt"), "x");
                Assert.True(File.Exists(file));
                Assert.True(Directory.Exists(dir));
            }

            Assert.False(File.Exists(file));
            Assert.False(Directory.Exists(dir));
        }

        [Fact]
        public void PathBuilderJoinsSegmentsAndRestartsOnAnAbsoluteOne()
        {
            // Appends skips the empty segment and does not double the separator after "a/", giving
            // root/a/b/c.
            var path = new PathBuilder('/', "root");
            path.Appends("a/", "b", "", "c");
            Assert.Equal("root/a/b/c", path.ToString());

            // A segment that starts with the separator replaces everything built so far.
            path.Append("/d");
            Assert.Equal("/d", path.ToString());
            Assert.Equal("b", PathUtil.GetLastPart("a/b/"));
        }

        [Fact]
        public void SubStreamSeesOnlyItsWindow()
        {
            var inner = new MemoryStream(Encoding.ASCII.GetBytes("0123456789"));
            // The window begins at the inner stream's current position, here 2, and spans 4 bytes,
            // so it covers "2345".
            inner.Position = 2;
            bool disposed = false;
            var sub = new SubStream(inner, 4, s => disposed = true);

            var buf = new byte[10];
            // Asking for 10 bytes returns only the 4 left in the window.
            int read = sub.Read(buf, 0, buf.Length);

            Assert.Equal(4, read);
            Assert.Equal("2345", Encoding.ASCII.GetString(buf, 0, read));
            Assert.Throws<ArgumentException>(() => sub.Write(new byte[1], 0, 1));
            // Seeking to the end yields the window length 4, not the inner length 10.
            Assert.Equal(4, sub.Seek(0, SeekOrigin.End));
            sub.Dispose();
            Assert.True(disposed);
        }

        [Fact]
        public void RallevexXmlReaderReadsAttributesAndItems()
        {
            var settings = new XmlReaderSettings { IgnoreWhitespace = true };
            string xml = "<list count='2' on='true'><item v='1'/><item v='2'/></list>";
            using (var reader = new RallevexXmlReader(XmlReader.Create(new StringReader(xml), settings)))
            {
                // The wrapper reads attributes of the element it is on, here the root list
                // element.
                Assert.Equal(2, reader.AsInt32("count"));
                Assert.True(reader.AsBoolean("on"));
                Assert.Equal(9, reader.AsInt32("absent", 9));
                Assert.Throws<RallevexLibException>(() => reader.AsString("absent"));

                // The callback is run once for each child element and must call Skip to move past
                // it; the values come back in document order.
                IList<int> items = reader.ParseItems(r =>
                {
                    int v = r.AsInt32("v");
                    r.Skip();
                    return v;
                });

                Assert.Equal(new[] { 1, 2 }, items);
            }
        }
    }
}
