/*
 * Drives the line-by-line reading of a sheet template. SheetParser.Current holds the active
 * section parser and each line goes to its Parse: '#' lines are skipped, and a '[...]' header
 * switches Current after the old section is told it ended. LineParser splits 'reference|value'
 * lines and dispatches to OnPoint or OnBlock.
 */
using System;
using Rallevex.EnterpriseServices.SimpleScript;
using Rallevex.Utils;
using Rallevex.Drawing;

namespace Rallevex.EnterpriseServices.Calc
{
	abstract class SectionParser
	{
		protected readonly SheetParser mSheetParser;

		protected abstract void doParse(string line);

		protected SectionParser(SheetParser parser)
		{
			this.mSheetParser=parser;
		}

		public void Parse(string line)
		{
			// Expects a non-empty line, because line[0] is read without a length check.
			if(line[0]=='#')
				return;
			else if(line[0]=='[')
			{
				// The header is resolved before OnEndSection, so an unknown section throws while
				// the current section is still active.
				SectionParser next=this.ParseState(line);
				mSheetParser.Current.OnEndSection();
				this.mSheetParser.Current=next;
			}
			else doParse(line);
		}

		public virtual void OnEndSection()
		{}

		private SectionParser ParseState(string line)
		{
			// Headers must match exactly, brackets included. Each returns a parser shared through
			// SheetParser, except the script section, which gets a new ScriptParser each time.
			switch(line)
			{
				case "[边框]":
					return this.mSheetParser.BorderLines;
				case "[对齐]":
					return this.mSheetParser.Aligns;
				case "[显示格式]":
					return this.mSheetParser.Display;
				case "[字体]":
					return this.mSheetParser.Font;
				case "[行高]":
					return this.mSheetParser.RowHeight;
				case "[列宽]":
					return this.mSheetParser.ColWidth;
				case "[程序]":
					return new ScriptParser(this.mSheetParser);
				default:
					throw new RallevexLibException("不认识的节'"+line+"'");
			}
		}

		protected Sheet Sheet
		{
			get{return this.mSheetParser.Sheet;}
		}

		protected int LineNo
		{
			get{return this.mSheetParser.LineNo;}
		}

	}

	abstract class LineParser:SectionParser
	{
		abstract protected void OnBlock(Rect block,string s);

		abstract protected void OnPoint(Point p,string s);

		protected LineParser(SheetParser sheet):base(sheet)
		{}

		protected sealed override void doParse(string line)
		{
			// Split into at most two parts; a line without '|' is a reference with an empty value.
			string[] vs=Util.Split(line,'|',2);
			string i1,i2;
			if(vs.Length==1)
			{
				i1=vs[0];
				i2=string.Empty;
			}
			else if(vs.Length==2)
			{
				i1=vs[0];
				i2=vs[1];
			}
			else
				throw new RallevexLibException("没有用'|'分隔。行："+LineNo);

			// A ':' anywhere in the reference makes it a block, e.g. 'a1:c3'; otherwise it is one
			// point.
			if(i1.IndexOf(':')!=-1)
				OnBlock(ParseMatrixRef(i1),i2);
			else
				OnPoint(ParseCellRef(i1),i2);
		}

		private static Rect ParseMatrixRef(string s)
		{
			string[] vs=Util.Split(s,':',2);
			Point p1=ParseCellRef(vs[0]);
			Point p2=ParseCellRef(vs[1]);
			// The rect is built from the two corner points the references give.
			return Rect.IncludingRightBottom(p1.X,p1.Y,p2.X,p2.Y);
		}

		private static Point ParseCellRef(string s)
		{
			int x,y;
			// The whole text must be a cell reference read from position 0; the failing text is
			// appended to the error.
			if(!Tokenizer.AsCellRef(s,out x,out y,0))
				throw new RallevexLibException("单元格引用格式错误。"+s);
			return new Point(x,y);
		}

	}

	sealed class CellValueParser:LineParser
	{
		public CellValueParser(SheetParser parser) : base(parser)
		{}

		protected override void OnBlock(Rect block, string s)
		{
			PCheck.Fail("Internal error: f0de31a5-d9c3-45b5-8a9a-a74c36fc5b2f");
		}

		private static bool AsError(string s,out ErrorValue result)
		{
			// The out value must be assigned even when false is returned; it means nothing then.
			result=ErrorValue.DivByZero;
			if(s.Length<3)
				return false;
			else if(s[0]=='#' && s[s.Length-1]=='!')
			{
				// '#DivByZero!' yields the name 'DivByZero'. The match is case-sensitive, and an
				// unknown name throws from Enum.Parse.
				result=(ErrorValue)Enum.Parse(typeof(ErrorValue),s.Substring(1,s.Length-2));
				return true;
			}
			else
				return false;
		}

		protected override void OnPoint(Point p, string s)
		{
			ErrorValue error;
			// An error text becomes an ErrorRec with an empty message; anything else is read by
			// PrimitiveParser.
			if(AsError(s,out error))
				Sheet.SetValue(p,new ErrorRec(error,string.Empty));
			else
				Sheet.SetValue(p,PrimitiveParser.Parse(s));
		}
	}

	sealed class AlignParser:LineParser
	{
		public AlignParser(SheetParser parser) : base(parser)
		{}

		protected override void OnBlock(Rect block, string s)
		{
			this.Sheet.Formats.Add(new Align(block,this.ParseStyle(s)));
		}

		protected override void OnPoint(Point p, string s)
		{
			this.Sheet.Formats.Add(new Align(new Rect(p.X,p.Y,1,1),this.ParseStyle(s)));
		}
		
		private AlignStyles ParseStyle(string s)
		{
			try
			{
				return doParseStyle(s);
			}
			catch(RallevexLibException e)//Supplement the exception, giving more information
			{
				// Only RallevexLibException is rewrapped, with the line number appended; the new
				// exception carries no inner exception.
				throw new RallevexLibException((e.Message)+"行号："+this.LineNo);
			}
		}

		public static AlignStyles doParseStyle(string s)
		{
			// Only these nine exact texts are accepted, with no trimming.
			switch(s)
			{
				case "左上":
					return AlignStyles.LeftTop;
				case "中上":
					return AlignStyles.MiddleTop;
				case "右上":
					return AlignStyles.RightTop;
				case "居左":
					return AlignStyles.LeftMiddle;
				case "居中":
					return AlignStyles.MiddleMiddle;
				case "居右":
					return AlignStyles.RightMiddle;
				case "左下":
					return AlignStyles.LeftBottom;
				case "中下":
					return AlignStyles.MiddleBottom;
				case "右下":
					return AlignStyles.RightBottom;
				default:
					throw new RallevexLibException("'"+s+"'不是正确的对齐设置。");
			}
		}
	}
}
