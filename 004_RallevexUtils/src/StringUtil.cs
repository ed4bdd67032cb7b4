/*
 * Static string helpers: random strings drawn from MathUtil.Random, truncation by character count
 * or by a display width in which OtherLetter characters count double, reversal, first-word and
 * partition splitting, list-to-string-array conversion, justified padding with full-width spaces,
 * and obsolete file and stream wrappers. The option-taking TruncStr falls back to the plain
 * overload for None, and its width path relies on AnsiLen and CharLen. The single-argument string
 * Reverse delegates to the in-place StringBuilder overload. Several members are extension methods
 * on string.
 */
#region Imports

using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

#endregion

namespace Rallevex.Utils
{
    public static class StringUtil
    {
        /// <summary>
        /// 根据<paramref name="charSet"/>随机生成一个长度为<paramref name="length"/>的字符串
        /// </summary>
        /// <param name="charSet"><seealso cref="StringBuilder"/>可接受的字符</param>
        /// <param name="length"><seealso cref="StringBuilder"/>可接受的字符长度</param>
        /// <returns><seealso cref="StringBuilder"/>可接受的字符串</returns>
        public static string CreateRandomString(string charSet, int length)
        {
            // Debug.Assert is checked only in debug builds; in a release build an empty charSet
            // makes Random.Next(0) return 0, and charSet[0] then throws IndexOutOfRangeException.
            Debug.Assert(charSet.Length > 0);
            Debug.Assert(length >= 0);

            // The builder is pre-filled with length spaces so that each index can be assigned
            // directly. Each character is picked uniformly by position, so a character repeated in
            // charSet is more likely; with "aab", 'a' comes up two times in three.
            var stringBuilder = new StringBuilder(new string(' ', length));
            for (var i = 0; i < length; i++)
                stringBuilder[i] = charSet[MathUtil.Random.Next(charSet.Length)];

            return stringBuilder.ToString();
        }

