/*
 * Assigns obj[index] = value. The three operands are computed left to right, the index property is
 * taken from the script type of the computed object, and the written value is returned as the
 * expression's result.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// obj[index] = value; gives the value written.
    /// </summary>
    internal sealed class IndexPropertyWrite : IExpression
    {
        private readonly IExpression mObject;
        private readonly IExpression mIndex;
        private readonly IExpression mValue;

        public IndexPropertyWrite(IExpression obj, IExpression index, IExpression value)
        {
            mObject = obj;
            mIndex = index;
            mValue = value;
        }

        public object Compute(Runner runner)
        {
            object obj = mObject.Compute(runner);
            object index = mIndex.Compute(runner);
            object value = mValue.Compute(runner);
            // The type is resolved from the object's run-time value, so which setter runs depends
            // on what obj holds at that moment.
            ParserTypeSystem.ResolveType(obj).IndexProperty.SetValue(runner, obj, index, value);
            return value;
        }

        public override string ToString()
        {
            return mObject + "[" + mIndex + "] = " + mValue;
        }
    }
}
