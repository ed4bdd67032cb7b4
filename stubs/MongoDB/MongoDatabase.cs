// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>
    /// Holds the documents of each collection. A collection exists from its first write or index
    /// until it is dropped.
    /// </summary>
    public sealed class MongoDatabase
    {
        readonly Dictionary<string, List<BsonDocument>> mCollections = new Dictionary<string, List<BsonDocument>>();

        internal MongoDatabase()
        {
        }

        public MongoCollection<BsonDocument> GetCollection(string collectionName)
        {
            return GetCollection<BsonDocument>(collectionName);
        }

        public MongoCollection<BsonDocument> GetCollection(string collectionName, SafeMode safeMode)
        {
            return GetCollection<BsonDocument>(collectionName, safeMode);
        }

        public MongoCollection<T> GetCollection<T>(string collectionName)
        {
            return new MongoCollection<T>(this, collectionName);
        }

        /// <summary>
        /// Writes here are applied at once, so the safe mode changes nothing.
        /// </summary>
        public MongoCollection<T> GetCollection<T>(string collectionName, SafeMode safeMode)
        {
            return new MongoCollection<T>(this, collectionName);
        }

        public MongoCollection GetCollection(Type defaultDocumentType, string collectionName, SafeMode safeMode)
        {
            Type collectionType = typeof(MongoCollection<>).MakeGenericType(defaultDocumentType);
            return (MongoCollection)Activator.CreateInstance(collectionType, BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { this, collectionName }, null);
        }

        public IEnumerable<string> GetCollectionNames()
        {
            lock (mCollections)
            {
                return mCollections.Keys.OrderBy(x => x, StringComparer.Ordinal).ToArray();
            }
        }

        internal object SyncRoot
        {
            get { return mCollections; }
        }

        /// <summary>
        /// Null when the collection does not exist. Callers hold SyncRoot.
        /// </summary>
        internal List<BsonDocument> FindDocuments(string collectionName)
        {
            List<BsonDocument> documents;
            mCollections.TryGetValue(collectionName, out documents);
            return documents;
        }

        /// <summary>
        /// Callers hold SyncRoot.
        /// </summary>
        internal List<BsonDocument> CreateDocuments(string collectionName)
        {
            List<BsonDocument> documents = FindDocuments(collectionName);
            if (documents == null)
            {
                documents = new List<BsonDocument>();
                mCollections.Add(collectionName, documents);
            }
            return documents;
        }

        internal void DropCollection(string collectionName)
        {
            lock (mCollections)
            {
                mCollections.Remove(collectionName);
            }
        }
    }
}
