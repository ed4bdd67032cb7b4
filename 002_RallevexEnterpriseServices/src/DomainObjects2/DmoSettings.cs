/*
 * Supplies the provider type and the connection string from which CreateSqlUtil makes a new
 * ISqlUtil on each call; the subclasses differ only in where that string comes from. DBMS reports
 * Unknown for every settings object.
 */
using Rallevex.Utils;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    internal abstract class DmoSettingsBase : IDmoSettings
    {
        private readonly DbProviderType mDbProvider;

        protected DmoSettingsBase(DbProviderType dbProvider)
        {
            mDbProvider = dbProvider;
        }

        protected abstract string ConString { get; }

        public ISqlUtil CreateSqlUtil()
        {
            return DbFactory.GetSqlUtil(ConString, mDbProvider);
        }

        public DbProviderType DbProvider
        {
            get { return mDbProvider; }
        }

        public DbmsType DBMS
        {
            get { return DbmsType.Unknown; }
        }
    }

    internal sealed class DirectDmoSettings : DmoSettingsBase
    {
        private readonly string mConString;

        public DirectDmoSettings(DbProviderType dbProvider, string conString)
            : base(dbProvider)
        {
            mConString = conString;
        }

        protected override string ConString
        {
            get { return mConString; }
        }
    }

    internal sealed class ConfigDmoSettings : DmoSettingsBase
    {
        private readonly string mConfigKey;

        public ConfigDmoSettings(DbProviderType dbProvider, string configKey)
            : base(dbProvider)
        {
            mConfigKey = configKey;
        }

        protected override string ConString
        {
            // The string is looked up in Config.Current on every read, so each CreateSqlUtil call
            // uses the value configured at that moment.
            get { return Config.Current[mConfigKey]; }
        }
    }
}
