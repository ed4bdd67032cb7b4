/*
 * Immutable cell format records: the abstract base holds the FormatType tag and the Rect block it
 * applies to. Each subclass passes its own tag, as Align does with its alignment styles.
 */
using System;
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
	public abstract class Format
	{
		private readonly FormatType mType;
		private readonly Rect mBlock;

		protected Format(FormatType type,Rect block)
		{
			this.mType=type;
			this.mBlock=block;
		}

		public FormatType Type
		{
			get{return this.mType;}
		}

		public Rect Block
		{
			get{return this.mBlock;}
		}
	}

	public class Align:Format
	{
		private readonly AlignStyles mStyles;

		public Align(Rect block,AlignStyles styles):base(FormatType.Align,block)
		{
			this.mStyles=styles;
		}

		public AlignStyles Styles
		{
			get{return this.mStyles;}
		}
	}

}
