// Stand-in for the legacy MongoDB C# driver 1.x, which NuGet does not serve, with no MongoDB server
// behind it: only the driver members ReportServices calls, keeping every database in this process's
// memory. BsonDocument, the attributes and serialization come from the MongoDB.Bson package.
using System.Collections.Generic;

namespace MongoDB.Driver
{
    /// <summary>
    /// One server per connection string, so every Create with the same string reaches the same data.
    /// </summary>
    public sealed class MongoServer
    {
        static readonly Dictionary<string, MongoServer> mServers = new Dictionary<string, MongoServer>();

        readonly Dictionary<string, MongoDatabase> mDatabases = new Dictionary<string, MongoDatabase>();

        MongoServer()
        {
        }

        public static MongoServer Create(string connectionString)
        {
            lock (mServers)
            {
                MongoServer server;
                if (!mServers.TryGetValue(connectionString, out server))
                {
                    server = new MongoServer();
                    mServers.Add(connectionString, server);
                }
                return server;
            }
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            lock (mDatabases)
            {
                MongoDatabase database;
                if (!mDatabases.TryGetValue(databaseName, out database))
                {
                    database = new MongoDatabase();
                    mDatabases.Add(databaseName, database);
                }
                return database;
            }
        }
    }
}
