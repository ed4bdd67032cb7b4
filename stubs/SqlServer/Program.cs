// Stand-in for SQL Server: a small TDS 7.4 server on 127.0.0.1 that Mono's System.Data.SqlClient connects to.
// Each database is one SQLite database (in memory, or a file in the data folder); every batch is rewritten from
// the T-SQL forms this code base emits and then run on SQLite. It serves only what the project's SQL needs.
// Start: mono SqlServerStandIn.exe --port 14330 [--data <folder>]   (--port 0 picks a free port)
// The first line on stdout is "listening on 127.0.0.1:<port>". It exits when stdin closes or when it is killed.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 14330;
            string dataFolder = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataFolder = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: SqlServerStandIn.exe --port <port> [--data <folder>]");
                    return 2;
                }
            }

            Server server = new Server(port, dataFolder);
            server.Start();
            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Console.Out.Flush();

            if (!StdinIsDevNull())
            {
                Thread watch = new Thread(WatchStdin);
                watch.IsBackground = true;
                watch.Start();
            }
            server.Run();
            return 0;
        }

        // The process ends when whoever started it closes our stdin (a test fixture that goes away).
        private static void WatchStdin()
        {
            try
            {
                Stream stdin = Console.OpenStandardInput();
                byte[] buf = new byte[256];
                while (stdin.Read(buf, 0, buf.Length) > 0)
                {
                }
            }
            catch (IOException)
            {
            }
            Environment.Exit(0);
        }

        // Started in the background with stdin from /dev/null, it keeps running until killed.
        private static bool StdinIsDevNull()
        {
            byte[] buf = new byte[256];
            long n = readlink("/proc/self/fd/0", buf, (IntPtr)buf.Length).ToInt64();
            return n > 0 && Encoding.ASCII.GetString(buf, 0, (int)n) == "/dev/null";
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buf, IntPtr size);
    }
}
