/*
 * Builds the statement nodes the parser produces, with one factory method per statement kind. Most
 * methods wrap their arguments in a new node. Nop, Break and Continue take no arguments and hand
 * back shared instances instead.
 */
using Rallevex.EnterpriseServices.SimpleScript.Statements;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Factory for statement nodes.
    /// </summary>
    internal static class Stat
    {
        /// <summary>
        /// Always the same instance, so the parser can drop it by reference.
        /// </summary>
        public static IStatement Nop()
        {
            return EmptyStat.Empty;
        }

        public static IStatement Compound(IStatement[] statements)
        {
            return new CompoundStat(statements);
        }

        public static IStatement If(IExpression cond, IStatement truePart, IStatement falsePart)
        {
            return new IfStat(cond, truePart, falsePart);
        }

        public static IStatement Assign(ILeftValue lvar, IExpression value)
        {
            return new AssignStat(lvar, value);
        }

        /// <summary>
        /// Like Nop, Break and Continue return one shared node rather than a new node on each call.
        /// </summary>
        public static IStatement Break()
        {
            return BreakStat.Default;
        }

        public static IStatement Continue()
        {
            return ContinueStat.Default;
        }

        public static IStatement Error(IExpression msg)
        {
            return new ErrorStat(msg);
        }

        public static IStatement Expression(IExpression expr)
        {
            return new ExpressionStat(expr);
        }

        public static IStatement For(string loopVar, IExpression listExpr, IStatement body)
        {
            return new ForStat(loopVar, listExpr, body);
        }

        /// <summary>
        /// The function is only defined on the runner when the returned statement executes, not
        /// when this node is built.
        /// </summary>
        public static IStatement FunctionDef(CustomFunction function)
        {
            return new FunctionDefStat(function);
        }

        /// <summary>
        /// When the returned node executes, it ends the function by throwing ReturnException with
        /// the computed value.
        /// </summary>
        public static IStatement Return(IExpression result)
        {
            return new ReturnStat(result);
        }
    }
}
