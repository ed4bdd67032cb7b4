/*
 * Keeps at most eight Database instances in a fixed array, filled in order. Add returns the slot
 * index each one gets, and the indexer reads a database back by that index. Clear resets the count
 * and allocates a new, empty array.
 */
using Rallevex.Utils;


namespace Rallevex.EnterpriseServices.DomainObjects2
{
    internal sealed class DatabaseCollection
    {
        private const int MAX_DATABASE = 8;
        private int mTail;
        private Database[] mDatabases;

        public DatabaseCollection()
        {
            Clear();
        }
        public int Add(Database db)
        {
            PCheck.IsNotNullA(db, "db");

            PCheck.Assert(mTail < mDatabases.Length, @"Dmo系统同时最多支持{0}个数据库", MAX_DATABASE);

            mDatabases[mTail] = db;
            // Returns the index before incrementing it, so the first Add returns 0 and the eighth
            // returns 7.
            return mTail++;
        }

        public Database this[int index]
        {
            get
            {
                PCheck.Assert(index >= 0 && index < mTail, @"您请求的Dmo数据库'{0}'尚未初始化", index);
                return mDatabases[index];
            }
        }
        public void Clear()
        {
            mTail = 0;
            mDatabases = new Database[MAX_DATABASE];
        }
    }
}