        /// <summary>
        /// 生成一个指定Ascii字符长度的字符串
        /// </summary>
        /// <param name="length">Ascii字符的长度</param>
        /// <returns>合乎条件的字符串</returns>
        public static string CreateAsciiRandomString(int length)
        {
            // 62 characters: 26 lowercase, 26 uppercase and 10 digits.
            return CreateRandomString("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length);
        }

        /// <summary>
        /// 根据指定的编码方式生成一个指定长度的字符串
        /// </summary>
        /// <param name="encoding">编码方式</param>
        /// <param name="length">长度</param>
        /// <returns></returns>
        public static string CreateRandomString(Encoding encoding, int length)
        {
            // The buffer is sized by GetMaxByteCount, not by an exact count, so the decoded
            // string's length depends on how the encoding reads the random bytes and is not fixed
            // at length. A new set of random bytes is drawn only when GetString throws
            // ArgumentException.
            var bytes = new byte[encoding.GetMaxByteCount(length)];
            string str;
            while (true)
            {
                MathUtil.Random.NextBytes(bytes);
                try
                {
                    str = encoding.GetString(bytes);
                }
                catch (ArgumentException) { continue; }
                break;
            }

            return str;
        }

        /// <summary>
        /// 根据<paramref name="length"/>创建一个指定长度的字符串,该字符串可以是任意语言的字符
        /// </summary>
        /// <param name="length"><seealso cref="StringBuilder"/>可接受的字符长度</param>
        /// <returns><seealso cref="StringBuilder"/>可接受的字符串</returns>
        public static string CreateRandomString(int length)
        {
            var encoding = Encoding.Unicode;

            // Encoding.Unicode is UTF-16 with two bytes per space, so the buffer holds 2 * length
            // bytes and decodes to length UTF-16 code units; for example, length 3 gives 6 bytes
            // and 3 chars.
            var bytes = new byte[encoding.GetByteCount(new string(' ', length))];

            string str;
            while (true)
            {
                MathUtil.Random.NextBytes(bytes);
                try
                {
                    str = new string(encoding.GetChars(bytes));
                }
                catch (ArgumentException) { continue; }
                break;
            }

            return str;
        }

        /// <summary>
        /// 将一个可能不合适的字符串剪裁成长度为<paramref name="maxSize"/>的字符串
        /// </summary>
        /// <param name="str">传入的原始字符串</param>
        /// <param name="maxSize">要求剪裁后的字符串长度</param>
        /// <returns>一个合适的字符串</returns>
       
        public static string TruncStr(string str, int maxSize)
        {
            // The limit must leave room for the three-character "..." suffix.
            if (maxSize < 3)
                throw new ArgumentOutOfRangeException("maxSize", maxSize, "maxSize至少为3");

            // A string whose length is at most maxSize is returned as the same instance.
            if (str.Length > maxSize)//若使用迭代器中传入的字符串的长度大于设置的最大长度
            {
                // Keeps the first maxSize - 3 characters, so with the suffix the result is exactly
                // maxSize long; for example, "abcdefgh" with maxSize 5 becomes "ab...".
                var destStr = new StringBuilder(str, 0, maxSize - 3, maxSize);//构建可修改字符串类实例，将最大长度以前的字符串拷入该实例
                destStr.Append("...");//添加...符号

                return destStr.ToString();//返回不可修改的字符串值，将操作结果保留，并返回
            }
            else
                return str;
        }

        /// <summary>
        /// 将一个可能不合适的字符串剪裁成ASNI长度为<paramref name="maxSize"/>的字符串
        /// <para><see cref="TruncStrOptions.FullChinese"/>:emphasize:中文字符不剪裁，字符串会小于等于<paramref name="maxSize"/>
        /// </para>
        /// </summary>
        /// <param name="str">传入的原始字符串</param>
        /// <param name="maxSize">要求剪裁后的字符串长度</param>
        /// <param name="options">选项</param>
        /// <returns>一个合适的字符串</returns>
       
        public static string TruncStr(string str, int maxSize, TruncStrOptions options)
        {
            // Any option other than None takes the width-based path below.
            if (options == TruncStrOptions.None)
                //不满足特殊条件直接截取
                return TruncStr(str, maxSize);

            PCheck.Assert(maxSize > 0, "maxSize必须是整数");
            PCheck.IsNotNull(str, "参数str不能为null");

            // maxSize is counted in double-width characters, so the budget is twice that: it fits
            // maxSize OtherLetter characters or 2 * maxSize narrow ones.
            var ansiMaxSize = maxSize + maxSize;

            // A string that exceeds the budget by no more than the width of the suffix is returned
            // whole. For example, with maxSize 2 the budget is 4, and "abcdefg" (width 7 ≤ 7)
            // comes back unchanged.
            if (AnsiLen(str) <= ansiMaxSize + 3)
                return str;

            var len = str.Length - 1;
            // Adds up widths character by character and stops at the first character where the
            // running total reaches or passes the budget.
            for (int c = 0, size = 0; c < str.Length; c++)
            {
                size += CharLen(str[c]);

                // An exact hit keeps the character at c. With a budget of 4, "ab中文x" reaches 1, 2
                // and then 4 at c = 2, giving "ab中...".
                if (size == ansiMaxSize)
                {
                    if (c == len)//Cc is last char
                        return str;
                    else
                        return str.Substring(0, c + 1) + "...";
                }

                // An overshoot means a double-width character straddles the budget, so that
                // character is dropped. With a budget of 4, "abc中de" reaches 5 at c = 3, giving
                // "abc...".
                if (size > ansiMaxSize)
                    return str.Substring(0, c) + "...";
            }
            return str;
        }

        /// <summary>
        /// Total display width of s, adding up CharLen for each char.
        /// </summary>
        private static int AnsiLen(string s)
        {
            var len = 0;
            for (var i = 0; i < s.Length; i++)
            {
                len += CharLen(s[i]);
            }
            return len;
        }

        /// <summary>
        /// OtherLetter characters, such as CJK ideographs, count as width 2. Everything else counts
        /// as 1, including Latin letters, digits, punctuation and spaces.
        /// </summary>
        private static int CharLen(char c)
        {
            if (char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter)
                return 2;
            else
                return 1;
        }

        /// <summary>
        /// The string is copied into a builder and reversed in place. Reversal works on UTF-16 code
        /// units, so each surrogate pair ends up with its halves in swapped order.
        /// </summary>
        public static string Reverse(string value)
        {
            var result = new StringBuilder(value);
            Reverse(result);
            return result.ToString();
        }

        public static void Reverse(StringBuilder str)
        {
            int len = str.Length;
            // Swaps mirrored pairs from both ends toward the middle; for an odd length the middle
            // char stays put, so "abc" swaps only positions 0 and 2.
            for (int i = 0; i < len / 2; i++)
            {
                char temp = str[i];
                str[i] = str[len - 1 - i];
                str[len - 1 - i] = temp;
            }
        }

        /// <summary>
        /// Counts exact code-unit matches with no culture or case folding.
        /// </summary>
        public static int CountChar(this string s, char charBeCount)
        {
            int ret = 0;
            for (int i = 0; i < s.Length; i++)
                if (charBeCount == s[i])
                    ret++;
            return ret;
        }

        /// <summary>
        /// The characters from begin up to (not including) end; a negative index counts from the
        /// end, so Slice(0, -1) drops the last character.
        /// </summary>
        public static string Slice(this string s, int begin, int end)
        {
            // A negative index is shifted by Length just once; "hello".Slice(-3, -1) becomes begin
            // 2, end 4, giving "ll". If the result is still out of range, or end is before begin,
            // Substring throws.
            if (begin < 0) begin += s.Length;
            if (end < 0) end += s.Length;
            return s.Substring(begin, end - begin);
        }

        /// <summary>
        /// Leading whitespace gives an empty result, and a string with no whitespace is returned
        /// whole.
        /// </summary>
        public static string GetFirstWord(string s)
        {
            for (int i = 0; i < s.Length; i++)
                if (Char.IsWhiteSpace(s[i]))
                    return s.Substring(0, i);
            return s;
        }

        public static string GetFirstWord(string s, params char[] seperators)
        {
            int index = s.IndexOfAny(seperators);
            return index == -1 ? s : s.Substring(0, index);
        }

        public static string GetFirstWord(string s, params string[] seperators)
        {
            // Keeps the smallest match position among all separators using an ordinal search, so
            // the order of the separators does not matter. An empty separator matches at 0 and
            // yields "".
            int first = -1;
            for (int i = 0; i < seperators.Length; i++)
            {
                int index = s.IndexOf(seperators[i], StringComparison.Ordinal);
                if (index != -1 && (first == -1 || index < first))
                {
                    first = index;
                }
            }
            return first == -1 ? s : s.Substring(0, first);
        }

        public static string[] ToUpper(IList values)
        {
            var strings = new string[values.Count];
            for (int i = 0; i < strings.Length; i++)
            {
                // Each element is turned into text with ToString and upper-cased under the current
                // culture; a null element throws NullReferenceException.
                strings[i] = values[i].ToString().ToUpper(CultureInfo.CurrentCulture);
            }
            return strings;
        }

        public static string[] ToLower(IList values)
        {
            var strings = new string[values.Count];
            for (int i = 0; i < strings.Length; i++)
            {
                strings[i] = values[i].ToString().ToLower(CultureInfo.CurrentCulture);
            }
            return strings;
        }

        public static string[] ListToArray(IList values)
        {
            var strings = new string[values.Count];
            // The array copy requires every element to be a string or null; elements of any other
            // type make CopyTo throw.
            values.CopyTo(strings, 0);
            return strings;
        }

        public static string[] ListToArray(IList values, string propertyName)
        {
            var strings = new string[values.Count];
            if (strings.Length > 0)
            {
                // The property is looked up once, on the runtime type of the first element, and
                // reused for every element, so all elements must be of a type that has it. An
                // empty list returns an empty array without checking propertyName, and a null
                // property value makes ToString throw.
                PropertyInfo propertyInfo = values[0].GetType().GetProperty(propertyName);
                if (propertyInfo == null)
                {
                    throw new ArgumentException("属性不存在", "propertyName");
                }
                for (int i = 0; i < strings.Length; i++)
                {
                    strings[i] = propertyInfo.GetValue(values[i], null).ToString();
                }
            }
            return strings;
        }

        public static void ReverseList(IList list)
        {
            // Uses the same mirrored-pair swap as the StringBuilder Reverse, but works on any
            // IList in place.
            int last = list.Count - 1;
            for (int i = 0; i < list.Count / 2; i++)
            {
                object temp = list[i];
                list[i] = list[last - i];
                list[last - i] = temp;
            }
        }

        /// <summary>
        /// start is the number of characters dropped from the right end, and the remaining prefix
        /// is returned; ("hello", 2) gives "hel".
        /// </summary>
        public static string RightSubstring(string s, int start)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (start < 0 || start > s.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            return s.Substring(0, s.Length - start);
        }

        public static string RightSubstring(string s, int start, int length)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (start < 0 || start > s.Length)
            {
                throw new ArgumentOutOfRangeException("start");
            }
            if (length < 0 || start + length > s.Length)
            {
                throw new ArgumentOutOfRangeException("length");
            }

            // start counts from the right end, and the length characters just to its left are
            // returned; ("hello", 1, 2) gives Substring(2, 2), which is "ll".
            return s.Substring(s.Length - (start + length), length);
        }

