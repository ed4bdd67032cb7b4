/*
 * Stream extension methods that write HTTP start lines, headers, text and CRLF terminators, and
 * read a status line, request line or header block from an HttpReadStream one line at a time. Text
 * is encoded as UTF-8 through HeaderEncoding.
 */
using System.IO;
using System.Text;

namespace Rallevex.Utils.Net
{
    public static class Extensions
    {
        public static void Write(this Stream stream, byte[] buf)
        {
            stream.Write(buf, 0, buf.Length);
        }

        public static void Write(this Stream stream, string s)
        {
            var data = HeaderEncoding.GetBytes(s);
            stream.Write(data);
        }

        public static void WriteSpace(this Stream stream)
        {
            // 32 is the ASCII space byte.
            stream.WriteByte(32);
        }

        public static void WriteLine(this Stream stream)
        {
            stream.Write(CRLF);
        }

        public static void Write(this Stream stream, HttpStatusLine line)
        {
            line.Write(stream);
        }

        public static void Write(this Stream stream, HttpHeaders headers)
        {
            headers.Write(stream);
        }

        public static void Write(this Stream stream, HttpRequestLine line)
        {
            line.Write(stream);
        }

        public static HttpStatusLine ReadStatusLine(this HttpReadStream stream)
        {
            return HttpStatusLine.Parse(stream.ReadLine());
        }

        public static HttpHeaders ReadHeaders(this HttpReadStream stream)
        {
            // ParseLine returns false on the empty line, so this consumes the header block up to
            // and including the blank line that separates it from the body.
            var ret = new HttpHeaders();
            while (ret.ParseLine(stream.ReadLine())) ;
            return ret;
        }

        public static HttpRequestLine ReadRequestLine(this HttpReadStream stream)
        {
            return HttpRequestLine.Parse(stream.ReadLine());
        }

        internal static readonly Encoding HeaderEncoding = Encoding.UTF8;
        internal const byte CR = 13;
        internal const byte LF = 10;

        /// <summary>
        /// Written lines end with these two bytes, and HttpReadStream.ReadLine looks for the same
        /// pair.
        /// </summary>
        internal static readonly byte[] CRLF = { CR, LF };
    }
}
