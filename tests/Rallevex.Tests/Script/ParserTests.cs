/*
 * Tests the SimpleScript parser through Runner. Expressions are evaluated by running a two-line
 * script and reading the global r. Runner.Check must reject malformed scripts with ParseError.
 * Execute must raise ExecutionException with a specific code for scripts that parse but fail when
 * run.
 */
using Rallevex.EnterpriseServices.SimpleScript;
using Xunit;

namespace Rallevex.Tests.Script
{
    public class ParserTests
    {
        /// <summary>
        /// The script first defines b = [10, 20] so expressions can index a list; indexes start at
        /// zero, so b[1] is 20.
        /// </summary>
        private static object Eval(string expr)
        {
            var runner = new Runner();
            runner.Execute("b = [10, 20]\nr = " + expr + "\n");
            return runner.Global["r"];
        }

        [Theory]
        [InlineData("2 * 3 + 1", 7)]
        [InlineData("1 + 2 * 3 - 4", 3)]
        [InlineData("10 - 2 - 3", 5)]
        [InlineData("12 / 2 / 3", 2)]
        [InlineData("-2 * 3", -6)]
        [InlineData("1 + b[1]", 21)]
        [InlineData("(1 + 2) * (3 + 1)", 12)]
        public void ArithmeticPrecedence(string expr, int expected)
        {
            // Numbers come back as decimal, so the int case is converted before comparing; "12 / 2
            // / 3" groups left, (12 / 2) / 3 = 2.
            Assert.Equal((decimal)expected, Eval(expr));
        }

        [Theory]
        [InlineData("1 < 2 + 3 * 4", true)]
        [InlineData("2 * 3 == 6", true)]
        [InlineData("1 <> 1", false)]
        [InlineData("not (1 > 2)", true)]
        [InlineData("(1 < 2) and (3 > 4)", false)]
        [InlineData("(1 > 2) or (3 > 2)", true)]
        [InlineData("nil == nil", true)]
        public void ComparisonAndLogic(string expr, bool expected)
        {
            // "1 < 2 + 3 * 4" compares 1 with 14, so arithmetic binds tighter than comparison;
            // and, or and not work on the parenthesised booleans.
            Assert.Equal(expected, Eval(expr));
        }

        [Fact]
        public void TokenizerRules()
        {
            var runner = new Runner();
            // Covers a comment line, CRLF, an escaped quote inside a string, a backslash
            // continuation and a blank line; n is 3 only if the continuation joins "1 +" with "2".
            runner.Execute("# comment\r\ns = \"a\\\"b\"\nn = 1 + \\\n  2\n\nok = true\n");
            Assert.Equal("a\"b", runner.Global["s"]);
            Assert.Equal(3m, runner.Global["n"]);
            Assert.Equal(true, runner.Global["ok"]);
        }

        [Theory]
        [InlineData("x = 1 $ 2\n")]
        [InlineData("x = 1 +\n")]
        [InlineData("a = 1\na + 1\n")]
        [InlineData("break\n")]
        [InlineData("for i in range(3)\n  x = i\n")]
        [InlineData("x = \"open\n")]
        [InlineData("x = 1\n  # indented comment\n")]
        [InlineData("x = [1, 2\n")]
        [InlineData("x = DateTime(1)\n")]
        public void SyntaxErrors(string script)
        {
            // Check alone, without running, must reject each script, such as an unterminated
            // string, an unclosed list or a for without end.
            var ex = Assert.Throws<SyntaxException>(() => Runner.Check(script));
            Assert.Equal(ErrorCode.ParseError, ex.ErrorCode);
        }

        [Theory]
        [InlineData("y = z + 1\n", ErrorCode.VarNotDefined)]
        [InlineData("y = nosuch(1)\n", ErrorCode.FuncNotExists)]
        [InlineData("y = LEN(\"a\", \"b\")\n", ErrorCode.MisParameterCount)]
        [InlineData("def f(a)\n  return a\nend\ny = f(1, 2)\n", ErrorCode.MisParameterCount)]
        [InlineData("y = [1].nosuch(1)\n", ErrorCode.FuncNotExists)]
        [InlineData("y = 1 / 0\n", ErrorCode.DivideByZero)]
        [InlineData("for x in 5\nend\n", ErrorCode.RequireList)]
        public void ExecutionErrors(string script, ErrorCode code)
        {
            // These scripts parse, so the code comes from running them: "1 / 0" gives DivideByZero
            // and "for x in 5" gives RequireList.
            var ex = Assert.Throws<ExecutionException>(() => new Runner().Execute(script));
            Assert.Equal(code, ex.ErrorCode);
        }
    }
}