        [Obsolete("Use FS.WriteAllText()")]
        public static void SaveToFile(string s, string fileName)
        {
            // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on .NET
            // Core, so the bytes written depend on the runtime.
            SaveToFile(s, fileName, Encoding.Default);
        }

        [Obsolete("Use FS.WriteAllText()")]
        public static void SaveToFile(string s, string fileName, Encoding encoding)
        {
            // FileMode.Create overwrites an existing file.
            using (var file = new FileStream(fileName, FileMode.Create))
            {
                SaveToStream(s, file, encoding);
            }
        }

        [Obsolete("Use FS.WriteAllText()")]
        public static void SaveToStream(string s, Stream stream)
        {
            SaveToStream(s, stream, Encoding.Default);
        }

        [Obsolete("Use FS.WriteAllText()")]
        public static void SaveToStream(string s, Stream stream, Encoding encoding)
        {
            // Disposing the StreamWriter also closes the stream passed in, so the caller cannot
            // use it afterwards.
            using (var writer = new StreamWriter(stream, encoding))
            {
                writer.Write(s);
            }
        }

        [Obsolete("Use FS.ReadAllText()")]
        public static string LoadFromFile(string fileName)
        {
            return LoadFromFile(fileName, Encoding.Default);
        }

        [Obsolete("Use FS.ReadAllText()")]
        public static string LoadFromFile(string fileName, Encoding encoding)
        {
            using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return LoadFromStream(file, encoding);
            }
        }

