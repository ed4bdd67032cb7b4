/*
 * Holds HTTP header fields in a case-insensitive dictionary with one value per name, so
 * "content-length" and "Content-Length" are the same entry. A repeated name replaces the earlier
 * value. ParseLine fills it from raw header lines. The typed getters go through GetDefault, which
 * returns the default when a header is absent and parses it otherwise. Write serialises every pair
 * as "Name: value" and then adds the blank line that ends the block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Net
{
    public class HttpHeaders
    {
        readonly Dictionary<string, string> mValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HttpHeaders()
        {
        }

        public HttpHeaders(IEnumerable<KeyValuePair<string, string>> headers)
        {
            mValues.EAddRange(headers);
        }

        public IEnumerable<KeyValuePair<string, string>> All
        {
            get
            {
                return mValues;
            }
        }

        public DateTimeOffset GetDate(DateTimeOffset defaultValue)
        {
            // Format "r" is the RFC 1123 form; a present Date in any other form makes ParseExact
            // throw FormatException rather than fall back to the default.
            return GetDefault("Date", defaultValue, x => DateTimeOffset.ParseExact(x, "r", CultureInfo.InvariantCulture));
        }

        public void SetDate(DateTimeOffset value)
        {
            // DateTimeOffset's "r" format writes the instant in UTC, the same form GetDate parses.
            this["Date"] = value.ToString("r");
        }

        public string GetDefault(string name, string defaultValue)
        {
            return mValues.Get(name, defaultValue);
        }

        public int GetContentLength(int defaultValue)
        {
            // int.Parse uses the current culture, and a malformed or oversized value throws
            // instead of returning the default.
            return GetDefault("Content-Length", defaultValue, int.Parse);
        }

        public void SetContentLength(int value)
        {
            this["Content-Length"] = value.ToString(CultureInfo.InvariantCulture);
        }

        public string GetContentType(string defaultValue)
        {
            return GetDefault("Content-Type", defaultValue);
        }

        public void SetContentType(string value)
        {
            this["Content-Type"] = value;
        }

        public string GetContentEncoding(string defaultValue)
        {
            return GetDefault("Content-Encoding", defaultValue);
        }

        public void SetContentEncoding(string value)
        {
            this["Content-Encoding"] = value;
        }

        public string GetHost(string defaultValue)
        {
            return GetDefault("Host", defaultValue);
        }

        public void SetHost(string value)
        {
            this["Host"] = value;
        }

        public string GetCacheControl(string defaultValue)
        {
            return GetDefault("Cache-Control", defaultValue);
        }

        public string GetExpires(string defaultValue)
        {
            return GetDefault("Expires", defaultValue);
        }

        public string GetLastModified(string defaultValue)
        {
            return GetDefault("Last-Modified", defaultValue);
        }

        T GetDefault<T>(string name, T defaultValue, Func<string, T> func)
        {
            string s;
            if (!TryGetValue(name, out s))
                return defaultValue;
            else
                return func(s);
        }

        public string this[string name]
        {
            get
            {
                // Throws KeyNotFoundException for a missing name; use TryGetValue or the Get
                // methods when a header may be absent.
                return mValues[name];
            }
            set
            {
                mValues[name] = value;
            }
        }

        public bool TryGetValue(string name, out string value)
        {
            return mValues.TryGetValue(name, out value);
        }

        /// <summary>
        /// Last parsed header name, kept so that a continuation line can be appended to it.
        /// </summary>
        string mLastName;

        public bool ParseLine(string line)
        {
            if (line.Length == 0)
                return false;

            // A line starting with a space or tab continues the previous header and is appended
            // with its leading whitespace: "X: a" then " b" gives "a b".
            if (line[0] == ' ' || line[0] == '\t')
            {
                this[mLastName] += line;
            }
            else
            {
                // The name is everything before the first colon, so "Host: h:80" stores Host as
                // "h:80".
                var index = line.IndexOf(':');
                mLastName = line.Substring(0, index);
                this[mLastName] = line.Substring(index + 2); //冒号后面还跟了个空格
            }

            return true;
        }

        public void Write(Stream stream)
        {
            foreach (var pair in mValues)
            {
                // A null value fails the check, with the key as the message, before anything is
                // written for that pair.
                PCheck.IsNotNull(pair.Value, pair.Key);

                stream.Write(pair.Key);
                // 58 is ':' and 32 is a space.
                stream.WriteByte(58);
                stream.WriteByte(32);
                stream.Write(pair.Value);
                stream.WriteLine();
            }
            // This extra CRLF is the blank line that ends the header block.
            stream.WriteLine();
        }
    }
}
