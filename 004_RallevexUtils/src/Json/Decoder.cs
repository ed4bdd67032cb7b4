/*
 * Parses JSON text into plain .NET values: null, Boolean, Int32, Int64 or Decimal numbers, String,
 * DateTime for strings of the \/datetime(seconds)\/ form, Object[] for arrays and
 * Dictionary<String, Object> for objects. The static Decode creates an instance that holds the
 * input and a cursor idx. Every parsing method reads from that shared cursor and moves it forward.
 * RawDecode picks the array, object, string or literal parser from the first non-whitespace
 * character, or falls back to the number pattern. ParseArray and ParseObject call RawDecode again
 * for each element, so nesting is handled by recursion.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;

namespace Rallevex.Utils.Json
{
    public class Decoder
    {
        // Regular expression for white spaces
        private static readonly Regex WHITESPACE = new Regex(@"[ \t\n\r]*",
                                        RegexOptions.Multiline |
                                        RegexOptions.Compiled);

        // Regular expression for decimal numbers
        private static readonly Regex NUMBER_RE = new Regex(@"(-?(?:0|[1-9]\d*))(\.\d+)?([eE][-+]?\d+)?",
                                        RegexOptions.Compiled |
                                        RegexOptions.CultureInvariant);

        // Regular expression for parsing string
        private static readonly Regex STRINGCHUNK = new Regex(@"(.*?)([""\\\x00-\x17])",
                                        RegexOptions.Compiled |
                                        RegexOptions.CultureInvariant);

        // Table mapping regular back slash to back slash
        private static readonly Dictionary<Char, Char> BACKSLASH = CreateBackSlash();

        // Regular expression for matching DateTime UTC Epoch string
        private static readonly Regex mDateTimeRegex = new Regex(@"^\\/datetime\((-?\d+(\.\d+)?)\)\\/$",
                                        RegexOptions.Compiled |
                                        RegexOptions.Singleline |
                                        RegexOptions.CultureInvariant);

        // Datetime representation of UTC time 1970/1/1 00:00
        private static readonly DateTime DateTimeEpoch = new DateTime(1970, 1, 1);

        // White space string
        private const string WHITESPACE_STR = " \t\n\r";

        // The string to decode from
        private readonly string mStr;
        // Current index of the string
        private Int32 idx;

        /// <summary>
        /// Each call builds a fresh instance, so the cursor starts at 0. A null result means the
        /// JSON literal null, not failure. Failures are thrown as FormatException, except a
        /// repeated object key, which lets the ArgumentException from Dictionary.Add escape.
        /// </summary>
        public static Object Decode(string s)
        {
            return new Decoder(s).Decode();
        }

        private Decoder(string str)
        {
            mStr = str;
        }

        /// <summary>
        /// Parses one value, then checks that only whitespace follows it. Index and range errors
        /// from reading past the end, or from an unmatched bracket, are caught and replaced by a
        /// single generic FormatException.
        /// </summary>
        private Object Decode()
        {
            try
            {
                Object obj = RawDecode();

                // Check no characters left if idx is the last charactor of string
                if (NoMoreChars())
                {
                    // SkipWhiteSpace reads mStr[idx], so it runs only while characters remain. For
                    // "1 2" the number leaves idx at 1, the skip moves it to 2, and idx != 3
                    // raises extra data.
                    SkipWhiteSpace();
                    if (idx != mStr.Length)
                    {
                        throw new FormatException(@"extra data " + PPrint.ToString(mStr, 80));
                    }
                }
                return obj;

            }
            // []/{} bracket unmatched
            catch (ArgumentOutOfRangeException) { }
            // Error out of bound
            catch (IndexOutOfRangeException) { }
            // Reached only after one of the two catches above. A FormatException thrown by the
            // parsers is not caught here and keeps its own message.
            throw new FormatException(@"No JSON object could be decoded: " + PPrint.ToString(mStr, 80));
        }

        /// <summary>
        /// True while idx has not reached the end of the input.
        /// </summary>
        private Boolean NoMoreChars()
        {
            return !(idx == mStr.Length);
        }

        /// <summary>
        /// Parses one value at idx and leaves idx just after it. The opening bracket or quote is
        /// consumed here, so ParseArray, ParseObject and ParseString start on the first character
        /// inside it. A word such as "nul" whose literal check fails falls through to the number
        /// pattern. If that also fails, ArgumentOutOfRangeException makes Decode report the generic
        /// error.
        /// </summary>
        private Object RawDecode()
        {
            // Try parse as words
            SkipWhiteSpace();
            Char ch = mStr[idx];
            switch (ch)
            {
                case 'n':
                    if (CompareSubstr(mStr, "null", ref idx, 4))
                        return null;
                    break;
                case 't':
                    if (CompareSubstr(mStr, "true", ref idx, 4))
                        return true;

                    break;
                case 'f':
                    if (CompareSubstr(mStr, "false", ref idx, 5))
                        return false;
                    break;
                case '[':
                    idx++;
                    return ParseArray();
                case '{':
                    idx++;
                    return ParseObject();
                case '"':
                    idx++;
                    return ParseString();
                default:
                    break;
            }

            // Assume it would be Number
            Match m = NUMBER_RE.Match(mStr, idx);
            // ParseNumber itself moves idx past the matched text.
            if (m.Success)
            {
                return ParseNumber(m);
            }

            // Error out of bound
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Moves idx past a run of spaces, tabs, newlines and carriage returns. The regex runs only
        /// when the current character is whitespace, so its match begins at idx and its length is
        /// the count to skip. At the end of input, reading mStr[idx] throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void SkipWhiteSpace()
        {
            if (WHITESPACE_STR.IndexOf(mStr[idx]) != -1)
            {
                Match m = WHITESPACE.Match(mStr, idx);
                idx += m.Length;
            }

        }

        /// <summary>
        /// Called with idx just past '{'. Repeats key, ':', value, then ',' or '}', and an empty
        /// object gives an empty dictionary. Keys are read with DoParseString, not ParseString, so
        /// a key is never turned into a DateTime.
        /// </summary>
        private Object ParseObject()
        {
            Dictionary<String, Object> rslt = new Dictionary<String, Object>(); ;

            SkipWhiteSpace(); // skip white space before "}"
            while (mStr[idx] != '}')
            {
                // key
                Expect('"', "Expecting property name");
                String key = DoParseString();

                // :
                SkipWhiteSpace();
                Expect(':', "Expecting : delimiter");

                // value
                SkipWhiteSpace();
                // Nested values recurse through RawDecode. The Add below throws ArgumentException
                // on a repeated key, and Decode does not catch it.
                Object val = RawDecode();

                // Put into dictionary
                rslt.Add(key, val);

                SkipWhiteSpace();

                // The '}' case leaves idx on the brace so the while condition ends the loop. The
                // brace itself is consumed after the loop.
                switch (mStr[idx])
                {
                    case ',':
                        {
                            idx++;
                            break;
                        }
                    case '}':
                        {
                            break;
                        }
                    default:
                        throw new FormatException("Expecting , delimiter");
                }

                SkipWhiteSpace();
            }

            idx++; // skip }
            return rslt;
        }

        /// <summary>
        /// Consumes one required character or throws FormatException with errmsg. On failure idx
        /// does not move.
        /// </summary>
        private void Expect(Char expect, String errmsg)
        {
            char ch = mStr[idx];
            if (ch != expect)
            {
                throw new FormatException(errmsg);
            }
            idx++; // Skip expected character
        }

        /// <summary>
        /// Called with idx just past '['. Uses the same loop shape as ParseObject and returns an
        /// Object[], not the List. For example, [1, "a"] gives {1, "a"} with idx after ']'.
        /// </summary>
        private Object ParseArray()
        {
            List<Object> lst = new List<Object>();

            SkipWhiteSpace();

            while (mStr[idx] != ']')
            {
                lst.Add(RawDecode());

                SkipWhiteSpace();
                switch (mStr[idx])
                {
                    case ',':
                        {
                            idx++;
                            break;
                        }
                    case ']':
                        {
                            break;
                        }
                    default:
                        throw new FormatException("Expecting , delimiter");
                }
                SkipWhiteSpace();
            }

            idx++; // Skip ]
            return lst.ToArray();
        }

        /// <summary>
        /// The match is assumed to start at idx, and idx moves by its full length. The groups are
        /// the integer digits, an optional fraction and an optional exponent.
        /// </summary>
        private Object ParseNumber(System.Text.RegularExpressions.Match match)
        {
            Group intPart = match.Groups[1];
            Group fracPart = match.Groups[2];
            Group expPart = match.Groups[3];

            idx += match.Length;
            // Any fraction or exponent gives a Decimal: "1.5" becomes 1.5m and "1e3" becomes
            // 1000m.
            if (fracPart.Success || expPart.Success)
            {
                return Decimal.Parse(match.Value, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            else
            {
                Int32 rint;
                // Integers are tried as Int32 first and widened to Int64 only when they do not
                // fit. "42" becomes Int32 42, while "3000000000" becomes Int64.
                if (Int32.TryParse(intPart.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out rint))
                {
                    return rint;
                }
                else
                {
                    return Int64.Parse(intPart.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Called with idx just past the opening quote. The unescaped text is tested against the
        /// \/datetime(...)\/ form that Encoder writes for DateTime. A match comes back as DateTime
        /// and anything else as String.
        /// </summary>
        private Object ParseString()
        {
            String rslt = DoParseString();
          
            // Match DateTime epoch regex, seconds since 1970-01-01     \/datetime(1266879946.001)\/
            var m = mDateTimeRegex.Match(rslt);

            if (m.Success)
            {
                return AsDateTime(m);
            }
            return rslt;
        }

        /// <summary>
        /// Builds the string chunk by chunk. Each match runs up to the next quote, backslash or
        /// control character, and the text before that stop character is appended. A quote ends the
        /// string and a backslash starts an escape. For a\nb" (with a real backslash), the first
        /// chunk appends a, the escape appends a line feed, and the next chunk appends b and
        /// returns.
        /// </summary>
        private String DoParseString()
        {
            StringBuilder str = new StringBuilder();
            while (true)
            {
                // Match by regular expression.
                Match m = _m(mStr, idx);
                if (!m.Success)
                {
                    // Error if not matched
                    throw new FormatException(@"Unterminated string starting " + PPrint.ToString(mStr, 80));
                }

                // m.Index can be later than idx when ordinary text comes first. idx lands just
                // after the stop character, which is why that character is read back at idx - 1.
                idx = m.Index + m.Length; // Update idx here
                Group part = m.Groups[1];

                String content = mStr.Substring(part.Index, part.Length);
                str.Append(content);

                char last = mStr[idx - 1];
                switch (last)
                {
                    case '"':
                        {
                            return str.ToString();
                        }
                    case '\\':
                        {
                            // Parse back slash
                            char ch;
                            // A backslash that is the last input character becomes the
                            // unterminated-string error instead of the generic one.
                            try
                            {
                                ch = mStr[idx];
                            }
                            // Error out of bound
                            catch (IndexOutOfRangeException)
                            {
                                throw new FormatException(@"Unterminated string starting " + PPrint.ToString(mStr, 80));
                            }
                            // Parse escape charactor if follows back slash
                            // Else parse unicode
                            if (ch != 'u')
                            {
                                Char uesc;
                                // Single-letter escapes, for example \n becomes a line feed. idx++
                                // skips the escape letter, so the next chunk starts after it.
                                if (BACKSLASH.TryGetValue(ch, out uesc))
                                {
                                    str.Append(uesc);
                                    idx++;
                                    continue;
                                }
                                else
                                {
                                    throw new FormatException(@"Invalid \escape: " + PPrint.ToString(ch, 80));
                                }
                            }
                            else
                            {
                                // ParseUnicodeEsc moves idx past the 'u' and its four hex digits
                                // itself.
                                str.Append(ParseUnicodeEsc());
                                continue;
                            }
                        }
                    // Reached for a raw control character in the range \x00-\x17 inside the
                    // string.
                    default:
                        {
                            // Raise error for invalid character
                            throw new FormatException(PPrint.Format("Invalid control charactor {0} in {1}", last, mStr));
                        }
                }
            }
        }

        /// <summary>
        /// Group 1 holds the seconds, with an optional fraction. Seconds times 10,000,000 gives
        /// ticks, truncated toward zero. For example, 1.5 gives 15,000,000 ticks, which is
        /// 1970-01-01 00:00:01.5.
        /// </summary>
        private static Object AsDateTime(Match match)
        {
            Group intPart = match.Groups[1];

            Double sec = Double.Parse(intPart.Value, CultureInfo.InvariantCulture);
            
            // Seconds converted to 100-nanosecond ticks since the epoch
            return DateTimeEpoch + new TimeSpan((Int64)(sec * 10000000));
        }

        // Parse unicode esacpe charactor "\uXXXX"
        private Char ParseUnicodeEsc()
        {
            String val = mStr.Substring(idx + 1, 4);
            idx += 5; // Skip \uXXXX

            return (Char)Int32.Parse(val, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }

        // Return matched string
        private static Match _m(String str, Int32 idx)
        {
            // Regex.Match with a start index searches from idx onward. Group 1 is the text before
            // the first quote, backslash or control character, and group 2 is that character.
            return STRINGCHUNK.Match(str, idx);
        }

        // Compare if substring of s is in value and
        // offset with count
        private static Boolean CompareSubstr(String s, String value, ref Int32 idx, Int32 count)
        {
            // The search covers only the count characters from idx, so it succeeds only when value
            // begins exactly at idx. For "true" at idx 10, idx becomes 14. With fewer than count
            // characters left, IndexOf throws ArgumentOutOfRangeException, which Decode reports as
            // the generic error.
            if (s.IndexOf(value, idx, count, StringComparison.Ordinal) == idx)
            {
                idx += count;
                return true;
            }
            return false;
        }

        // Create back slash dictionary
        private static Dictionary<Char, Char> CreateBackSlash()
        {
            // Maps the character after a backslash to the character it stands for. 'u' is not
            // listed because DoParseString handles it separately.
            Dictionary<Char, Char> dict = new Dictionary<Char, Char>(8);
            dict['"'] = '\"';
            dict['\\'] = '\\';
            dict['/'] = '/';
            dict['b'] = (char)0x8;
            dict['f'] = (char)0xC;
            dict['n'] = (char)0xA;
            dict['r'] = (char)0xD;
            dict['t'] = (char)0x9;

            return dict;
        }
    }
}
