/*
 * Writes JSON straight to a TextWriter, one token per call, and keeps no nesting state. The caller
 * must pair each Begin with its End, use names only inside objects and give each name exactly one
 * value. A single flag, mNeedComma, stands for "a value was just written in this container".
 * WriteRaw writes a comma before the next value or container opening when the flag is set. Begin
 * calls and names clear the flag, while values and End calls set it.
 */
using System;
using System.Globalization;
using System.IO;

namespace Rallevex.Json
{
    /// <summary>
    /// Streaming JSON writer. Commas between members and items are written by the writer itself;
    /// a name is written with its colon and the next value follows it.
    /// </summary>
    public sealed class JsonWriter : IDisposable
    {
        private readonly TextWriter mWriter;
        // True after a value, so the next name or value in the same container needs a comma.
        private bool mNeedComma;

        public JsonWriter(TextWriter writer)
        {
            mWriter = writer;
        }

        public void BeginObject()
        {
            WriteRaw("{");
            // WriteRaw has just set the flag, so it is cleared here to keep a comma off the first
            // member.
            mNeedComma = false;
        }

        public void EndObject()
        {
            // The bracket is written directly, not through WriteRaw, so no comma goes before it.
            // Setting the flag afterwards makes the closed container count as a value. BeginArray,
            // Write(1), BeginObject, EndObject, Write(2) gives [1,{},2].
            mWriter.Write('}');
            mNeedComma = true;
        }

        public void BeginArray()
        {
            WriteRaw("[");
            mNeedComma = false;
        }

        public void EndArray()
        {
            mWriter.Write(']');
            mNeedComma = true;
        }

        public void EmptyObject()
        {
            WriteRaw("{}");
        }

        public void EmptyArray()
        {
            WriteRaw("[]");
        }

        public void WriteName(string name)
        {
            // The name goes through Write(string), so it gets the comma and the escaping of a
            // string value. A null name would come out as null.
            Write(name);
            mWriter.Write(':');
            // Cleared after the colon so that the value which follows gets no comma.
            mNeedComma = false;
        }

        public void WriteNull()
        {
            WriteRaw("null");
        }

        public void Write(string value)
        {
            if (value == null)
            {
                WriteNull();
                return;
            }
            // Only the opening quote goes through WriteRaw, so the comma check and the flag update
            // happen once per string. The characters and the closing quote are written directly.
            WriteRaw("\"");
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '"':
                        mWriter.Write("\\\"");
                        break;
                    case '\\':
                        mWriter.Write("\\\\");
                        break;
                    case '\b':
                        mWriter.Write("\\b");
                        break;
                    case '\f':
                        mWriter.Write("\\f");
                        break;
                    case '\n':
                        mWriter.Write("\\n");
                        break;
                    case '\r':
                        mWriter.Write("\\r");
                        break;
                    case '\t':
                        mWriter.Write("\\t");
                        break;
                    default:
                        if (ch < 0x20)
                        {
                            mWriter.Write(string.Format("\\u{0:x4}", (int)ch));
                        }
                        else
                        {
                            mWriter.Write(ch);
                        }
                        break;
                }
            }
            mWriter.Write('"');
        }

        public void Write(bool value)
        {
            WriteRaw(value ? "true" : "false");
        }

        public void Write(short value)
        {
            WriteRaw(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(int value)
        {
            WriteRaw(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Write(float value)
        {
            // The "R" round-trip format gives text that parses back to the same float value. The
            // double overload below does the same.
            WriteRaw(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Write(double value)
        {
            WriteRaw(value.ToString("R", CultureInfo.InvariantCulture));
        }

        public void Write(decimal value)
        {
            WriteRaw(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Dispose()
        {
            // Only flushes the TextWriter. The caller still owns it and must close it.
            mWriter.Flush();
        }

        // Writes one value (or the opening of a container), with a comma before it when needed.
        private void WriteRaw(string text)
        {
            if (mNeedComma)
            {
                mWriter.Write(',');
            }
            mWriter.Write(text);
            mNeedComma = true;
        }
    }
}
