using System;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// Line and column of a token in parsed text; appended to syntax error messages.
    /// </summary>
    [Serializable]
    public struct Location
    {
        private readonly int mLine;
        private readonly int mColumn;

        public Location(int line, int column)
        {
            mLine = line;
            mColumn = column;
        }

        public override string ToString()
        {
            return string.Format("({0}, {1})", mLine, mColumn);
        }
    }
}
