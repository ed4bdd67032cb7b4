/*
 * Reads obj[index]. The object is computed before the index, the index property is taken from the
 * script type of the object's current value, and its result goes through TypeMarshal.Normalize.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// obj[index], through the index property of the object's script type.
    /// </summary>
    internal sealed class IndexPropertyRead : IExpression
    {
        private readonly IExpression mObject;
        private readonly IExpression mIndex;

        public IndexPropertyRead(IExpression obj, IExpression index)
        {
            mObject = obj;
            mIndex = index;
        }

        public IExpression Object
        {
            get { return mObject; }
        }

        public IExpression Index
        {
            get { return mIndex; }
        }

        public object Compute(Runner runner)
        {
            // The order matters when the operands have side effects: obj is computed first, index
            // second.
            object obj = Object.Compute(runner);
            object index = Index.Compute(runner);
            return TypeMarshal.Normalize(ParserTypeSystem.ResolveType(obj).IndexProperty.GetValue(runner, obj, index));
        }

        public override string ToString()
        {
            return Object + "[" + Index + "]";
        }
    }
}
