/*
 * Immutable border format tagged FormatType.BorderLine, pairing a block rectangle with the lines
 * to draw and their style.
 */
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
	public class BorderLine:Format
	{
		private readonly BorderLines mLines;
		private readonly LineStyle mStyle;

		public BorderLine(Rect block, BorderLines lines, LineStyle style) : base(FormatType.BorderLine, block)
		{
			this.mLines=lines;
			this.mStyle=style;
		}

		public BorderLines Lines
		{
			get{return this.mLines;}
		}

		public LineStyle Style
		{
			get{return this.mStyle;}
		}
	}


}
