/*
 * Builds the target of an assignment. A variable keeps its name and global flag, while each other
 * target wraps a function that turns the value expression into the matching write expression.
 * Object and index expressions are captured now and are computed only when that write runs.
 */
using Rallevex.EnterpriseServices.SimpleScript.Statements;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Factory for the targets of an assignment: a variable, obj[index], obj.name or Type.name.
    /// </summary>
    internal static class LeftValue
    {
        public static ILeftValue Var(string name, bool global)
        {
            return new VarLeftValue(name, global);
        }

        public static ILeftValue IndexProperty(IExpression obj, IExpression index)
        {
            return new WriteLeftValue(value => Expr.IndexPropertyWrite(obj, index, value));
        }

        public static ILeftValue Property(IExpression obj, string name)
        {
            return new WriteLeftValue(value => Expr.PropertyWrite(obj, name, value));
        }

        public static ILeftValue ClassProperty(PropertyDef property)
        {
            return new WriteLeftValue(value => Expr.ClassPropertyWrite(property, value));
        }
    }
}