        [Obsolete("Use FS.ReadAllText()")]
        public static string LoadFromStream(Stream stream)
        {
            return LoadFromStream(stream, Encoding.Default);
        }

        [Obsolete("Use FS.ReadAllText()")]
        public static string LoadFromStream(Stream stream, Encoding encoding)
        {
            // This StreamReader constructor detects byte order marks, so a BOM in the data takes
            // precedence over encoding. Disposing the reader closes the stream.
            using (var reader = new StreamReader(stream, encoding))
            {
                return reader.ReadToEnd();
            }
        }

        public static string Quote(char left, char right, string str)
        {
            return left + str + right;
        }

        public static string JustifyAlign(string s, int width)
        {
            //返回一个字符串,这个字符串fill为指定的宽度,少于宽度的空余存放用中文空格填满
            var flags = width - s.Length;
            // Returns s unchanged when it is empty or already at least width long.
            if (flags <= 0 || (s.Length == 0))
            {
                return s;
            }
            else if (s.Length == 1 && width > s.Length)
            {
                return new string('　', flags) + s;
            }
            else
            {
                // Each missing full-width slot becomes two half-width spaces, spread over the
                // s.Length - 1 gaps. Fractions carry over in shell, and any leftover is flushed
                // into the last gap.
                flags *= 2;
                var sl = s.Length - 1;
                var m_era = (float)flags / (float)sl;
                var result = new StringBuilder(s.Length + flags);
                result.Append(s[0]);
                float shell = 0;
                for (int i = 0; i < sl; i++)
                {
                    shell += m_era;
                    if (shell >= 1)
                    {
                        var shellTruncate = Math.Truncate(shell);
                        result.Append(new string(' ', (int)shellTruncate));
                        shell -= (float)shellTruncate;
                    }
                    if (shell > 0 && (i == sl - 1))
                    {
                        result.Append(' ');
                    }
                    result.Append(s[i + 1]);
                }
                // Each pair of half-width spaces becomes one ideographic space (U+3000); an odd
                // single space stays half-width.
                result.Replace("  ", "　");
                return result.ToString();
            }
        }

