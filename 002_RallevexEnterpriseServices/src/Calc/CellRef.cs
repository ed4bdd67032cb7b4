using Rallevex.Drawing;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Reads the value of one cell of the sheet that computes the formula.
    /// </summary>
    internal sealed class CellRef : IExpression
    {
        private readonly Point mIndex;

        public CellRef(Point index)
        {
            mIndex = index;
        }

        public Point Index
        {
            get { return mIndex; }
        }

        public object Compute(Runner runner)
        {
            return ((Sheet)runner)[mIndex].Value;
        }
    }
}
