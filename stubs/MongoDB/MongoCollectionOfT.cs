// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).
using System;
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    /// <summary>
    /// Documents are stored as BsonDocuments serialized by MongoDB.Bson and deserialized to T when found.
    /// </summary>
    public sealed class MongoCollection<T> : MongoCollection
    {
        internal MongoCollection(MongoDatabase database, string name)
            : base(database, name)
        {
        }

        /// <summary>
        /// A document with an _id already in the collection is not stored: the server refuses it, and
        /// the unacknowledged write (SafeMode.False) does not tell.
        /// </summary>
        public void Insert(T document)
        {
            BsonDocument stored = ToStored(document);
            lock (Database.SyncRoot)
            {
                List<BsonDocument> documents = Database.CreateDocuments(Name);
                if (IndexOfId(documents, stored["_id"]) < 0)
                {
                    documents.Add(stored);
                }
            }
        }

        /// <summary>
        /// Replaces the document with the same _id, or adds it.
        /// </summary>
        public void Save(T document)
        {
            BsonDocument stored = ToStored(document);
            lock (Database.SyncRoot)
            {
                List<BsonDocument> documents = Database.CreateDocuments(Name);
                int index = IndexOfId(documents, stored["_id"]);
                if (index < 0)
                {
                    documents.Add(stored);
                }
                else
                {
                    documents[index] = stored;
                }
            }
        }

        /// <summary>
        /// The first document whose fields equal every field of the query, or default(T).
        /// </summary>
        public T FindOne(IMongoQuery query)
        {
            BsonDocument conditions = (BsonDocument)query;
            BsonDocument found = null;
            lock (Database.SyncRoot)
            {
                List<BsonDocument> documents = Database.FindDocuments(Name);
                if (documents != null)
                {
                    found = documents.Find(x => Matches(x, conditions));
                }
            }
            return found == null ? default(T) : BsonSerializer.Deserialize<T>(found);
        }

        static bool Matches(BsonDocument document, BsonDocument conditions)
        {
            foreach (BsonElement condition in conditions)
            {
                BsonValue value;
                if (!document.TryGetValue(condition.Name, out value) || !value.Equals(condition.Value))
                {
                    return false;
                }
            }
            return true;
        }

        static int IndexOfId(List<BsonDocument> documents, BsonValue id)
        {
            return documents.FindIndex(x => x["_id"].Equals(id));
        }

        /// <summary>
        /// Gives the document an id first when its type has an id generator (an ObjectId _id is set on a
        /// BsonDocument), as the driver does; a document still without _id gets an ObjectId, as the
        /// server gives it.
        /// </summary>
        BsonDocument ToStored(T document)
        {
            IBsonIdProvider idProvider = BsonSerializer.LookupSerializer<T>() as IBsonIdProvider;
            object id;
            Type idNominalType;
            IIdGenerator idGenerator;
            if (idProvider != null && idProvider.GetDocumentId(document, out id, out idNominalType, out idGenerator)
                && idGenerator != null && idGenerator.IsEmpty(id))
            {
                idProvider.SetDocumentId(document, idGenerator.GenerateId(this, document));
            }

            BsonDocument stored = (BsonDocument)document.ToBsonDocument().DeepClone();
            if (!stored.Contains("_id"))
            {
                stored.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            }
            return stored;
        }
    }
}
