/*
 * Writes rows of objects as comma-separated text lines to a wrapped TextWriter. Each value passes
 * through Translate. Null becomes an empty field and dates are formatted year-first. Strings and
 * chars are quoted only when their content requires it, and other values use ToString. Disposing
 * this writer disposes the wrapped TextWriter.
 */
using System;
using System.IO;
namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class CsvWriter : IDisposable
    {
        /// <summary>
        /// This instance owns the writer, so callers must not use the TextWriter after Dispose.
        /// </summary>
        private readonly TextWriter mWriter;

        public CsvWriter(TextWriter writer)
        {
            mWriter = writer;
        }

        public void Dispose()
        {
            mWriter.Dispose();
        }

        /// <summary>
        /// Fields are joined with commas, with none trailing, and ended with the writer's newline;
        /// an empty array writes only a line break.
        /// </summary>
        public void WriteRow(object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (i != 0)
                {
                    mWriter.Write(',');
                }
                mWriter.Write(Translate(values[i]));
            }
            mWriter.WriteLine();
        }

        private static string Translate(object val)
        {
            if (val == null)
            {
                return string.Empty;
            }
            string str = val as string;
            if (str != null)
            {
                return TranslateString(str);
            }
            if (val is DateTime)
            {
                return TranslateDateTime((DateTime)val);
            }
            if (val is char)
            {
                return TranslateString(new string((char)val, 1));
            }
            // Any other type falls back to ToString, which follows the current culture, and is
            // never checked for quoting.
            return val.ToString();
        }

        private static string TranslateDateTime(DateTime val)
        {
            // Values at exactly midnight print as yyyy-MM-dd alone; any other time appends 24-hour
            // HH:mm:ss.
            if (val.TimeOfDay == TimeSpan.Zero)
            {
                return val.ToString("yyyy-MM-dd");
            }
            return val.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private static string TranslateString(string s)
        {
            if (NeedQuote(s))
            {
                return Quote(s);
            }
            return s;
        }

        private static string Quote(string s)
        {
            // Embedded quotes are doubled before wrapping, so a"b is written as "a""b".
            return "\"" + s.Replace("\"", "\"\"") + "\"";
        }

        private static bool NeedQuote(string s)
        {
            if (s.IndexOfAny(new char[]
                                 {
                                     ',',
                                     '\r',
                                     '\n',
                                     '"'
                                 }) != -1)
            {
                return true;
            }
            // Leading or trailing whitespace also forces quoting: " x" trims to length 1 against
            // its length of 2.
            return s.Trim().Length != s.Length;
        }
    }
}
