// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).

namespace MongoDB.Driver
{
    /// <summary>
    /// A query for FindOne; QueryDocument is the only one.
    /// </summary>
    public interface IMongoQuery
    {
    }
}
