/*
 * Checks the text PPrint makes for a nested object graph, and how it wraps lines at a given width.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class PPrintTests
    {
        private sealed class Node : IPPrintable
        {
            public object ToPPrintable()
            {
                // The printable form stands in for the node, so the node prints as the array
                // returned here.
                return new object[] { "leaf", 2 };
            }
        }

        [Fact]
        public void PrintsAnObjectGraph()
        {
            var graph = new object[] { 1, "a\"b", new Node(), new List<int> { 3, 4 }, new Dictionary<string, int> { { "k", 5 } } };

            string text = PPrint.ToString(graph);

            // Arrays print with their type name, lists inside brackets, dictionaries as key:value
            // pairs inside braces, and strings in quotes with escapes.
            Assert.Equal("System.Object[1, \"a\\\"b\", System.Object[\"leaf\", 2], [3, 4], {\"k\":5}]", text);
        }

        [Fact]
        public void WrapsWhenWiderThanWidth()
        {
            // Width 10 is narrower than the one-line form, so each element after the first goes on
            // its own line, indented by one space.
            string text = PPrint.ToString(new List<string> { "alpha", "beta", "gamma" }, 10);

            string nl = Environment.NewLine;
            Assert.Equal("[\"alpha\"," + nl + " \"beta\"," + nl + " \"gamma\"]" + nl, text);
        }
    }
}
