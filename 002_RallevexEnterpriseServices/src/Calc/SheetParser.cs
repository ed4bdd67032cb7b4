/*
 * Parses a sheet template one line at a time, handing each trimmed, non-blank line to the parser
 * held in the public Current field, which starts as a CellDefParser. The per-section parsers are
 * created lazily through properties and reused, and after the last line the current one gets
 * OnEndSection.
 */
using System;
using System.IO;
using Rallevex.Drawing;
using Rallevex.EnterpriseServices.Calc.Parsers;

namespace Rallevex.EnterpriseServices.Calc
{
    internal sealed class SheetParser
    {
        public readonly Sheet Sheet;
        /// <summary>
        /// While Current.Parse runs this is the zero-based index of the line; after Parse it equals
        /// the number of lines read, blanks included.
        /// </summary>
        public int LineNo;
        public SectionParser Current;
        private SectionParser mBorderLines;
        private SectionParser mAligns;
        private SectionParser mDisplay;
        private SectionParser mFont;
        private SectionParser mRowHeight;
        private SectionParser mColWidth;

        public SheetParser(Sheet sheet)
        {
            this.Sheet = sheet;
            Current = new CellDefParser(this);
        }

        public void Parse(string template)
        {
            foreach (string line in new Rallevex.Utils.IO.LineReader(new StringReader(template), true))
            {
                string curLine = line.Trim();
                // A blank line is skipped (SectionParser.Parse needs a first character) but counted.
                if (curLine.Length != 0)
                    Current.Parse(curLine);
                // Counted after parsing, so the first line is seen as 0.
                LineNo++;
            }
            // Called once even for an empty template, on whichever parser is current at the end.
            Current.OnEndSection();
        }

        /// <summary>
        /// Created on first access and then reused, so a section entered again continues with the
        /// same parser and any state it kept.
        /// </summary>
        public SectionParser BorderLines
        {
            get
            {
                if (mBorderLines == null)
                {
                    mBorderLines = new BorderLineParser(this);
                }
                return mBorderLines;
            }
        }

        public SectionParser Aligns
        {
            get
            {
                if (mAligns == null)
                {
                    mAligns = new AlignParser(this);
                }
                return mAligns;
            }
        }

        public SectionParser Display
        {
            get
            {
                if (mDisplay == null)
                {
                    mDisplay = new DisplayParser(this);
                }
                return mDisplay;
            }
        }

        public SectionParser Font
        {
            get
            {
                if (mFont == null)
                {
                    mFont = new FontParser(this);
                }
                return mFont;
            }
        }

        public SectionParser RowHeight
        {
            get
            {
                if (mRowHeight == null)
                {
                    mRowHeight = new RowHeightParser(this);
                }
                return mRowHeight;
            }
        }

        public SectionParser ColWidth
        {
            get
            {
                if (mColWidth == null)
                {
                    mColWidth = new ColWidthParser(this);
                }
                return mColWidth;
            }
        }
    }
}
