/*
 * Models the first line of an HTTP request, read from a string by Parse and written to a stream by
 * Write.
 */
namespace Rallevex.Utils.Net
{
    using System;
    using System.IO;

    public class HttpRequestLine
    {
        public HttpRequestLine(string method, string url)
            : this(method, url, "HTTP/1.1")
        {
        }

        public HttpRequestLine(string method, string url, string version)
        {
            this.Method = method;
            this.Version = version;
            this.Url = url;
        }

        public string Method { get; set; }

        public string Version { get; set; }

        public string Url { get; set; }

        public static HttpRequestLine Parse(string line)
        {
            // The limit of 3 leaves any further spaces in the last part, e.g. "GET /x HTTP/1.1"
            // gives "GET", "/x", "HTTP/1.1"; fewer than three parts throws
            // IndexOutOfRangeException.
            string[] parts = line.Split(new char[] { ' ' }, 3);
            return new HttpRequestLine(parts[0], parts[1], parts[2]);
        }

        public void Write(Stream stream)
        {
            stream.Write(this.Method);
            stream.WriteSpace();
            stream.Write(this.Url);
            stream.WriteSpace();
            stream.Write(this.Version);
            stream.WriteLine();
        }
    }
}
