/*
 * Assigns to a class property bound while parsing. The value expression is computed once and
 * stored through PropertyDef.SetValue, and that same value is returned, so the assignment can
 * itself be used as an expression.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Type.name = value; gives the value written.
    /// </summary>
    internal sealed class ClassPropertyWrite : IExpression
    {
        private readonly PropertyDef mProperty;
        private readonly IExpression mValue;

        public ClassPropertyWrite(PropertyDef property, IExpression value)
        {
            mProperty = property;
            mValue = value;
        }

        public object Compute(Runner runner)
        {
            object value = mValue.Compute(runner);
            mProperty.SetValue(runner, value);
            return value;
        }

        public override string ToString()
        {
            return mProperty + " = " + mValue;
        }
    }
}
