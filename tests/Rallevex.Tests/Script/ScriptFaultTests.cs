using System;
using System.Xml;
using Rallevex.EnterpriseServices.SimpleScript;
using Xunit;

namespace Rallevex.Tests.Script
{
    public class Gauge
    {
        public Gauge(string spec)
        {
            throw new FormatException(spec);
        }
    }

    public class ScriptFaultTests
    {
        public class Book
        {
            public void Post(string account, decimal amount)
            {
                throw new InvalidOperationException("closed");
            }
        }

        [Fact(DisplayName = "SimpleScript parsing")]
        public void SimpleScriptParsing()
        {
            // and/or bind looser than comparisons, or looser than and
            var r = new Runner();
            r.Execute("p1 = 3 > 1 and 2 < 1\np2 = 1 == 1 and 2 == 2\np3 = 1 == 1 or 1 == 2 and 1 == 2\n");
            Assert.Equal(new object[] { false, true, true }, new[] { r.Global["p1"], r.Global["p2"], r.Global["p3"] });

            // an identifier's column is counted from its line
            Assert.Equal("(1, 6)", Assert.Throws<SyntaxException>(() => Runner.Check("a = 1\nb = a c\n")).Location.ToString());

            // a malformed number
            Assert.Equal("(0, 4)", Assert.Throws<SyntaxException>(() => Runner.Check("b = 1.2.3\n")).Location.ToString());

            // a line that assigns to a literal
            Assert.Throws<SyntaxException>(() => Runner.Check("1 = 2\nstr(1)\n"));

            // a type with two one-argument constructors
            r.Execute("import System.Text\nsb = StringBuilder()\n");
            Assert.IsType<System.Text.StringBuilder>(r.Global["sb"]);
        }

        [Fact(DisplayName = "SimpleScript running")]
        public void SimpleScriptRunning()
        {
            // a def runs again on the same Runner; the later def wins
            var r = new Runner();
            r.Execute("def twice(x)\n  return x * 2\nend\n");
            r.Execute("def twice(x)\n  return x * 3\nend\nt = twice(2)\n");
            Assert.Equal(6m, r.Global["t"]);

            // equality by value
            r.Execute("e1 = 0 == false\ne2 = 1 == true\ne3 = 1 != true\n");
            Assert.Equal(new object[] { false, false, true }, new[] { r.Global["e1"], r.Global["e2"], r.Global["e3"] });
            r.Global["qty"] = 6;
            r.Execute("q1 = qty == 6\nq2 = qty != 6\n");
            Assert.Equal(new object[] { true, false }, new[] { r.Global["q1"], r.Global["q2"] });

            // the parse cache keys on the reflibs too
            const string xml = "import System.Xml\nxdoc = XmlDocument()\n";
            Assert.Equal(ErrorCode.FuncNotExists, Assert.Throws<ExecutionException>(() => new Runner().Execute(xml)).ErrorCode);
            r = new Runner(typeof(XmlDocument).Assembly.FullName);
            r.Execute(xml);
            Assert.IsType<XmlDocument>(r.Global["xdoc"]);

            // errors of builtins and .NET methods arrive unwrapped
            Assert.Equal(ErrorCode.FunctionError, Assert.Throws<ExecutionException>(() => r.Execute("d = DATE(2023, 2, 30)\n")).ErrorCode);
            r.Global["book"] = new Book();
            Assert.Equal("closed", Assert.Throws<InvalidOperationException>(() => r.Execute("book.Post(\"cash\", 1)\n")).Message);
            // and so do those of .NET constructors
            var gauge = new Runner(typeof(Gauge).Assembly.FullName);
            Assert.Equal("bad", Assert.Throws<FormatException>(() => gauge.Execute("import Rallevex.Tests.Script\ng = Gauge(\"bad\")\n")).Message);

            // a short reflib name loads its library
            var lib = new Runner("System.Configuration.Install");
            lib.Execute("import System.Configuration.Install\ninst = Installer()\n");
            Assert.Equal("System.Configuration.Install.Installer", lib.Global["inst"].GetType().FullName);

            // the receiver is not counted in the argument-count message
            Assert.Contains("期望2个参数，实际1个参数", Assert.Throws<ExecutionException>(() => r.Execute("book.Post(\"cash\")\n")).Message);
        }
    }
}
