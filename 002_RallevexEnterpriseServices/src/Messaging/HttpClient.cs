/*
 * Sends an HTTP/1.0 POST over a raw TCP socket, either straight to the target host or through a
 * proxy, and returns the response body. Post writes the request line, headers and body, then reads
 * status lines and headers, skipping any 100 Continue replies. It then limits the read stream to
 * the Content-Length and reads the body. The proxy fields are set only by the two-argument
 * constructor. They decide both where the socket connects and whether the request line carries the
 * full URL or just the path and query.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Rallevex.Utils;
using Rallevex.Utils.IO;
using Rallevex.Utils.Net;

namespace Rallevex.EnterpriseServices.Messaging
{
    public class HttpClient : IHttpClient
    {
        readonly string mProxyServer;
        readonly int mProxPort;
        public HttpClient() { }
        public HttpClient(string proxyServer, int proxPort)
        {
            this.mProxyServer = proxyServer;
            this.mProxPort = proxPort;
        }

        public byte[] Post(string url, byte[] data)
        {
            Uri uri = new Uri(url);
            using (var s = Connect(uri))
            using (var o = new BufferedStream(new HttpWriteStream(s)))
            {
                new HttpRequestLine("POST", GetRequestUri(uri), "HTTP/1.0").Write(o);
                var hs = new HttpHeaders();
                hs.SetHost(uri.Host);
                hs.SetContentLength(data.Length);
                hs["User-Agent"] = "Wrf Client (dotnet 3.5)";
                hs.Write(o);
                o.Write(data, 0, data.Length);
                o.Flush();

                var i = new HttpReadStream(s);

                HttpStatusLine status;
                // A 100 Continue reply is interim, so the loop reads again until a final status
                // and its headers arrive.
                do
                {
                    status = i.ReadStatusLine();
                    hs = i.ReadHeaders();
                } while (status.Code == (int)HttpStatusCode.Continue);

                // When no Content-Length header is present, int.MaxValue is passed as the
                // fallback, so the body is read until the stream ends.
                i.SetLength(hs.GetContentLength(int.MaxValue));

                // Non-200 replies still have their body read, so the server's error text goes into
                // the exception.
                if (status.Code != (int)HttpStatusCode.OK)
                {
                    throw new RallevexLibException("[Messaging] HttpError: " + status.Code + " " + status.Reason + Encoding.UTF8.GetString(ReadToEnd(i)));
                }

                return ReadToEnd(i);
            }

        }

        string GetRequestUri(Uri uri)
        {
            return ProxyEnabled ? uri.OriginalString : uri.PathAndQuery;
        }

        Socket Connect(Uri uri)
        {
            // The socket is IPv4 only.
            var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            if (ProxyEnabled) s.Connect(mProxyServer, mProxPort);
            else s.Connect(uri.Host, uri.Port);
            return s;
        }

        /// <summary>
        /// The parameterless constructor leaves the proxy server null, so that instance connects
        /// directly.
        /// </summary>
        bool ProxyEnabled { get { return mProxyServer != null; } }


        static byte[] ReadToEnd(Stream input)
        {
            using (var os = new MemoryStream())
            {
                FileUtil.CopyStreamOnly(input, os);
                return os.ToArray();
            }
        }
    }
}
