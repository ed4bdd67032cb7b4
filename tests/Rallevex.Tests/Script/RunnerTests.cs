/*
 * Tests running SimpleScript programs with Runner and reading results from its Global dictionary.
 * The cases cover arithmetic, if/elif/else, for loops with break and continue, functions with
 * their own scope and global, imports of referenced libraries, builtins, lists and dictionaries,
 * and .NET objects reached through reflection. Numbers in scripts come back as decimal, so
 * expected values carry the m suffix. Runner.Check only parses, and reports a location on error.
 */
using System.Collections;
using Rallevex.EnterpriseServices.SimpleScript;
using Xunit;

namespace Rallevex.Tests.Script
{
    public class RunnerTests
    {
        /// <summary>
        /// reflibs go to the Runner constructor, which is what lets a script's import find that
        /// library.
        /// </summary>
        private static Runner Run(string script, params string[] reflibs)
        {
            var runner = new Runner(reflibs);
            runner.Execute(script);
            return runner;
        }

        [Fact]
        public void AssignmentAndArithmetic()
        {
            Runner r = Run("a = 1 + 2 * 3\nb = (1 + 2) * 3\nc = 10 / 4 - -1\n");
            Assert.Equal(7m, r.Global["a"]);
            Assert.Equal(9m, r.Global["b"]);
            // 10 / 4 is 2.5 and subtracting -1 adds 1, giving 3.5, so division is not integer
            // division.
            Assert.Equal(3.5m, r.Global["c"]);
        }

        [Fact]
        public void IfElifElse()
        {
            Runner r = Run("x = 5\nif x > 10\n  s = \"big\"\nelif x > 3\n  s = \"mid\"\nelse\n  s = \"small\"\nend\n");
            // x = 5 fails x > 10 and passes x > 3, so only the elif branch runs.
            Assert.Equal("mid", r.Global["s"]);
        }

        [Fact]
        public void ForInRange()
        {
            Runner r = Run("total = 0\nfor i in range(5)\n    total = total + i\nend\n");
            // range(5) yields 0 to 4, summing to 10; the loop variable is not left in the global
            // scope afterwards.
            Assert.Equal(10m, r.Global["total"]);
            Assert.False(r.Global.ContainsKey("i"));
        }

        [Fact]
        public void ForInListWithBreakAndContinue()
        {
            Runner r = Run("s = 0\nfor v in [1, 2, 3, 4, 5]\n  if v == 2\n    continue\n  end\n  if v == 4\n    break\n  end\n  s = s + v\nend\n");
            // continue skips 2 and break stops at 4, so s = 1 + 3 = 4.
            Assert.Equal(4m, r.Global["s"]);
        }

        [Fact]
        public void DefReturnWithArguments()
        {
            Runner r = Run("def grade(score)\n    if score >= 90\n        return \"A\"\n    elif score >= 60\n        return \"B\"\n    else\n        return \"C\"\n    end\nend\n"
                + "result = grade(75)\ntop = grade(95)\nlow = grade(10)\n");
            Assert.Equal("B", r.Global["result"]);
            Assert.Equal("A", r.Global["top"]);
            Assert.Equal("C", r.Global["low"]);
        }

        [Fact]
        public void GlobalReachesTheOuterVariable()
        {
            Runner r = Run("count = 1\ndef add(n)\n  global count\n  count = count + n\nend\nadd(2)\nadd(3)\n");
            // global makes count inside add refer to the outer variable: 1 + 2 + 3 = 6.
            Assert.Equal(6m, r.Global["count"]);
        }

        [Fact]
        public void FunctionSeesOnlyItsOwnScope()
        {
            // Without global, a function cannot read an outer variable, so the call fails with
            // VarNotDefined.
            var ex = Assert.Throws<ExecutionException>(() => Run("outer = 1\ndef f()\n  return outer\nend\nx = f()\n"));
            Assert.Equal(ErrorCode.VarNotDefined, ex.ErrorCode);
        }

        [Fact]
        public void ImportOfReferenceLibrary()
        {
            // The "System.Xml" reflib passed to Run is what lets import System.Xml resolve
            // XmlDocument.
            Runner r = Run("import System.Xml\ndoc = XmlDocument()\ndoc.LoadXml(\"<a>hi</a>\")\ntext = doc.DocumentElement.InnerText\n", "System.Xml");
            Assert.Equal("hi", r.Global["text"]);
        }

        [Fact]
        public void ErrorStatementRaisesScriptError()
        {
            // The assignment after error never runs; the exception carries the error text as its
            // message.
            var ex = Assert.Throws<ErrorStatementException>(() => Run("x = 1\nerror \"stopped\"\ny = 2\n"));
            Assert.Equal("stopped", ex.Message);
            Assert.Equal(ErrorCode.ErrorStatement, ex.ErrorCode);
        }

