using Rallevex.Drawing;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// A range reference in a formula, such as "a1:c3".
    /// </summary>
    internal sealed class MatrixRefToken : Token
    {
        private readonly Rect mValue;

        public MatrixRefToken(Rect value, Location location)
            : base(TokenType.MatrixRef, location)
        {
            mValue = value;
        }

        public Rect Value
        {
            get { return mValue; }
        }
    }
}
