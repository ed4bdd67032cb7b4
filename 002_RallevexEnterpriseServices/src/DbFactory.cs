/*
 * Maps a provider type to an IDbFactory, and passes along the DBMS for OleDb. It then uses that
 * factory to build SqlUtil objects, dictionary parsers and feature sets. Overloads that take an
 * IMultiDbEnabled read its DbProvider and DBMS and forward to the typed versions. A new factory
 * object is made on each call, SQLite's factory is loaded by reflection from a separate assembly,
 * and Oracle gets a factory whose members all throw.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DbFactories;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices
{
    public static class DbFactory
    {
        public static ISqlUtil GetSqlUtil(string conString, DbProviderType dbType)
        {
            return GetFactory(dbType).CreateSqlUtil(conString);
        }

        public static IDictionaryParser GetDictionaryParser(IMultiDbEnabled multiDbEnabled)
        {
            return GetDictionaryParser(multiDbEnabled.DbProvider, multiDbEnabled.DBMS);
        }

        /// <summary>
        /// dbms defaults to the enum's zero value, and only the OleDb factory uses it.
        /// </summary>
        public static IDictionaryParser GetDictionaryParser(DbProviderType dbType, DbmsType dbms = default(DbmsType))
        {
            return GetFactory(dbType, dbms).CreateParser();
        }

        public static IDmoSettings GetDmoSettings(DmoSettingsType type, string arg, IMultiDbEnabled multiDBEnabled)
        {
            // Only the provider is forwarded; the DBMS of multiDBEnabled plays no part in the
            // settings.
            return GetDmoSettings(type, arg, multiDBEnabled.DbProvider);
        }

        public static IDmoSettings GetDmoSettings(DmoSettingsType type, string arg, DbProviderType dbType)
        {
            switch (type)
            {
                case DmoSettingsType.Direct:
                    return new DirectDmoSettings(dbType, arg);
                case DmoSettingsType.ControlCenter:
                    return new ConfigDmoSettings(dbType, arg);
                default:
                    // The explicit throw makes sure this branch never returns a value, whatever
                    // the check does.
                    PCheck.UnknownEnumValue<DmoSettingsType>(type);
                    throw new RallevexLibException("Internal error: 0ffceec0-4b87-471d-8130-f77697825548");
            }
        }

        internal static SqlFeatures GetSqlFeatures(IMultiDbEnabled multiDbEnabled)
        {
            return GetSqlFeatures(multiDbEnabled.DbProvider);
        }

        internal static SqlFeatures GetSqlFeatures(DbProviderType dbType)
        {
            return GetFactory(dbType).SqlFeatures;
        }

        public static IDbFactory GetFactory(IMultiDbEnabled multiDb)
        {
            return GetFactory(multiDb.DbProvider, multiDb.DBMS);
        }

        public static IDbFactory GetFactory(DbProviderType dbProvider, DbmsType dbms = default(DbmsType))
        {
            switch (dbProvider)
            {
                case DbProviderType.SqlClient:
                    return new SqlClientDbFactory();
                case DbProviderType.OleDb:
                    return new OleDbFactory(dbms);
                case DbProviderType.Oracle:
                    return new NotImplDbFactory(DbProviderType.Oracle);
                case DbProviderType.SQLite:
                    // The type is looked up with throwOnError true, so a missing SQLite assembly
                    // or type throws when this case runs instead of yielding null.
                    return (IDbFactory)Activator.CreateInstance(
                        Type.GetType("Rallevex.Data.SQLite.SQLiteFactory, Rallevex.Data.SQLite", true));
                default:
                    PCheck.UnknownEnumValue<DbProviderType>(dbProvider);
                    throw new RallevexLibException("Internal error: 6816e02d-724a-4f6f-a369-35db5c508b21");
            }
        }

        public static Dictionary Parse(this IDictionaryParser parser, string conString)
        {
            // Opens a SqlUtil for the parser's own provider and disposes it once parsing returns.
            using (ISqlUtil sqlUtil = GetSqlUtil(conString, parser.DbProvider))
            {
                return parser.Parse(sqlUtil);
            }
        }

        public static Dictionary Parse(ISqlUtil sqlUtil)
        {
            // The SqlUtil must also implement IMultiDbEnabled; otherwise this cast throws
            // InvalidCastException.
            return GetDictionaryParser((IMultiDbEnabled)sqlUtil).Parse(sqlUtil);
        }

        public static NamePairCollection<TableDef> ParseTables(this IDictionaryParser parser, string conString)
        {
            using (ISqlUtil sqlUtil = GetSqlUtil(conString, parser.DbProvider))
            {
                return parser.ParseTables(sqlUtil);
            }
        }
    }
}
