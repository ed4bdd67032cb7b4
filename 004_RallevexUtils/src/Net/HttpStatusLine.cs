/*
 * Models the status line of an HTTP response; Parse and Write both use the order version, code,
 * reason.
 */
namespace Rallevex.Utils.Net
{
    using System;
    using System.IO;

    public class HttpStatusLine
    {
        public HttpStatusLine(int code, string reason, string version)
        {
            this.Code = code;
            this.Reason = reason;
            this.Version = version;
        }

        public int Code { get; set; }

        public string Reason { get; set; }

        public string Version { get; set; }

        public static HttpStatusLine Parse(string line)
        {
            // With a limit of 3 the reason keeps its spaces: "HTTP/1.1 404 Not Found" gives reason
            // "Not Found".
            string[] parts = line.Split(new char[] { ' ' }, 3);
            if (parts.Length == 3)
            {
                return new HttpStatusLine(int.Parse(parts[1]), parts[2], parts[0]);
            }
            // A line like "HTTP/1.1 204" has no third part and gets an empty reason; a line with
            // no code part throws IndexOutOfRangeException.
            return new HttpStatusLine(int.Parse(parts[1]), string.Empty, parts[0]);
        }

        public void Write(Stream stream)
        {
            stream.Write(this.Version);
            stream.WriteSpace();
            stream.Write(this.Code.ToString());
            stream.WriteSpace();
            stream.Write(this.Reason);
            stream.WriteLine();
        }
    }
}