        public static Stream ToStream(string s)
        {
            return ToStream(s, Encoding.UTF8);
        }

        public static Stream ToStream(string s, Encoding encoding)
        {
            // The stream is rewound to 0 so that the caller reads from the start. GetBytes adds no
            // byte order mark. The caller owns the MemoryStream.
            var stream = new MemoryStream();
            byte[] bytes = encoding.GetBytes(s);
            stream.Write(bytes, 0, bytes.Length);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public static bool IsIdentifier(string s)
        {
            // An ASCII letter or underscore followed by up to 63 letters, digits or underscores,
            // so 1 to 64 characters; an empty string fails.
            return Regex.IsMatch(s, "^[_a-zA-Z][_a-zA-Z0-9]{0,63}$", RegexOptions.CultureInvariant);
        }

        public static void ValidIdentifier(string s)
        {
            if (!IsIdentifier(s))
            {
                throw new FormatException(String.Format("'{0}'不是有效的标示符", s));
            }
        }

        /// <summary>
        /// 给定的字符串的第几个指定的字符的下标.如果数目大于个数,则返回-1.
        /// </summary>
        public static int NIndexOf(this string self, char ch, int n)
        {
            // n is 1-based, and index counts only matches because of the short-circuit &&. Any n ≤
            // 0 never matches and gives -1.
            int index = 0;
            for (int i = 0; i < self.Length; i++)
            {
                if (self[i] == ch && (++index == n))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool EContains(this string self, string value, StringComparison comparisonType)
        {
            // An empty value matches at index 0, so the result is true.
            return self.IndexOf(value, comparisonType) != -1;
        }

        /// <summary>
        /// 将字符串使用指定分隔符进行分离
        /// </summary>
        /// <param name="str">分离前的字符串</param>
        /// <param name="sep">用于分离的分隔符</param>
        /// <param name="left">分离符之前的字符串</param>
        /// <param name="right">分离符之后的字符串</param>
        public static void Partition(this string str, string sep, out string left, out string right)
        {
            // Splits at the first ordinal match, so "a=b=c" with "=" gives "a" and "b=c". With no
            // match, all of str goes left and right is "".
            int index = str.IndexOf(sep, StringComparison.Ordinal);
            if (index == -1)
            {
                left = str;
                right = "";
            }
            else
            {
                left = str.Substring(0, index);
                right = str.Substring(index + sep.Length);
            }
        }

        /// <summary>
        /// 将字符串从右侧开始使用指定分隔符进行分离
        /// </summary>
        /// <param name="str"></param>
        /// <param name="sep"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        public static void RPartition(this string str, string sep, out string left, out string right)
        {
            // Splits at the last match, so "a=b=c" gives "a=b" and "c". With no match, the sides
            // are mirrored compared with Partition: left is "" and all of str goes right.
            int index = str.LastIndexOf(sep, StringComparison.Ordinal);
            if (index == -1)
            {
                left = "";
                right = str;
            }
            else
            {
                left = str.Substring(0, index);
                right = str.Substring(index + sep.Length);
            }
        }


    }
}
