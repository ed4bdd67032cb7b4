/*
 * Reads a property of a script value at run time. The object expression is computed first, then
 * the property is looked up by name on that value's script type, so one node serves any object
 * type, including .NET objects that are registered on first use.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// obj.name, through the property of the object's script type found at run time.
    /// </summary>
    internal sealed class PropertyRead : IExpression
    {
        private readonly IExpression mObject;
        private readonly string mPropName;

        public PropertyRead(IExpression obj, string propName)
        {
            mObject = obj;
            mPropName = propName;
        }

        public IExpression Object
        {
            get { return mObject; }
        }

        public string PropName
        {
            get { return mPropName; }
        }

        public object Compute(Runner runner)
        {
            object obj = Object.Compute(runner);
            // The object itself is passed as the getter's argument, and the result is normalized
            // so that a .NET number comes back as a decimal.
            return TypeMarshal.Normalize(ParserTypeSystem.ResolveType(obj).GetProperty(PropName).GetValue(runner, obj));
        }

        public override string ToString()
        {
            return Object + "." + PropName;
        }
    }
}
