using Rallevex.Drawing;
using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// A cell reference in a formula, such as "b3".
    /// </summary>
    internal sealed class CellRefToken : Token
    {
        private readonly Point mValue;

        public CellRefToken(Point value, Location location)
            : base(TokenType.CellRef, location)
        {
            mValue = value;
        }

        public Point Value
        {
            get { return mValue; }
        }
    }
}
