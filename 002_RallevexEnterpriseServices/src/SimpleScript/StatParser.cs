/*
 * Turns script text into an IStatement tree. The Tokenizer yields a buffer of token buffers, and
 * each statement parser consumes one inner buffer, handing expressions to ExprParser.
 * ExpectedEndofLine then moves mScript on to the next buffer. Nested bodies of if, for and def
 * recurse through ParseCompound until an end symbol. Parser state spans the whole script:
 * mGlobalVarTracker is pushed per function, mInLoop tracks loop nesting for break and continue,
 * and mTypeSystem takes imports in script order. Parsed trees are cached by reflib list and script
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

using Rallevex.Json;

namespace Rallevex.EnterpriseServices.SimpleScript {
    using Parsers;

    internal sealed class StatParser {
        private readonly ListBuffer<ListBuffer<Token>> mScript;
        private readonly ParserTypeSystem mTypeSystem;

        public static IStatement Parse(string script) {
            return Parse(script, new string[] { });
        }

        /// <summary>
        /// Keyed by the reflibs and the script text, as the reflibs decide which types resolve.
        /// </summary>
        private static readonly LruCache<Tuple<string, string>, IStatement> mCache = new(100, null, null);

        public static IStatement Parse(string script, string[] reflibs) {
            // The key joins the reflibs with newlines, so the same script with different reflibs
            // is parsed and cached separately. Each cache miss also registers ResetCache with
            // ResetUtil before parsing.
            return mCache.Get(Tuple.Create(string.Join("\n", reflibs), script), x => {
                ResetUtil.Add(ResetCache);
                return new StatParser(script, reflibs).Parse();
            });
        }

        private static void ResetCache() {
            mCache.Clear();
        }

        private readonly GlobalVarTracker mGlobalVarTracker = new();

        /// <summary>
        /// Entered and left around each for body, and read through its bool conversion to check
        /// whether parsing is inside a loop.
        /// </summary>
        private readonly LoopBlock mInLoop = new();

        private StatParser(string script, string[] refLibs) {
            mTypeSystem = new ParserTypeSystem(refLibs);

            mScript = new Tokenizer(script).Parse();
        }

        /// <summary>
        /// Reads statements until the Eof symbol. ParseCompound assigns result on every return
        /// path, so the null-forgiving operator holds.
        /// </summary>
        private IStatement Parse() {
            ParseCompound(out IStatement? result, Symbol.Eof);
            return result!;
        }

        /// <summary>
        /// Drops statements that are reference-equal to Stat.Nop(), as produced by import and
        /// global. No statements left gives Nop, exactly one is returned unwrapped, and more become
        /// a Compound.
        /// </summary>
        private static IStatement SmartReturn(List<IStatement> compound) {
            compound.RemoveAll(stat => ReferenceEquals(stat, Stat.Nop()));

            if (compound.Count == 0) {
                return Stat.Nop();
            } else if (compound.Count == 1) {
                return compound[0];
            }

            return Stat.Compound(compound.ToArray());
        }

        /// <summary>
        /// Returns which end symbol closed the block, so doAsIf can branch on it. The end symbol is
        /// consumed, and the rest of its buffer must be empty except after elif, whose condition
        /// follows on the same line and is parsed by doAsIf. Reaching Eof while it is not among
        /// endSymbols throws an error listing the expected symbols.
        /// </summary>
        private Symbol ParseCompound(out IStatement? result, params Symbol[] endSymbols) {
            List<IStatement> stats = new();

            while (true) {
                if (mScript.Current.Current is SymbolToken op) {
                    Symbol sym = op.Value;
                    if (ScriptUtil.Contains(endSymbols, sym)) {
                        mScript.Current.Inc();

                        if (sym != Symbol.Elif)
                            ExpectedEndofLine();
                        result = SmartReturn(stats);
                        return sym;
                    } else if (sym == Symbol.Eof) {
                        throw new SyntaxException(ErrorCode.ParseError,
                            "缺少'" + string.Join(", ", endSymbols.Select(ScriptUtil.SymbolToString)) + "'。",
                            new Location(mScript.Pos, 0));
                    }
                }

                stats.Add(ParseOne());
            }
        }

        private IStatement ParseOne() {
            IStatement? t;
            // The order matters. AsAssign runs first and rewinds the buffer when the line is not
            // an assignment. Each keyword parser returns null without consuming anything when its
            // keyword is absent. AsFunctionCall comes last because it throws for anything that is
            // not a call.
            if ((t = AsAssign()) != null
                || (t = AsIf()) != null
                || (t = AsError()) != null
                || (t = AsFor()) != null
                || (t = AsBreak()) != null
                || (t = AsContinue()) != null
                || (t = AsImport()) != null
                || (t = AsGlobal()) != null
                || (t = AsFunctionDef()) != null
                || (t = AsReturn()) != null
                || (t = AsFunctionCall()) != null)
                return t;
            else throw new SyntaxException(ErrorCode.ParseError, "语法错误", new Location(mScript.Pos, 0));
        }

        // global varname
        private IStatement? AsGlobal() {
            if (!ScriptUtil.IsSymbol(mScript.Current, Symbol.Global)) {
                return null;
            }

            string name = ScriptUtil.AsIdentify(mScript.Current);
            ExpectedEndofLine();

            // The name is recorded in the tracker's current scope; the statement itself becomes a
            // Nop that SmartReturn removes.
            mGlobalVarTracker.MarkGlobal(name);

            return Stat.Nop();
        }

        // return expr
        private IStatement? AsReturn() {
            if (!ScriptUtil.IsSymbol(mScript.Current, Symbol.Return)) {
                return null;
            }

            IExpression result;
            // A bare return with nothing after the keyword returns a null value expression.
            if (mScript.Current.EOF) {
                result = Expr.ValueRef(null);
            } else {
                result = new ExprParser(mScript.Current, mTypeSystem, mGlobalVarTracker).Parse();
            }
            ExpectedEndofLine();

            return Stat.Return(result);
        }

        // def funcName(arg1[args]) ... end
        private IStatement? AsFunctionDef() {
            if (!ScriptUtil.IsSymbol(mScript.Current, Symbol.Def)) {
                return null;
            }

            ListBuffer<Token> script = mScript.Current;
            string funcname = ScriptUtil.AsIdentify(script);
            ScriptUtil.AsSymbol(script, Symbol.ParenOpen);

            // Continues after the consumed '(' and reads through ')'. For example, "def f(a, b)"
            // gives ["a", "b"] and "def f()" gives an empty array.
            string[] args = ParseArgList(mScript.Current);

            ExpectedEndofLine();

            // A separate tracker scope for the body; Pop in finally keeps the push/pop pairs
            // balanced even when the body throws.
            mGlobalVarTracker.Push();
            IStatement? block;
            try {
                _ = ParseCompound(out block, Symbol.End);
            } finally {
                mGlobalVarTracker.Pop();
            }
            return Stat.FunctionDef(new CustomFunction(funcname, args, block!));
        }

        private static string[] ParseArgList(ListBuffer<Token> list) {
            return ScriptUtil.ParseList(new List<string>(), list, Symbol.ParenClose, (result, alist) => {
                result.Add(ScriptUtil.AsIdentify(alist));
            }).ToArray();
        }

        // import name.space
        private IStatement? AsImport() {
            if (ScriptUtil.IsSymbol(mScript.Current, Symbol.Import)) {
                string ns = ScriptUtil.AsDotedIdentify(mScript.Current);
                ExpectedEndofLine();
                // The import is applied to this parser's type system while parsing, in script
                // order.
                mTypeSystem.Import(ns);
                return Stat.Nop();
            }

            return null;
        }

        /// <summary>
        /// Every statement must use up its token buffer before the parser advances to the next one.
        /// Leftover tokens raise an error located at the first one left.
        /// </summary>
        private void ExpectedEndofLine() {
            if (mScript.Current.EOF) {
                _ = mScript.Inc();
            } else {
                throw new SyntaxException(ErrorCode.ParseError, "期望行结束。", mScript.Current.CurrentOrLast.Location);
            }
        }

        private IStatement? AsBreakContinue(Symbol symbol, IStatement stat) {
            if (ScriptUtil.IsSymbol(mScript.Current, symbol)) {
                // break and continue outside any for body are rejected at parse time rather than
                // at run time.
                if (!(bool)mInLoop) {
                    throw new SyntaxException(ErrorCode.ParseError, "break/continue必须在循环语句中。",
                        mScript.Current.CurrentOrLast.Location);
                }

                ExpectedEndofLine();
                return stat;
            }

            return null;
        }

        private IStatement? AsContinue() {
            return AsBreakContinue(Symbol.Continue, Stat.Continue());
        }

        private IStatement? AsBreak() {
            return AsBreakContinue(Symbol.Break, Stat.Break());
        }

        private IStatement? AsFunctionCall() {
            ListBuffer<Token> script = mScript.Current;
            // Parses the whole buffer as one expression. Only a function call is accepted as a
            // statement, so any other expression throws.
            var expr = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();

            if (expr is not FunctionCallExpr fnCallExpr) {
                throw new SyntaxException(ErrorCode.ParseError, "语法错误，只有函数可以作为语句使用。",
                    new Location(mScript.Pos, 0));
            }

            ExpectedEndofLine();

            return Stat.Expression(fnCallExpr);
        }

        private IStatement? AsError() {
            ListBuffer<Token> script = mScript.Current;
            // Requires the keyword plus at least one more token. With fewer tokens this parser
            // declines without consuming, and later parsers get the line.
            if (script.Remains >= 2 && ScriptUtil.IsSymbol(script, Symbol.Error)) {
                var expr = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();
                ExpectedEndofLine();
                return Stat.Error(expr);
            }

            return null;
        }

        /// <summary>
        /// The left side is parsed speculatively: a syntax error or a missing '=' returns false so
        /// the caller can rewind. Once '=' is consumed, errors on the right side propagate. The
        /// left expression's kind picks the assignment target; for example, "a[i] = 1" parses the
        /// left as an IndexPropertyRead and becomes LeftValue.IndexProperty. Any other kind, such
        /// as a call, throws.
        /// </summary>
        private bool TryAsAssign(out IStatement? result) {
            ListBuffer<Token> script = mScript.Current;
            IExpression left;

            try {
                left = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();
            } catch (SyntaxException) {
                result = null;
                return false;
            }

            if (!ScriptUtil.IsSymbol(script, Symbol.Assign)) {
                result = null;
                return false;
            }

            IExpression right = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();

            ExpectedEndofLine();

            if (left is VarRef vr) {
                result = Stat.Assign(LeftValue.Var(vr.VarName, vr.IsGlobal), right);
                return true;
            }

            if (left is IndexPropertyRead ipr) {
                result = Stat.Assign(LeftValue.IndexProperty(ipr.Object, ipr.Index), right);
                return true;
            }

            if (left is PropertyRead prop) {
                result = Stat.Assign(LeftValue.Property(prop.Object, prop.PropName), right);
                return true;
            }

            if (left is ClassPropertyRead cpr) {
                result = Stat.Assign(LeftValue.ClassProperty(cpr.Property), right);
                return true;
            }

            throw new SyntaxException(ErrorCode.ParseError, "语法错误，赋值语句左侧不可赋值。",
                new Location(mScript.Pos, 0));
        }

        private IStatement? AsAssign() {
            ListBuffer<Token> script = mScript.Current;
            // An assignment needs at least a target, '=' and a value, so buffers with fewer than
            // three tokens skip the speculative parse.
            if (script.Remains < 3) {
                return null;
            }

            IStatement? result = null;
            if (TryAsAssign(out result)) {
                return result;
            }

            // Rewinds to the buffer's start so the next parser sees the line unconsumed; this
            // relies on each statement beginning at position 0 of its buffer.
            script.RestorePos(0);
            return null;
        }

        private IStatement? AsFor() {
            ListBuffer<Token> script = mScript.Current;
            if (!ScriptUtil.IsSymbol(script, Symbol.For)) {
                return null;
            }

            string varName = ScriptUtil.AsIdentify(script);
            ScriptUtil.AsSymbol(script, Symbol.In);
            IExpression collection = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();

            ExpectedEndofLine();

            // Leave runs in finally so the loop depth stays correct if the body throws.
            mInLoop.Enter();
            IStatement? block;
            try {
                _ = ParseCompound(out block, Symbol.End);
            } finally {
                mInLoop.Leave();
            }
            return Stat.For(varName, collection, block!);
        }

        private IStatement? AsIf() {
            if (ScriptUtil.IsSymbol(mScript.Current, Symbol.If)) {
                return doAsIf();
            }

            return null;
        }

        /// <summary>
        /// Runs after 'if' or 'elif' has been consumed. It parses the condition, then the body up
        /// to else, elif or end. An elif recurses into the else branch and shares the single
        /// closing end. For example, "if a / x / elif b / y / end" gives If(a, x, If(b, y, Nop)).
        /// </summary>
        private IStatement doAsIf() {
            ListBuffer<Token> script = mScript.Current;
            var expr = new ExprParser(script, mTypeSystem, mGlobalVarTracker).Parse();
            ExpectedEndofLine();

            var result = ParseCompound(out IStatement? stat1, Symbol.Else, Symbol.Elif, Symbol.End);

            IStatement result2;

            switch (result) {
                case Symbol.End: {
                    result2 = Stat.If(expr, stat1!, Stat.Nop());
                    break;
                }
                case Symbol.Else: {
                    ParseCompound(out IStatement? stat2, Symbol.End);
                    result2 = Stat.If(expr, stat1!, stat2!);
                    break;
                }
                case Symbol.Elif: {
                    result2 = Stat.If(expr, stat1!, doAsIf());
                    break;
                }
                // Unreachable in practice, since ParseCompound returns only one of the three
                // symbols it was given.
                default:
                    throw new RallevexLibException(
                        "Internal error: 087AC095-46FE-4277-8B93-265EF8DE5D71");
            }

            return result2;
        }
    }
}
