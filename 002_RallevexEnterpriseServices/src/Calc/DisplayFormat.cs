using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Format entry that gives a display format string (as for ToString, e.g. "0.00" or
    /// "yyyy-MM-dd") to a block of cells.
    /// </summary>
    public class DisplayFormat : Format
    {
        private readonly string mFormat;

        public DisplayFormat(Rect block, string format)
            : base(FormatType.Display, block)
        {
            mFormat = format;
        }

        public string Format
        {
            get { return mFormat; }
        }
    }
}
