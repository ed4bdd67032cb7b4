/*
 * Collects debug trace text in an in-memory buffer that can be read back whole or filtered by
 * bracketed prefix. Setting Enable to true creates a new StringBuilder and StringWriter, which
 * discards anything buffered before, and registers a ResetUtil callback that turns tracing off and
 * clears the buffer. The writing methods carry Conditional("DEBUG"), so calls to them are removed
 * from callers compiled without DEBUG. Inside, they lock on the TraceLog type and write only while
 * Enable is true. Get flushes the writer before reading the buffer, and the Clear variants empty
 * the builder in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Rallevex.Utils.IO;

namespace Rallevex.Utils
{
    public static class TraceLog
    {
        static StringBuilder mStringBuilder;
        static TextWriter mWriter;
        static bool mEnable;
        public static bool Enable
        {
            get { return mEnable; }
            set
            {
                mEnable = value;

                // Setting false keeps the buffer, so Get still returns what was logged. Every true
                // assignment registers one more reset callback.
                if (value)
                {
                    mStringBuilder = new StringBuilder();
                    mWriter = new StringWriter(mStringBuilder, CultureInfo.InvariantCulture);

                    ResetUtil.Add(() =>
                    {
                        mEnable = false;
                        Clear();
                    });
                }
            }
        }

        [Conditional("DEBUG")]
        public static void NewLine(object caller, string format, params object[] args)
        {
            NewLine(caller, string.Format(format, args));
        }


        [Conditional("DEBUG")]
        public static void NewLine(object caller, string msg)
        {
            // The prefix is the runtime type name of caller, without its namespace; a
            // RealTimerService caller, for example, writes "[RealTimerService] msg".
            NewLineRaw(caller.GetType().Name, msg);
        }

        [Conditional("DEBUG")]
        public static void NewLineRaw(string prefix, string format, params object[] args)
        {
            NewLineRaw(prefix, string.Format(format, args));
        }

        [Conditional("DEBUG")]
        public static void NewLineRaw(string prefix, string msg)
        {
            // Enable is checked inside the lock, so a write cannot slip in while another thread is
            // writing.
            lock (typeof(TraceLog))
            {
                if (!Enable) return;

                mWriter.Write('[');
                mWriter.Write(prefix);
                mWriter.Write(']');
                mWriter.Write(' ');
                mWriter.WriteLine(msg);
            }
        }

        [Conditional("DEBUG")]
        public static void Write(string str)
        {
            lock (typeof(TraceLog))
            {
                if (!Enable) return;

                mWriter.Write(str);
            }
        }

        [Conditional("DEBUG")]
        public static void Write(string format, object[] args)
        {
            Write(string.Format(format, args));
        }

        [Conditional("DEBUG")]
        public static void WriteLine(String line)
        {
            lock (typeof(TraceLog))
            {
                if (!Enable) return;

                mWriter.WriteLine(line);
            }
        }

        [Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] args)
        {
            WriteLine(string.Format(format, args));
        }

        public static string FilterGet(params string[] prefixs)
        {
            var result = new StringBuilder();

            // Keeps only lines that begin with "[prefix]" exactly as NewLineRaw writes them, so
            // later lines of a message that contains line breaks lack the prefix and are left out.
            var lines = new LineReader(new StringReader(Get()), false).Where(line => prefixs.Any(prefix => line.StartsWith(StringUtil.Quote('[', ']', prefix))));
            foreach (var str in lines)
            {
                result.AppendLine(str);
            }

            return result.ToString();
        }

        public static string FilterGetAndClear(params string[] prefixs)
        {
            var result = FilterGet(prefixs);
            Clear();
            return result;
        }


        public static string Get()
        {
            // Before tracing is first enabled there is no buffer, so an empty string is returned.
            if (mStringBuilder == null) return string.Empty;

            // Flushing pushes any text still held by the writer into the builder before it is
            // read.
            mWriter.Flush();
            return mStringBuilder.ToString();
        }

        public static string GetAndClear()
        {
            string result = Get();
            Clear();
            return result;
        }

        public static void Clear()
        {
            if (mStringBuilder != null)
            {
                mWriter.Flush();
                // Emptying the same builder, rather than replacing it, keeps mWriter pointed at
                // the buffer that Get reads.
                mStringBuilder.Remove(0, mStringBuilder.Length);
            }
        }


    }
}
