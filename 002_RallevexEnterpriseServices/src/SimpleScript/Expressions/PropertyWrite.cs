/*
 * Assigns obj.name = value. The object is computed before the value, the property is looked up by
 * name on the object's script type at run time, and the computed value is returned.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// obj.name = value; gives the value written.
    /// </summary>
    internal sealed class PropertyWrite : IExpression
    {
        private readonly IExpression mObject;
        private readonly string mPropName;
        private readonly IExpression mValue;

        public PropertyWrite(IExpression obj, string propName, IExpression value)
        {
            mObject = obj;
            mPropName = propName;
            mValue = value;
        }

        public object Compute(Runner runner)
        {
            object obj = mObject.Compute(runner);
            object value = mValue.Compute(runner);
            // The lookup runs on every Compute, because obj may hold values of different script
            // types on different runs.
            ParserTypeSystem.ResolveType(obj).GetProperty(mPropName).SetValue(runner, obj, value);
            return value;
        }

        public override string ToString()
        {
            return mObject + "." + mPropName + " = " + mValue;
        }
    }
}