        [Fact]
        public void TopLevelReturnEndsTheScript()
        {
            // The top-level return ends the script, so the second assignment never runs.
            Runner r = Run("a = 1\nreturn\na = 2\n");
            Assert.Equal(1m, r.Global["a"]);
        }

        [Fact]
        public void ListsAndDictionaries()
        {
            // d sums 3 + 5 + 2 = 10; lst goes [1, 2], then [1, 2, 10], then [7, 1, 2, 10], then
            // [7, 9, 2, 10], so count is 4 and first is 7 + 9 = 16.
            Runner r = Run("d = {\"apple\": 3, \"pear\": 5}\nd[\"plum\"] = 2\nn = 0\nfor k in d.keys\n    n = n + d[k]\nend\n"
                + "lst = [1, 2]\nlst.append(n)\nlst.insert(0, 7)\nlst[1] = 9\ncount = lst.length\nfirst = lst[0] + lst[1]\nhas = d.hasKey(\"pear\")\n");
            Assert.Equal(10m, r.Global["n"]);
            Assert.Equal(4m, r.Global["count"]);
            Assert.Equal(16m, r.Global["first"]);
            Assert.Equal(true, r.Global["has"]);
            Assert.Equal(new object[] { 7m, 9m, 2m, 10m }, ((ArrayList)r.Global["lst"]).ToArray());
        }

        [Fact]
        public void ExcelLikeBuiltins()
        {
            // ROUND(2.345, 2) gives 2.35, DATEDIFF gives the 60 days between the two dates, and
            // FLOOR(2.7) + CELLING(2.1) is 2 + 3 = 5.
            Runner r = Run("a = LEN(\"abc\")\nb = IF(1 > 2, \"x\", \"y\")\nc = ROUND(2.345, 2)\n"
                + "d = DATEDIFF(DATE(2024, 1, 1), DATE(2024, 3, 1))\ne = FORMAT(\"{0}-{1}\", [1, \"a\"])\nf = FLOOR(2.7) + CELLING(2.1)\n");
            Assert.Equal(3m, r.Global["a"]);
            Assert.Equal("y", r.Global["b"]);
            Assert.Equal(2.35m, r.Global["c"]);
            Assert.Equal(60m, r.Global["d"]);
            Assert.Equal("1-a", r.Global["e"]);
            Assert.Equal(5m, r.Global["f"]);
        }

        public class Account
        {
            public decimal Balance { get; set; }

            public void Deposit(decimal amount)
            {
                Balance += amount;
            }
        }

        [Fact]
        public void DotNetObjectThroughReflection()
        {
            var runner = new Runner();
            var account = new Account();
            // The object goes into Global directly, and the script calls Deposit and sets Balance
            // on that same instance, so 5 * 2 = 10 shows in both account and Global.
            runner.Global["acct"] = account;
            runner.Execute("acct.Deposit(5)\nacct.Balance = acct.Balance * 2\nb = acct.Balance\n");
            Assert.Equal(10m, account.Balance);
            Assert.Equal(10m, runner.Global["b"]);
        }

        [Fact]
        public void ScriptTypeMembers()
        {
            // DateTime, Bool and Dictionary are script types; year comes back as a decimal like
            // other numbers.
            Runner r = Run("d = DateTime(2024, 2, 29)\ny = d.year\nt = Bool.True\nn = Dictionary()\nn[1] = \"one\"\nv = n[1]\n");
            Assert.Equal(2024m, r.Global["y"]);
            Assert.Equal(true, r.Global["t"]);
            Assert.Equal("one", r.Global["v"]);
        }

        [Fact]
        public void CheckAcceptsGoodScript()
        {
            // Check only parses: f is not defined, yet the script passes, and a named argument
            // such as key = 2 is accepted syntax.
            Runner.Check("x = 1\nif x > 0\n  y = f(x, key = 2)\nend\n");
        }

        [Fact]
        public void CheckReportsSyntaxErrorWithLocation()
        {
            var ex = Assert.Throws<SyntaxException>(() => Runner.Check("x = 1\ny = (2 + \n"));
            Assert.Equal(ErrorCode.ParseError, ex.ErrorCode);
            // Locations count lines and columns from zero, so the open expression on the second
            // line is at (1, 7), and the message ends with the same text.
            Assert.Equal("(1, 7)", ex.Location.ToString());
            Assert.EndsWith("(1, 7)", ex.Message);
        }
    }
}
