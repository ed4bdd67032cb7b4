// Stand-in for the legacy MongoDB C# driver 1.x, which NuGet does not serve, with no MongoDB server
// behind it: only the driver members ReportServices calls, keeping every database in this process's
// memory. BsonDocument, the attributes and serialization come from the MongoDB.Bson package.
using System;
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
            return GetOrAdd(mServers, connectionString, () => new MongoServer());
        }

        public MongoDatabase GetDatabase(string databaseName)
        {
            return GetOrAdd(mDatabases, databaseName, () => new MongoDatabase());
        }

        static T GetOrAdd<T>(Dictionary<string, T> items, string key, Func<T> create)
        {
            lock (items)
            {
                T item;
                if (!items.TryGetValue(key, out item))
                {
                    item = create();
                    items.Add(key, item);
                }
                return item;
            }
        }
    }
}
