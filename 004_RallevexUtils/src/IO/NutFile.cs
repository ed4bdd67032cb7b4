/*
 * Stores text settings as a flat map from key to encoded string value, loaded from key=value lines
 * and written back in the same shape. Values stay as raw strings until read, so a malformed value
 * only fails when it is converted. Reads go through DoGet or the list and dictionary readers,
 * which look up the key and run a NutFromConverters method that undoes the escapes. Writes go
 * through SetValue, SetList or SetDictionary, which encode with the matching NutToConverters
 * method before SetItem stores the text. Lists join elements with unescaped colons, and dictionary
 * items split key from value at the first unescaped '='.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Rallevex.Utils.Configuration;
using Rallevex.Utils.Collections;
using System.Globalization;
using System.Linq;
using System.Diagnostics;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// Rallevex.NET Utilities Template ("NUT") File
    /// NUT<br/>
    /// 每个行定义一个变量，格式是<c>key=value</c>, 空格是key的一部分（而不是忽略)， 类型不会在读取的时候发现错误，而是在转换的时候(IniFile是读取时类型确定）<br/>
    /// 只支持两类分割符号，冒号和换行，但是在key中可以使用这些符号。另外，value中的换行符使用"\n"表示，"\"使用"\\"表示
    /// 在值中，":"使用"\:"表示
    /// <example>
    /// ns.id=phr.app
    /// ns.device_id=
    /// </example>
    /// </summary>
    public class NutFile : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// 空键NutFile
        /// </summary>
        public NutFile(IDictionary<string, string> dict = null) { mDict = dict ?? new Dictionary<string, string>(); }
        /// <summary>
        /// The dictionary given to the constructor is kept as is, not copied, so SetItem and Remove
        /// also change the caller's dictionary. Values are held in encoded form: a string stored
        /// through SetValue keeps its backslash escapes until it is read.
        /// </summary>
        readonly IDictionary<string, string> mDict;

        /// <summary>
        /// parse raw content
        /// </summary>
        public static NutFile Parse(TextReader reader, string filename = "") {
            // The file name is only used in the duplicate-key error message, so an empty name
            // still parses.
            return new NutFile(LoadDict(filename, reader));
        }

        /// <summary>
        /// Duplicate keys are turned into a RallevexLibException that names the file and the key.
        /// IDictionary.Add throws ArgumentException on a repeated key, and that exception is caught
        /// and rethrown in this form. No value is ever silently overwritten while loading.
        /// </summary>
        static IDictionary<string, string> LoadDict(string path, TextReader reader) {
            using (var rdr = new IniFileReader(reader)) {
                // The dictionary is filled before any NutFile exists, so a duplicate key leaves no
                // partly loaded instance behind.
                IDictionary<string, string> dict = new Dictionary<string, string>();
                foreach (var pair in rdr.ReadPairs())
                    try {
                        dict.Add(pair);
                    } catch (ArgumentException) {
                        // 重复的Key
                        throw new RallevexLibException("[NUT] '{0}'中的key '{1}'重复定义", path, pair.Key);
                    }
                return dict;
            }
        }

        /// <summary>
        /// name validator
        /// </summary>
        public Action<string> NameValidator { get; set; }

        /// <summary>
        /// Conditional("DEBUG") removes every call to ValidName from builds without the DEBUG
        /// symbol, so NameValidator only runs in debug builds and never affects lookup or storage
        /// otherwise.
        /// </summary>
        [Conditional("DEBUG")]
        private void ValidName(string name) {
            NameValidator.ESafeCall(name);
        }

        /// <summary>
        /// 删除一个名字
        /// </summary>
        /// <param name="name"></param>
        public void Remove(string name) {
            ValidName(name);
            // The result of Remove is discarded, so the caller gets no sign of whether the name
            // was present.
            mDict.Remove(name);
        }

        #region 获取原始字符串
        /// <summary>
        /// 获得一个key，包含键的两端的空白符，若键不存在则返回默认值
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="defaultValue">默认值</param>
        public string GetRaw(string name, string defaultValue = null) { return Get(name, defaultValue, x => x); }
        #endregion

        /// <summary>
        /// 获得一个key，包含键的两端的空白符，若键不存在则返回默认值<br/>
        /// 让用户自定义转换器
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="converter">转换器</param>
        public T Get<T>(string name, T defaultValue, Func<string, T> converter) { return DoGet(name, () => defaultValue, converter); }

        #region 读取类型的代码
        #region 读取泛型的代码
        /// <summary>
        /// 获得一个字符串，如果不存在则返回默认值
        /// </summary>
        public string AsString(string key,string defaultValue) { return Get(key, defaultValue, NutFromConverters.StringConverter); }

        /// <summary>
        /// 获得一个<see cref="int" />(Int32)，如果不存在则返回默认值
        /// </summary>
        public int AsInt32(string name, int defaultValue) { return Get(name, defaultValue, NutFromConverters.Int32Converter); }

        /// <summary>
        /// 获得一个<see cref="long" />(Int64)，如果不存在则返回默认值
        /// </summary>
        public long AsInt64(string name, long defaultValue) { return Get(name, defaultValue, NutFromConverters.Int64Converter); }

        /// <summary>
        /// 获得一个<see cref="decimal" />，如果不存在则返回默认值
        /// </summary>
        public decimal AsDecimal(string name,decimal defaultValue) { return Get(name, defaultValue, NutFromConverters.DecimalConverter); }

        /// <summary>
        /// 获得一个布尔值，如果不存在则返回默认值。
        /// 布尔值的值请见 <see cref="bool.Parse(string)"/>
        /// </summary>
        public bool AsBool(string name, bool defaultValue) { return Get(name, defaultValue, NutFromConverters.BoolConverter); }

        /// <summary>
        /// 获得一个<see cref="DateTime"/>，如果不存在则返回默认值。时间格式为<c>yyyy-m-d 或者 yyyy-m-d h:m:s</c>
        /// </summary>
        public DateTime AsDateTime(string name, DateTime defaultValue) { return Get(name, defaultValue, NutFromConverters.DateTimeConverter); }


        /// <summary>
        /// 获得一个列表，若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<T> AsList<T>(string name, Func<string, T> func) {
            ValidName(name);
            // raw is the stored encoded text. Each split element goes to func, which for
            // AsStringList is StringConverter, so "x\:y:z" reads as "x:y" and "z".
            string raw;
            // A missing key and an empty value take this same branch, so both give whatever
            // CollectionUtil.GetNullList<T> returns.
            if (!mDict.TryGetValue(name, out raw) || raw.Length == 0)
                return CollectionUtil.GetNullList<T>();

            // The lookbehind splits only on a colon after an even number of backslashes, so "\\"
            // before a separator does not escape it. Escaped colons stay inside the element, with
            // the backslash kept, and the converter is left to remove it. For example, "a:b\:c"
            // gives "a" and "b\:c".
            return Regex.Split(raw, @"(?<=(?:^|[^\\])(?:\\\\)*):").Select(func).ToList();
        }

        /// <summary>
        /// 获得一个字典，若存在key但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// </summary>
        public IDictionary<string, T> AsDictionary<T>(string name, Func<string, T> func) {
            // This method and AsList do not go through DoGet, so parse errors and the Add and
            // index errors below reach the caller unwrapped.
            ValidName(name);
            string raw;
            // As in AsList, a missing key and an empty value both return
            // CollectionUtil.GetNullDictionary.
            if (!mDict.TryGetValue(name, out raw) || raw.Length == 0)
                return CollectionUtil.GetNullDictionary<string, T>();

            var dict = new Dictionary<string, T>();
            string[] tmp;
            // Items are split on unescaped colons the same way AsList splits elements. A trailing
            // colon, as in "k=1:", leaves an empty last item that has no '='.
            foreach (var item in Regex.Split(raw, @"(?<=(?:^|[^\\])(?:\\\\)*):")) {
                // The split is capped at two parts, so only the first unescaped '=' separates key
                // from value, and the key's escapes are undone. For example, "k=a=b" gives key "k"
                // and value "a=b", and "a\:b\=c=1" gives key "a:b=c". An item with no '='
                // has no tmp[1] and throws IndexOutOfRangeException. A repeated inner key throws
                // from Add.
                tmp = NutFromConverters.KeySeparator.Split(item, 2);
                // Keys are always unescaped with StringConverter, whatever T is, while values go
                // through func. For AsStringDictionary, the item "k=x\:y" gives key "k" and value
                // "x:y".
                dict.Add(NutFromConverters.StringConverter(tmp[0]), func(tmp[1]));
            }
            return dict;
        }
        #endregion

        #region 读取列表类型
        /// <summary>
        /// 获得一个字符串列表，若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<string> AsStringList(string name) { return AsList(name, NutFromConverters.StringConverter); }


        /// <summary>
        /// 获得一个Int32列表。若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<int> AsInt32List(string name) { return AsList(name, NutFromConverters.Int32Converter); }

        /// <summary>
        /// 获得一个Int64列表。若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<long> AsInt64List(string name) { return AsList(name, NutFromConverters.Int64Converter); }

        /// <summary>
        /// 获得一个Decimal列表。若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<decimal> AsDecimalList(string name) { return AsList(name, NutFromConverters.DecimalConverter); }

        /// <summary>
        /// 获得一个<see cref="DateTime"/>列表。若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<DateTime> AsDateTimeList(string name) {
            // Backslashes are stripped because list dates are written by DateTimeInnerConverter,
            // which escapes every ':' as "\:". An element of the form yyyy-M-d H\:m\:s becomes
            // yyyy-M-d H:m:s before parsing.
            return AsList(name, x => NutFromConverters.DateTimeConverter(x.Replace("\\", string.Empty)));
        }

        /// <summary>
        /// 获得一个布尔列表。若存在key但是值为零，则返回长度为零的列表。若不存在key，则返回null
        /// </summary>
        public IList<bool> AsBoolList(string name) { return AsList(name, NutFromConverters.BoolConverter); }
        #endregion

        #region 读取字典类型
        /// <summary>
        /// 获得一个布尔字典。若存在key但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// 字典的值是这样的<c>key1=val1:key2=val2</c>。其中冒号字符可以转义，当以转移符结尾时，包括最后一组数据
        /// </summary>
        public IDictionary<string, bool> AsBoolDictionary(string name) { return AsDictionary(name, NutFromConverters.BoolConverter); }

        /// <summary>
        /// 获得一个Int32字典。若存在key但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// </summary>
        public IDictionary<string, int> AsInt32Dictionary(string name) { return AsDictionary(name, NutFromConverters.Int32Converter); }

        /// <summary>
        /// 获得一个Decimal字典。若存在key但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// </summary>
        public IDictionary<string, decimal> AsDecimalDictionary(string name) { return AsDictionary(name, NutFromConverters.DecimalConverter); }


        /// <summary>
        /// 获得一个<see cref="DateTime"/>字典。若存在key但但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// </summary>
        public IDictionary<string, DateTime> AsDateTimeDictionary(string name) {
            // The value part of each item still holds the "\:" escapes written by
            // DateTimeInnerConverter, because neither the colon split nor KeySeparator removes
            // escapes. They are stripped here as in AsDateTimeList.
            return AsDictionary(name, x => NutFromConverters.DateTimeConverter(x.Replace("\\", string.Empty)));
        }

        /// <summary>
        /// 获得一个字符串字典。若存在key但是值为零，则返回长度为零的字典。若不存在key，则返回null
        /// </summary>
        public IDictionary<string, string> AsStringDictionary(string name) { return AsDictionary(name, NutFromConverters.StringConverter); }
        #endregion
        #endregion

        #region 获取类型的代码
        #region 获取泛型类型
        /// <summary>
        /// 获取一个值
        /// </summary>
        public T Require<T>(string name, Func<string, T> converter) { return DoGet(name, () => { throw new RallevexLibException("[NUT] 缺少Key '{0}'", name); }, converter); }

        /// <summary>
        /// 获取一个字符串值
        /// </summary>
        public string RequireString(string name) { return Require(name, NutFromConverters.StringConverter); }

        /// <summary>
        /// 获取一个<see cref="int"/>(Int32)值
        /// </summary>
        public int RequireInt32(string name) { return Require(name, NutFromConverters.Int32Converter); }

        /// <summary>
        /// 获取一个<see cref="long"/>(Int64)值
        /// </summary>
        public long RequireInt64(string name) { return Require(name, NutFromConverters.Int64Converter); }

        /// <summary>
        /// 获取一个布尔值。布尔值的格式请见 <see cref="Boolean.Parse(string)"/>。
        /// </summary>
        public bool RequireBool(string name) { return Require(name, NutFromConverters.BoolConverter); }

        /// <summary>
        /// 获取一个<see cref="decimal"/>值。
        /// </summary>
        public decimal RequireDecimal(string name) { return Require(name, NutFromConverters.DecimalConverter); }

        /// <summary>
        /// 获取一个<see cref="DateTime"/>值。<see cref="DateTime" />类型的格式可以参看<see cref="NutFromConverters.DateTimeConverter(string)"/>
        /// </summary>
        public DateTime RequireDateTime(string name) { return Require(name, NutFromConverters.DateTimeConverter); }
        #endregion

        /// <summary>
        /// Shared by Get and Require. nameNotExist runs only when the key is absent: Get's lambda
        /// returns the default, and Require's lambda throws. That throw happens outside the try
        /// below, so it is never wrapped.
        /// </summary>
        private T DoGet<T>(string name, Func<T> nameNotExist, Func<string, T> converter) {
            ValidName(name);

            string raw;
            // A present key with an empty value still goes to the converter. For example, an empty
            // value read with AsInt32 fails in int.Parse and is wrapped below; it does not yield
            // the default.
            if (!mDict.TryGetValue(name, out raw))
                return nameNotExist();

            try {
                return converter(raw);
            } catch (Exception ex) {
                // RallevexLibException is rethrown untouched, so a converter's own message, such as
                // the trailing-backslash error, is not wrapped a second time.
                if (ex is RallevexLibException)
                    throw;
                // Any other exception, such as a FormatException or OverflowException from a
                // parser, becomes a RallevexLibException. The new exception is given ex along with
                // the key, the raw text and the target type's full name.
                throw new RallevexLibException(ex, "[NUT] 将'{0}'的值'{1}'转换为{2}的时候遇到错误", name, raw, typeof(T).FullName);
            }
        }
        #endregion

        #region 迭代器
        /// <summary>
        /// Yields the stored encoded strings, not converted values, in whatever order mDict
        /// enumerates them.
        /// </summary>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return mDict.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        #endregion


        /// <summary>
        /// write this to a file
        /// </summary>
        public void Write(TextWriter writer) {
            // The writer is disposed in the finally block even when a write throws, so it cannot
            // be used after Write returns.
            try {
                foreach (var pair in mDict) {
                    // Each pair becomes one key=value line, with the value in its stored encoded
                    // form. Newlines inside strings set through SetValue appear as "\n", so Parse
                    // can read the file back.
                    writer.Write(pair.Key);
                    writer.Write('=');
                    writer.WriteLine(pair.Value);
                }
            } finally {
                // With a null writer and a non-empty dictionary, the first Write throws inside the
                // try. This check keeps the finally block from raising a second exception over it.
                if (writer != null)
                    writer.Dispose();
            }
        }

        #region 设定一个原始值
        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, string val) { SetValue(name, val, NutToConverters.StringConverter); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, int val) { SetValue(name, val, NutToConverters.Int32Converter); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, long val) { SetValue(name, val, NutToConverters.Int64Converter); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, decimal val) { SetValue(name, val, NutToConverters.DecimalConverter); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, bool val) { SetValue(name, val, NutToConverters.BoolConverter); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue(string name, DateTime val) { SetValue(name, val, NutToConverters.DateTimeConverter); }

        /// <summary>
        /// 设定一个原始值
        /// </summary>
        public void SetRaw(string name, string val) { SetValue(name, val, x => x); }

        /// <summary>
        /// 设定一个值
        /// </summary>
        public void SetValue<T>(string name, T val, Func<T, string> converter) { SetItem(name, converter(val)); }
        #endregion

        #region 设置一个列表
        /// <summary>
        /// 设定一个列表
        /// </summary>
        public void SetList(string name, IEnumerable<string> val) { SetList(name, val, NutToConverters.StringConverter); }

        /// <summary>
        /// 设定一个列表
        /// </summary>
        public void SetList(string name, IEnumerable<int> val) { SetList(name, val, NutToConverters.Int32Converter); }

        /// <summary>
        /// 设定一个列表
        /// </summary>
        public void SetList(string name, IEnumerable<bool> val) { SetList(name, val, NutToConverters.BoolConverter); }

        /// <summary>
        /// 设定一个列表
        /// </summary>
        public void SetList(string name, IEnumerable<decimal> val) { SetList(name, val, NutToConverters.DecimalConverter); }

        /// <summary>
        /// 设定一个列表
        /// </summary>
        public void SetList(string name, IEnumerable<DateTime> val) { SetList(name, val, NutToConverters.DateTimeInnerConverter); }

        /// <summary>
        /// 设定一个原始列表
        /// </summary>
        public void SetList<T>(string name, IEnumerable<T> val, Func<T, string> converter) { SetItem(name, NutToConverters.ListConverter(val, converter)); }

        #endregion

        #region 设定一个字典
        /// <summary>
        /// 设定一个字典
        /// </summary>
        public void SetDictionary(string name, IDictionary<string, bool> val) { SetDictionary(name, val, NutToConverters.BoolConverter); }

        /// <summary>
        /// 设定一个字典
        /// </summary>
        public void SetDictionary(string name, IDictionary<string, int> val) { SetDictionary(name, val, NutToConverters.Int32Converter); }

        /// <summary>
        /// 设定一个字典
        /// </summary>
        public void SetDictionary(string name, IDictionary<string, decimal> val) { SetDictionary(name, val, NutToConverters.DecimalConverter); }

        /// <summary>
        /// 设定一个字典
        /// </summary>
        public void SetDictionary(string name, IDictionary<string, DateTime> val) { SetDictionary(name, val, NutToConverters.DateTimeInnerConverter); }

        /// <summary>
        /// 设定一个字典
        /// </summary>
        public void SetDictionary(string name, IDictionary<string, string> val) { SetDictionary(name, val, NutToConverters.StringConverter); }

        /// <summary>
        /// 设定一个原始字典
        /// </summary>
        public void SetDictionary<T>(string name, IDictionary<string, T> val, Func<T, string> func) { SetItem(name, NutToConverters.DictionaryConverter(val, func)); }
        #endregion

        private void SetItem(string name, string value) {
            ValidName(name);
            // The indexer adds or overwrites, so setting a name twice keeps the last value.
            // LoadDict, by contrast, rejects repeated keys.
            mDict[name] = value;
        }
    }

    #region internal static 来自字符串的转换器

    /// <summary>
    /// 来自字符串的各种转换器
    /// </summary>
    internal static class NutFromConverters
    {
        /// <summary>
        /// 字典项中键与值的分隔符：前面没有转义的'='
        /// </summary>
        internal static readonly Regex KeySeparator = new Regex(@"(?<=(?:^|[^\\])(?:\\\\)*)=");

        /// <summary>
        /// 将字符串转换为<see cref="DateTime"/>
        /// </summary>
        public static DateTime DateTimeConverter(string s) {
            // Surrounding whitespace is trimmed first, because ParseExact would reject it.
            s = s.Trim();
            string format;
            // The number of colons picks the pattern: none means date only, one means hours and
            // minutes, and any other count means hours, minutes and seconds. Three colons
            // therefore fail in ParseExact.
            var count = s.CountChar(':');
            if (count == 1) {
                // yyyy-M-d H:m
                format = "yyyy-M-d H:m";
            } else if (count == 0) {
                // yyyy-M-d
                format = "yyyy-M-d";
            } else {
                // yyyy-M-d H:m:s 
                format = "yyyy-M-d H:m:s";
            }
            // InvariantCulture fixes the separators regardless of the machine's culture.
            // Single-letter M, d, H, m and s each accept one or two digits.
            return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Used for list and dictionary elements, whose colons DateTimeInnerConverter wrote as
        /// "\:". Removing every backslash restores them before parsing.
        /// </summary>
        static DateTime InnerDateTimeConverter(string s) {
            return DateTimeConverter(s.Replace("\\",string.Empty));
        }

        /// <summary>
        /// 将<paramref name="s"/>转换为<see cref="string"/>
        /// </summary>
        public static string StringConverter(string s) {
            // 创造一个字符串构造器
            var sb = new StringBuilder(s);
            // sb shrinks as escapes are removed, so Length is read again on each pass. After a
            // removal, i points at the escaped character, which the loop then steps past. That is
            // why two backslashes yield one backslash that does not start a new escape.
            for (var i = 0; i < sb.Length; i++) {
                // 当遇到转义字符，删除转义字符并转换
                switch (sb[i]) {
                    case '\\':
                        try {
                            // Reading sb[i + 1] past the end throws IndexOutOfRangeException,
                            // which is how a lone trailing backslash is caught. The read comes
                            // before Remove, so sb is still unchanged when the error is raised.
                            var next = sb[i + 1];
                            sb.Remove(i, 1);
                            // Only 'n' maps to a newline. Any other escaped character, such as
                            // ':', '=' or '\', is kept as itself with the backslash dropped.
                            switch (next) {
                                case 'n':
                                    sb[i] = '\n';
                                    break;
                            }
                        } catch (IndexOutOfRangeException) {
                            // 转义字符不能作为结尾
                            throw new RallevexLibException("[NUT] 字符串'{0}'格式不正确，'\\'不能是结束字符", s);
                        }

                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 读取int (Int32)
        /// </summary>
        public static int Int32Converter(string s) {
            s = s.Trim();
            try {
                // Decimal text is tried first, so " -42 " works after the trim. The 0x or 0X
                // prefix is only tried as hex after a FormatException. "0x1F" gives 31, and
                // "0xFFFFFFFF" gives -1 because AllowHexSpecifier fills all 32 bits.
                // OverflowException is not caught here.
                return int.Parse(s);
            } catch (FormatException) {
                if (s.StartsWith("0x") || s.StartsWith("0X")) {
                    return int.Parse(s.Substring(2), NumberStyles.AllowHexSpecifier);
                }
                // Text that is neither decimal nor 0x-prefixed rethrows the original
                // FormatException with its stack trace kept.
                throw;
            }
        }

        /// <summary>
        /// 读取long (Int64)
        /// </summary>
        public static long Int64Converter(string s) {
            s = s.Trim();
            try {
                // Same order as Int32Converter over 64 bits: "0x1F" gives 31, and sixteen F digits
                // give -1.
                return long.Parse(s);
            } catch (FormatException) {
                if (s.StartsWith("0x") || s.StartsWith("0X")) {
                    return long.Parse(s.Substring(2), NumberStyles.AllowHexSpecifier);
                }
                throw;
            }
        }

        /// <summary>
        /// 布尔值的格式请见 <see cref="Boolean.Parse(string)"/>
        /// </summary>
        public static readonly Func<string, bool> BoolConverter = bool.Parse;

        /// <summary>
        /// decimal的格式请见<see cref="Decimal.Parse(string)"/>
        /// </summary>
        public static readonly Func<string, decimal> DecimalConverter = decimal.Parse;

        #region 不太重要的代码

        #region 解析列表和字典
        /// <summary>
        /// 解析列表
        /// </summary>
        static IEnumerable<T> ParseList<T>(string s, Func<string, T> func) {
            // Empty input skips the split, because Regex.Split on an empty string yields one empty
            // element that would otherwise be handed to the converter.
            if (s.Length == 0)
                return Array<T>.Empty;
            // ToArray runs every conversion right away, so a bad element fails here and not later
            // during enumeration.
            return Regex
                .Split(s, @"(?<=(?:^|[^\\])(?:\\\\)*):")
                .Select(func)
                .ToArray();
        }

        /// <summary>
        /// 解析字典
        /// </summary>
        static TDictionary ParseDictionary<T, TDictionary>(string s, Func<string, T> func) where TDictionary : IDictionary<string, T>, new() {
            // Empty input skips the split for the same reason as in ParseList, and returns
            // Object<TDictionary>.Instance without building a new dictionary.
            if (s.Length == 0)
                return Object<TDictionary>.Instance;
            var dict = new TDictionary();
            string[] tmp;
            foreach (var item in Regex.Split(s, @"(?<=(?:^|[^\\])(?:\\\\)*):")) {
                // Same item format as NutFile.AsDictionary: the first unescaped '=' splits key
                // from value, the key is unescaped with StringConverter, and a repeated key throws
                // from Add.
                tmp = NutFromConverters.KeySeparator.Split(item, 2);
                dict.Add(NutFromConverters.StringConverter(tmp[0]), func(tmp[1]));
            }
            return dict;
        }
        #endregion

        /// <summary>
        /// 根据类型获取转换器
        /// </summary>
        public static Func<string, object> GetByType(Type type) { return ConvertersByType[type]; }

        /// <summary>
        /// 为Nut提供的类型转换器
        /// </summary>
        private static readonly IDictionary<Type, Func<string, object>> ConvertersByType = CreateConvertersByType();

        /// <summary>
        /// 创造类型转换器
        /// </summary>
        static IDictionary<Type, Func<string, object>> CreateConvertersByType() {
            // The capacity of 15 matches the entries below: five scalar types, five IEnumerable
            // types and five Hashtable types. Lists and dictionaries use InnerDateTimeConverter
            // and single values use DateTimeConverter, matching the writer side. Any type not
            // listed makes GetByType throw KeyNotFoundException from the indexer.
            return new Dictionary<Type, Func<string, object>>(15) {
                {
                    typeof (bool),
                    x => BoolConverter(x)
                },
                {
                    typeof (int),
                    x => Int32Converter(x)
                },
                {
                    typeof (decimal),
                    x => DecimalConverter(x)
                },
                {
                    typeof (DateTime),
                    x => DateTimeConverter(x)
                },
                {
                    typeof (string),
                    StringConverter
                },
                {
                    typeof (IEnumerable<bool>),
                    x => ParseList(x, BoolConverter)
                },
                {
                    typeof (IEnumerable<int>),
                    x => ParseList(x, Int32Converter)
                },
                {
                    typeof (IEnumerable<decimal>),
                    x => ParseList(x, DecimalConverter)
                },
                {
                    typeof (IEnumerable<DateTime>),
                    x => ParseList(x, InnerDateTimeConverter)
                },
                {
                    typeof (IEnumerable<string>),
                    x => ParseList(x,StringConverter)
                },
                {
                    typeof (BoolHashtable),
                    x => ParseDictionary<bool, BoolHashtable>(x, BoolConverter)
                },
                {
                    typeof (IntHashtable),
                    x => ParseDictionary<int, IntHashtable>(x, Int32Converter)
                },
                {
                    typeof (DecimalHashtable),
                    x => ParseDictionary<decimal, DecimalHashtable>(x, DecimalConverter)
                },
                {
                    typeof (DateTimeHashtable),
                    x => ParseDictionary<DateTime, DateTimeHashtable>(x, InnerDateTimeConverter)
                },
                {
                    typeof (StringHashtable),
                    x => ParseDictionary<string, StringHashtable>(x, StringConverter)
                }
            };
        }
        #endregion
    }
    #endregion

    #region internal static 到字符串的转换器

    /// <summary>
    /// 到字符串的各种转换器
    /// </summary>
    internal static class NutToConverters
    {
        /// <summary>
        /// 布尔值
        /// </summary>
        public static string BoolConverter(bool val) { return val.ToString(); }

        /// <summary>
        /// <see cref="int" />(Int32)
        /// </summary>
        public static string Int32Converter(int val) { return val.ToString(); }

        /// <summary>
        /// <see cref="long" />(Int64)
        /// </summary>
        public static string Int64Converter(long val) { return val.ToString(); }

        /// <summary>
        /// <see cref="decimal" />
        /// </summary>
        public static string DecimalConverter(decimal val) { return val.ToString(); }

        /// <summary>
        /// <see cref="DateTime" />
        /// </summary>
        public static string DateTimeConverter(DateTime val) { return val.CommonDateTimeToString(); }

        /// <summary>
        /// <see cref="DateTime" />
        /// </summary>
        public static string DateTimeInnerConverter(DateTime val) { return DateTimeConverter(val).Replace(":", @"\:"); }

        /// <summary>
        /// <see cref="string" />
        /// </summary>
        public static string StringConverter(string val) { return val.Replace(@"\", @"\\").Replace("\n",@"\n").Replace(":",@"\:"); }

        /// <summary>
        /// 列表
        /// </summary>
        public static string ListConverter<T>(IEnumerable<T> list, Func<T, string> func) { return string.Join(":", list.Select(func)); }

        /// <summary>
        /// 字典
        /// </summary>
        public static string DictionaryConverter<T>(IDictionary<string, T> list, Func<T, string> func) { return string.Join(":", list.Select(x => StringConverter(x.Key).Replace("=", @"\=") + "=" + func(x.Value))); }

        /// <summary>
        /// 为Nut提供的类型转换器
        /// </summary>
        static IDictionary<Type, Func<object, string>> ConvertersByType = CreateConvertersByType();

        /// <summary>
        /// 创造类型转换器
        /// </summary>
        static IDictionary<Type, Func<object, string>> CreateConvertersByType() {
            // Mirrors NutFromConverters.CreateConvertersByType entry for entry. Dates inside lists
            // and dictionaries use DateTimeInnerConverter so that their colons are not taken as
            // element separators. Dictionary keys also get '=' escaped as "\=", which KeySeparator
            // skips when reading. StringConverter doubles backslashes before adding the "\n" and
            // "\:" escapes, so the backslashes it adds are not doubled again. Each lambda casts
            // its object, so a value of the wrong type throws InvalidCastException.
            return new Dictionary<Type, Func<object, string>> {
                {
                    typeof (bool),
                    x => BoolConverter((bool) x)
                },
                {
                    typeof (int),
                    x => Int32Converter((int) x)
                },
                {
                    typeof (decimal),
                    x => DecimalConverter((decimal) x)
                },
                {
                    typeof (DateTime),
                    x => DateTimeConverter((DateTime) x)
                },
                {
                    typeof (string),
                    x => StringConverter((string) x)
                },
                {
                    typeof (IEnumerable<bool>),
                    x => ListConverter((IEnumerable<bool>) x, BoolConverter)
                },
                {
                    typeof (IEnumerable<int>),
                    x => ListConverter((IEnumerable<int>) x, Int32Converter)
                },
                {
                    typeof (IEnumerable<decimal>),
                    x => ListConverter((IEnumerable<decimal>) x, DecimalConverter)
                },
                {
                    typeof (IEnumerable<DateTime>),
                    x => ListConverter((IEnumerable<DateTime>) x, DateTimeInnerConverter)
                },
                {
                    typeof (IEnumerable<string>),
                    x => ListConverter((IEnumerable<string>) x,StringConverter)
                },
                {
                    typeof (BoolHashtable),
                    x => DictionaryConverter((IDictionary<string,bool>) x, BoolConverter)
                },
                {
                    typeof (IntHashtable),
                    x => DictionaryConverter((IDictionary<string,int>) x, Int32Converter)
                },
                {
                    typeof (DecimalHashtable),
                    x => DictionaryConverter((IDictionary<string,decimal>) x, DecimalConverter)
                },
                {
                    typeof (DateTimeHashtable),
                    x => DictionaryConverter((IDictionary<string,DateTime>) x, DateTimeInnerConverter)
                },
                {
                    typeof (StringHashtable),
                    x => DictionaryConverter((IDictionary<string,string>) x,StringConverter)
                }
            };
        }

        /// <summary>
        /// 根据类型获取转换器
        /// </summary>
        public static Func<object, string> GetByType(Type type) { return ConvertersByType[type]; }

    }
    #endregion
}
