using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Rallevex.EnterpriseServices.JsonRpc;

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
            // NamedValue.Init may run once per process and NamedValueLookupTests makes that call, so the
            // server gets no namedvalues= setting here; its id types are scanned as the server scans its own.
            Utils.NamedValueLookupTests.EnsureInit();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            Rallevex.Server.Program.Start(new[] { "url=" + url, "reports=" + Reports.StoredReports.ConString, "reportdb=" + Reports.StoredReports.DbName });
            NamedValueScanner.Scan();
            return url;
        }
    }
}
