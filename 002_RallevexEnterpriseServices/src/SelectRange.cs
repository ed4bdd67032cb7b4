using System;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// The rows a query selects: skip Offset rows, then take at most Length rows
    /// (long.MaxValue = no limit).
    /// </summary>
    [Serializable]
    public struct SelectRange
    {
        private readonly long mOffset;
        private readonly long mLength;

        /// <summary>
        /// Every row.
        /// </summary>
        public static readonly SelectRange All = new SelectRange(0, long.MaxValue);

        public SelectRange(long offset, long length)
        {
            mOffset = offset;
            mLength = length;
        }

        /// <summary>
        /// The first n rows.
        /// </summary>
        public static SelectRange Top(long n)
        {
            return new SelectRange(0, n);
        }

        public long Offset
        {
            get { return mOffset; }
        }

        public long Length
        {
            get { return mLength; }
        }

        /// <summary>
        /// The range the database is asked for. Without offset support the skipped rows are
        /// fetched too and dropped by the reader, so (offset, length) becomes (0, offset + length);
        /// without length support every row is fetched.
        /// </summary>
        public SelectRange Normalize(DbProviderType dbProvider, DbmsType dbms)
        {
            SqlFeatures features = DbFactory.GetFactory(dbProvider, dbms).SqlFeatures;
            if ((features & SqlFeatures.SupportOffset) != 0)
                return this;
            if ((features & SqlFeatures.SupportLength) == 0)
                return All;
            if (mOffset == 0)
                return this;
            if (mLength > long.MaxValue - mOffset)
                return All;
            return new SelectRange(0, mOffset + mLength);
        }

        public static bool operator ==(SelectRange x, SelectRange y)
        {
            return x.mOffset == y.mOffset && x.mLength == y.mLength;
        }

        public static bool operator !=(SelectRange x, SelectRange y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return obj is SelectRange && this == (SelectRange)obj;
        }

        public override int GetHashCode()
        {
            return mOffset.GetHashCode() ^ mLength.GetHashCode();
        }
    }
}
