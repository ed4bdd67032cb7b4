// The program's start: hosts the JSON-RPC back end over HTTP on 127.0.0.1, doing the part ASP.NET did
// (POST <url>Rest.aspx and <url>O/<SubSystem>/Rest.aspx, and the message bus's POST <url>Messaging.aspx) and the
// code's own registration and Init calls.
// Settings are key=value arguments, read as NUT lines:
//   url=<listen url>           default http://127.0.0.1:8080/
//   db=<connection string>     SQL Server; Dmo.Init and DmoNotification.Init only when given
//   namedvalues=<NUT file>     named values (NutNamedValueSettings); NamedValue.Init only when given
//   reports=<connection string> reportdb=<name>   MongoDB of the stored reports; ReportService.Init only when given
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.EnterpriseServices.Messaging;
using Rallevex.EnterpriseServices.ReportServices;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.IO;
using Rallevex.Utils.Logging;
using Rallevex.Utils.Reflection;

namespace Rallevex.Server
{
    public static class Program
    {
        private static void Main(string[] args)
        {
            using (HttpListener listener = Start(args))
            {
                Console.WriteLine("listening on " + listener.Prefixes.First());
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Registers, initialises and starts serving; disposing the listener stops it.
        /// </summary>
        public static HttpListener Start(string[] args)
        {
            NutFile settings = NutFile.Parse(new StringReader(string.Join("\n", args)));
            Log.Init(new ConsoleLogHandler());

            // As ASP.NET loads bin/: every assembly in this program's folder.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                Assembly.Load(AssemblyName.GetAssemblyName(file));
            }
            ReflectionUtil.VisitMyAssembiles(new GroupTypeVisitor(new RpcObjectScanner(), new RpcMethodScanner(), new DmoTypeIdScanner()));

            string db = settings.AsString("db", null);
            if (db != null)
            {
                Dmo.Init(DbFactory.GetDmoSettings(DmoSettingsType.Direct, db, DbProviderType.SqlClient));
                DmoNotification.Init(new TestDmoNotificationService());
            }
            string namedValues = settings.AsString("namedvalues", null);
            if (namedValues != null)
            {
                NamedValue.Init(new NutNamedValueSettings(namedValues));
                NamedValueScanner.Scan();
            }
            BIFactory.Init(new DmoTransactionPlugin(), new WipeCallContextPlugin());
            MountSubSystems();
            // The message bus, with in-memory stores: Messaging.aspx beside Rest.aspx.
            Dispatch dispatch = new Dispatch(new Switch(new MemorySwitchService()), new MemoryDispatchService());
            string reports = settings.AsString("reports", null);
            if (reports != null)
            {
                ReportService.Init(reports, settings.AsString("reportdb", null));
                ReflectionUtil.VisitMyAssembiles(new StoredReportErtScanner());
            }

            string url = settings.AsString("url", "http://127.0.0.1:8080/");
            Regex rest = new Regex("^" + Regex.Escape(new Uri(url).AbsolutePath) + "(O/[^/]+/)?Rest\\.aspx$", RegexOptions.IgnoreCase);
            string messaging = new Uri(url).AbsolutePath + "Messaging.aspx";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(x => Serve(context, rest, messaging, dispatch));
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                    // Closed by Dispose.
                }
            });
            accept.IsBackground = true;
            accept.Start();
            return listener;
        }

        /// <summary>
        /// The 003 client asks meta methods under the method's subsystem (/Sub/sbin/GetMethodSignature):
        /// every top-level folder, sbin itself included, is mounted as a subsystem with a link Sub/sbin to /sbin.
        /// </summary>
        private static void MountSubSystems()
        {
            Entry sbin = Entry.CurrentRoot.GetPath("/sbin");
            foreach (Entry subSystem in Entry.CurrentRoot.Where(x => x.Type == "untyped").ToList())
            {
                Entry.CreateLink("sbin", subSystem, sbin);
            }
        }

        /// <summary>
        /// Messaging.aspx goes to HttpServerPoint. Rest.aspx: body and headers into an IRpcRequest,
        /// RpcRuntime.Process, the response's Json and headers back with status 200 (RPC errors travel inside the JSON).
        /// </summary>
        private static void Serve(HttpListenerContext context, Regex rest, string messaging, Dispatch dispatch)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                if (request.HttpMethod == "POST" && string.Equals(request.Url.AbsolutePath, messaging, StringComparison.OrdinalIgnoreCase))
                {
                    new HttpServerPoint(new ListenerHttpRequest(context), dispatch).Process();
                    response.Close();
                    return;
                }
                if (request.HttpMethod != "POST" || !rest.IsMatch(request.Url.AbsolutePath))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (string key in request.Headers.AllKeys)
                {
                    headers[key] = request.Headers[key];
                }
                string json;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }
                BatchRpcHandler.BatchRpcResponse rpcResponse = new BatchRpcHandler.BatchRpcResponse(new Dictionary<string, string>());
                RpcRuntime.Process(new BatchRpcHandler.BatchRpcRequest(json, headers), rpcResponse);

                foreach (KeyValuePair<string, string> header in rpcResponse.Headers)
                {
                    response.AddHeader(header.Key, header.Value);
                }
                byte[] body = Encoding.UTF8.GetBytes(rpcResponse.Json);
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (Exception e)
            {
                // A failure outside RpcRuntime's own error handling (an unreadable message, say) is a 500 with
                // its message; when the answer is already under way (the client went away) it is dropped.
                try
                {
                    response.StatusCode = 500;
                    response.StatusDescription = e.Message;
                    response.Close();
                }
                catch (Exception)
                {
                    response.Abort();
                }
            }
        }
    }
}
