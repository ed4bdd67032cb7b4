using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
    /// <summary>
    /// Format entry that gives a font name and size to a block of cells.
    /// </summary>
    public class Font : Format
    {
        private readonly string mName;
        private readonly decimal mSize;

        public Font(Rect block, string name, decimal size)
            : base(FormatType.Font, block)
        {
            mName = name;
            mSize = size;
        }

        public string Name
        {
            get { return mName; }
        }

        public decimal Size
        {
            get { return mSize; }
        }
    }
}
