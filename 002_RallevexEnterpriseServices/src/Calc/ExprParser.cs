using Rallevex.EnterpriseServices.SimpleScript;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Parses a formula: a script expression whose operands may also be cell references (a1) and
    /// ranges (a1:b2).
    /// </summary>
    internal sealed class ExprParser : ExprParserBase
    {
        public ExprParser(ListBuffer<Token> list)
            : base(list, new GlobalVarTracker())
        {
        }

        /// <summary>
        /// A formula is the whole line, so a symbol left after the expression is a syntax error.
        /// </summary>
        public override IExpression Parse()
        {
            return doParse();
        }

        protected override IExpression ParseSubExpr()
        {
            if (!mList.EOF)
            {
                var cell = mList.Current as CellRefToken;
                if (cell != null)
                {
                    mList.Inc();
                    return new CellRef(cell.Value);
                }
                var matrix = mList.Current as MatrixRefToken;
                if (matrix != null)
                {
                    mList.Inc();
                    return new MatrixRef(matrix.Value);
                }
            }
            return base.ParseSubExpr();
        }
    }
}
