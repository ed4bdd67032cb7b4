// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).
using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>
    /// A query matching the documents whose fields equal its fields.
    /// </summary>
    public sealed class QueryDocument : BsonDocument, IMongoQuery
    {
        public QueryDocument(string name, BsonValue value)
            : base(name, value)
        {
        }
    }
}
