/*
 * Drives the HTTP framing types over a real loopback TCP connection. The client writes a request
 * line, headers and body, and the server side parses them back. The server then answers with
 * status lines, and Content-Length limits how much the reader returns. Everything runs in order on
 * one thread, and each small message waits in the socket buffers until the other side reads it. A
 * second test feeds header lines one at a time to check line folding and the end-of-headers
 * result.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rallevex.Utils.Net;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public class HttpFramingTests
    {
        [Fact]
        public void RequestAndResponseCrossALoopbackSocketPair()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the Connect call.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    // Connect has to come first on this single thread, because AcceptSocket blocks
                    // until a connection is pending.
                    using (Socket server = listener.AcceptSocket())
                    {
                        var request = new HttpWriteStream(client);
                        request.Write(new HttpRequestLine("POST", "/Rest.aspx"));
                        var headers = new HttpHeaders();
                        headers.SetHost("localhost");
                        headers.SetContentLength(5);
                        request.Write(headers);
                        request.Write("hello");

                        var serverIn = new HttpReadStream(server);
                        HttpRequestLine line = serverIn.ReadRequestLine();
                        HttpHeaders got = serverIn.ReadHeaders();
                        // Limits the stream to the 5 body bytes, so ReadToEnd stops there instead
                        // of waiting for the connection to close.
                        serverIn.SetLength(got.GetContentLength(0));
                        string body = new StreamReader(serverIn).ReadToEnd();

                        Assert.Equal("POST", line.Method);
                        Assert.Equal("/Rest.aspx", line.Url);
                        // The request line was built without a version, yet it reads back as
                        // HTTP/1.1.
                        Assert.Equal("HTTP/1.1", line.Version);
                        Assert.Equal("localhost", got.GetHost(null));
                        Assert.Equal("hello", body);

                        var response = new HttpWriteStream(server);
                        response.Write(new HttpStatusLine(404, "Not Found", "HTTP/1.1"));
                        var responseHeaders = new HttpHeaders();
                        responseHeaders.SetContentLength(0);
                        response.Write(responseHeaders);

                        var clientIn = new HttpReadStream(client);
                        HttpStatusLine status = clientIn.ReadStatusLine();
                        Assert.Equal(404, status.Code);
                        Assert.Equal("Not Found", status.Reason);
                        // The header was sent with a value of 0; the -1 default would show only if
                        // Content-Length were absent.
                        Assert.Equal(0, clientIn.ReadHeaders().GetContentLength(-1));

                        // A body ends at its length, though the next message follows it on the wire.
                        response.Write(new HttpStatusLine(200, "OK", "HTTP/1.1"));
                        responseHeaders.SetContentLength(2);
                        response.Write(responseHeaders);
                        clientIn.ReadStatusLine();
                        clientIn.SetLength(clientIn.ReadHeaders().GetContentLength(0));
                        response.Write("okHTTP/1.1 200 OK\r\n");
                        // Asks for 64 bytes while more are waiting on the socket, yet gets 2, the
                        // length taken from Content-Length.
                        Assert.Equal(2, clientIn.Read(new byte[64], 0, 64));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void HeaderContinuationLinesJoinThePreviousValue()
        {
            var headers = new HttpHeaders();

            // ParseLine returns true while further header lines may follow.
            Assert.True(headers.ParseLine("X-Long: a"));
            // A line that starts with whitespace continues X-Long and is joined to it with one
            // space, which gives "a b".
            Assert.True(headers.ParseLine(" b"));
            // An empty line ends the header block, so the result is false.
            Assert.False(headers.ParseLine(""));
            Assert.Equal("a b", headers["X-Long"]);
            // A status line with no reason phrase parses to an empty Reason, not null.
            Assert.Equal("", HttpStatusLine.Parse("HTTP/1.1 204").Reason);
        }
    }
}
