using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Rallevex.Tests
{
    /// <summary>
    /// The server (server/, Rallevex.Server) started in this process once for the test run, on a free loopback port.
    /// Its folder is this bin folder, so this assembly's [Rpc] methods and [RpcObject] types are served too.
    /// (Not named Server: the server's tests live in the namespace Rallevex.Tests.Server.)
    /// </summary>
    public static class TestServer
    {
        private static readonly Lazy<string> mUrl = new Lazy<string>(Start);

        /// <summary>The listen URL, ending in "/": JSON-RPC goes to Url + "Rest.aspx" or Url + "O/Sub/Rest.aspx".</summary>
        public static string Url
        {
            get { return mUrl.Value; }
        }

        /// <summary>Posts a JSON-RPC request to Url + path and returns the response text.</summary>
        public static string Post(string json, string path = "Rest.aspx")
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                return client.UploadString(Url + path, json);
            }
        }

        private static string Start()
        {
            // NamedValueLookupTests' NamedValue.Init comes first and the server's, on a file with the same values and
            // one more mask, replaces it (the once-only check is DEBUG's); LookupValue stays NamedValueLookupTests'.
            // The server's db= is the tests' database, whose Dmo.Init comes first so that it stays the default.
            Utils.NamedValueLookupTests.EnsureInit();
            Database.InitDmo();
            string namedValues = Path.GetTempFileName();
            string color = "Rallevex.Tests.Utils.NamedValueLookupTests+Color, Rallevex.Tests";
            File.WriteAllText(namedValues, color + "=Red=1:Green=2:Blue=3\n" + color + "/warm=1\n" + color + "/cool=2:3\n");
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            Rallevex.Server.Program.Start(new[] { "url=" + url, "reports=" + Reports.StoredReports.ConString, "reportdb=" + Reports.StoredReports.DbName,
                "db=" + Database.ConnectionString("Tests"), "namedvalues=" + namedValues });
            return url;
        }
    }
}
