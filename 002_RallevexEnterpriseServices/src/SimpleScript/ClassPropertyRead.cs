/*
 * An expression node for a class property that was resolved while parsing. Compute reads the
 * property's value through the runner and returns it after TypeMarshal.Normalize.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Type.name, a class property resolved while parsing.
    /// </summary>
    internal sealed class ClassPropertyRead : IExpression
    {
        private readonly PropertyDef mProperty;

        public ClassPropertyRead(PropertyDef property)
        {
            mProperty = property;
        }

        public PropertyDef Property
        {
            get { return mProperty; }
        }

        public object Compute(Runner runner)
        {
            return TypeMarshal.Normalize(Property.GetValue(runner));
        }

        public override string ToString()
        {
            // BinExprBase.ToString prints its operands through this, so this node shows up there
            // as the property's own text.
            return Property.ToString();
        }
    }
}
