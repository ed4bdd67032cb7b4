// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Accepts TDS connections on 127.0.0.1 and keeps the open databases, one SQLite database each.
    /// </summary>
    internal sealed class Server
    {
        private readonly TcpListener mListener;
        private readonly string mDataFolder;
        private readonly Dictionary<string, Database> mDatabases = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        public Server(int port, string dataFolder)
        {
            mListener = new TcpListener(IPAddress.Loopback, port);
            mDataFolder = dataFolder;
            if (mDataFolder != null)
                Directory.CreateDirectory(mDataFolder);
            SqlFunctions.Register();
        }

        public int Port
        {
            get { return ((IPEndPoint)mListener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            mListener.Start();
        }

        public void Run()
        {
            while (true)
            {
                TcpClient client = mListener.AcceptTcpClient();
                client.NoDelay = true;
                TdsSession session = new TdsSession(this, client);
                Thread thread = new Thread(session.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public Database GetDatabase(string name)
        {
            if (string.IsNullOrEmpty(name))
                name = "master";
            lock (mDatabases)
            {
                Database db;
                // Any name not open yet gets a database, empty unless its file exists, unlike SQL
                // Server, where naming an unknown database is an error.
                if (!mDatabases.TryGetValue(name, out db))
                {
                    string file = mDataFolder == null ? null : Path.Combine(mDataFolder, name + ".sqlite");
                    db = new Database(this, name, file);
                    mDatabases.Add(name, db);
                }
                return db;
            }
        }

        public bool DatabaseExists(string name)
        {
            lock (mDatabases)
            {
                return mDatabases.ContainsKey(name) ||
                    (mDataFolder != null && File.Exists(Path.Combine(mDataFolder, name + ".sqlite")));
            }
        }

        public void DropDatabase(string name)
        {
            lock (mDatabases)
            {
                Database db;
                if (mDatabases.TryGetValue(name, out db))
                {
                    db.Close();
                    mDatabases.Remove(name);
                }
                // Dropping a database that does not exist passes without error, unlike SQL
                // Server's DROP DATABASE, which reports it.
                if (mDataFolder != null)
                    File.Delete(Path.Combine(mDataFolder, name + ".sqlite"));
            }
        }

        public List<string> DatabaseNames()
        {
            lock (mDatabases)
            {
                List<string> names = new List<string>(mDatabases.Keys);
                if (mDataFolder != null)
                {
                    foreach (string file in Directory.GetFiles(mDataFolder, "*.sqlite"))
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        if (!mDatabases.ContainsKey(name))
                            names.Add(name);
                    }
                }
                if (!names.Contains("master"))
                    names.Insert(0, "master");
                return names;
            }
        }
    }
}
