/*
 * Gives a report access to MongoDB collections whose names carry a per-report prefix. Each
 * overload turns the short name into the report's full collection name before opening it, and uses
 * SafeMode.False when no safe mode is passed.
 */
using System;
using MongoDB.Driver;
using MongoDB.Bson;

namespace Rallevex.EnterpriseServices.ReportServices
{
    public sealed class ReportContext
    {
        private readonly MongoDatabase mDb;
        private readonly StoredReport mReport;

        public ReportContext(MongoDatabase db, StoredReport report)
        {
            mDb = db;
            mReport = report;
        }

        public MongoCollection<BsonDocument> OpenCollection(string collectionName, SafeMode safeMode = null)
        {
            // Example: with middle name "sales" and report name "Daily", "items" opens
            // "sales.Daily.items", which Clean later matches by prefix.
            string fullName = mReport.GetCollectionFullName(collectionName);
            return mDb.GetCollection(fullName, safeMode ?? SafeMode.False);
        }

        public MongoCollection<T> OpenCollection<T>(string collectionName, SafeMode safeMode = null)
        {
            string fullName = mReport.GetCollectionFullName(collectionName);
            return mDb.GetCollection<T>(fullName, safeMode ?? SafeMode.False);
        }

        public MongoCollection OpenCollection(Type defaultDocumentType, string collectionName, SafeMode safeMode = null)
        {
            string fullName = mReport.GetCollectionFullName(collectionName);
            return mDb.GetCollection(defaultDocumentType, fullName, safeMode?? SafeMode.False);
        }
    }
}
