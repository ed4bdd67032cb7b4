// Example of the JSON-RPC client (Rallevex.JsonRpc.Client): calls a running server (server/, Rallevex.Server.exe)
// and prints what comes back.
// Start: mono ClientExample.exe http://127.0.0.1:8080/
using System;
using System.Collections.Generic;
using Rallevex.JsonRpc.Client;

namespace ClientExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ClientExample.exe <server url>");
                return 2;
            }
            RpcFacade.Init(args[0], "ClientExample");

            // A typed object whose layout comes from the server's object meta.
            RpcObject signature = RpcFacade.Call<RpcObject>("/sbin/GetMethodSignature", "/sbin/batch/Call");
            Console.WriteLine("/sbin/batch/Call takes " + string.Join(", ", signature.Get<List<string>>("Arguments"))
                + " and returns " + signature.Get<string>("ReturnType"));

            // A list of strings: two requests sent in one batch, their replies as they came.
            List<string> replies = RpcFacade.Call<List<string>>("/sbin/batch/Call", new List<string>
            {
                "{\"id\":1,\"method\":\"/sbin/GetMethodSignature\",\"params\":[\"/sbin/ObjectMeta/Get\"]}",
                "{\"id\":2,\"method\":\"/sbin/NoSuchMethod\",\"params\":[]}"
            });
            foreach (string reply in replies)
            {
                Console.WriteLine("batch reply: " + reply);
            }

            // An error from the server, with its code.
            try
            {
                RpcFacade.Call<object>("/sbin/NoSuchMethod");
            }
            catch (JsonRpcException e)
            {
                Console.WriteLine("/sbin/NoSuchMethod: error " + e.Code + " " + e.Message);
            }
            return 0;
        }
    }
}
