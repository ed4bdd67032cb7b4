/*
 * Turns a raw cell string into a typed value. It yields a DateTime when the whole text reads as
 * month/day/year with '/' or year-month-day with '-', otherwise a decimal, otherwise the string
 * itself. Parse tries the date first and tries the number only if the date attempt fails. Each
 * failed attempt puts the shared buffer back at its start position. A success counts only when the
 * buffer is then at its end.
 */
using System;
using System.Globalization;
using Rallevex.EnterpriseServices.SimpleScript;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Calc
{
    internal sealed class PrimitiveParser
    {
        private readonly string mRawString;
        private readonly CharBuffer mBuffer;

        public PrimitiveParser(string s)
        {
            mRawString = s;
            mBuffer = new CharBuffer(s);
        }

        private CharBuffer Buffer
        {
            get { return mBuffer; }
        }

        public object Parse()
        {
            // Empty text is returned as an empty string and never reaches the buffer readers.
            if (mRawString.Length == 0) return String.Empty;

            object result;
            // A partial match falls back to the raw text: "1-2" fails as a date, and as a number
            // it reads only 1 and leaves "-2" unread, so the result is the string "1-2".
            if ((AsDateTime(out result) || AsNumber(out result)) && Buffer.EOF)
                return result;

            return mRawString;
        }

        public static object Parse(string s)
        {
            return new PrimitiveParser(s).Parse();
        }

        private bool AsNumber(out object result)
        {
            int startPos = Buffer.Pos;
            decimal dResult;
            bool ret = AsNumber(out dResult);
            result = dResult;
            if (!ret)
                Buffer.RestorePos(startPos);
            return ret;
        }

        private bool AsDateTime(out object result)
        {
            int startPos = Buffer.Pos;
            DateTime dResult;
            bool ret = AsDateTime(out dResult);
            result = dResult;
            if (!ret)
                Buffer.RestorePos(startPos);
            return ret;
        }

        private bool SkipChar(char ch)
        {
            return !Buffer.EOF && Buffer.Current == ch && Buffer.Inc();
        }

        /// <summary>
        /// Reads up to n digits and fails only when not even one digit is present. So "1/2/2020"
        /// yields month 1 and day 2, and a short year such as "20" is accepted as year 20.
        /// </summary>
        private bool GetNDigit(int n, out int result)
        {
            result = 0;
            int start = Buffer.Pos;
            for (int i = 0; i < n; i++, Buffer.Inc())
            {
                if (Buffer.EOF || !ScriptUtil.IsDigit(Buffer.Current))
                {
                    if (i == 0)
                        return false;
                    break;
                }
            }
            result = int.Parse(Buffer.GetString(start), NumberStyles.Integer,
                NumberFormatInfo.InvariantInfo);
            return true;
        }

        /// <summary>
        /// Always returns true so the rewind can sit inside the boolean chain, just before the
        /// second date form.
        /// </summary>
        private bool RewindBuf(int pos)
        {
            Buffer.RestorePos(pos);
            return true;
        }

        private bool AsDateTime(out DateTime result)
        {
            result = new DateTime();
            int pos = Buffer.Pos;
            int month, day, year;
            // The month/day/year form is tried first; if any step fails, the buffer is rewound and
            // year-month-day is tried from the same start.
            if (GetNDigit(2, out month) && SkipChar('/') && GetNDigit(2, out day) && SkipChar('/') && GetNDigit(4, out year)
                || RewindBuf(pos) && GetNDigit(4, out year) && SkipChar('-') && GetNDigit(2, out month) && SkipChar('-') && GetNDigit(2, out day))
            {
                // Once the shape has matched, an impossible date such as "13/40/2020" throws
                // instead of falling back to a number or the raw string.
                try
                {
                    result = new DateTime(year, month, day);
                }
                catch (ArgumentOutOfRangeException)
                {
                    throw new RallevexLibException("'" + mRawString + "'不是正确的日期。");
                }
                return true;
            }

            return false;
        }

        private bool AsNumber(out decimal result)
        {
            result = 0;
            // Only a digit or a leading '-' can start a number, so "-12.5" parses but a minus sign
            // later in the text ends the scan.
            if (!ScriptUtil.IsDigit(mBuffer.Current) && mBuffer.Current != '-') return false;
            int start = mBuffer.Pos;
            while (mBuffer.Inc() && (ScriptUtil.IsDigit(mBuffer.Current) || mBuffer.Current == '.')) ;
            // Digits and dots are gathered without checking their order, so "1.2.3" or a lone "-"
            // reaches decimal.Parse, fails there and returns false.
            try
            {
                result = decimal.Parse(mBuffer.GetString(start),
                    NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    NumberFormatInfo.InvariantInfo);
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }

            return true;
        }
    }
}
