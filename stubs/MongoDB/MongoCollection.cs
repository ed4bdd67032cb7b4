// Stand-in for the legacy MongoDB C# driver 1.x (see MongoServer.cs).

namespace MongoDB.Driver
{
    /// <summary>
    /// A named collection of a database; the documents stay in the database.
    /// </summary>
    public abstract class MongoCollection
    {
        readonly MongoDatabase mDatabase;
        readonly string mName;

        internal MongoCollection(MongoDatabase database, string name)
        {
            mDatabase = database;
            mName = name;
        }

        internal MongoDatabase Database
        {
            get { return mDatabase; }
        }

        internal string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// Nothing here is searched by index, so an index only makes the collection exist, as it does on
        /// a server.
        /// </summary>
        public void EnsureIndex(params string[] keyNames)
        {
            lock (mDatabase.SyncRoot)
            {
                mDatabase.CreateDocuments(mName);
            }
        }

        public void Drop()
        {
            mDatabase.DropCollection(mName);
        }
    }
}
