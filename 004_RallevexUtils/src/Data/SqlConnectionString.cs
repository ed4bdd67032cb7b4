/*
 * Holds the settings of a SQL Server style connection string and converts in both directions:
 * Parse reads a string into an instance, and ToString writes one back out. Parse gathers
 * recognised keys and their synonyms into locals, picks a constructor according to integrated
 * security, then assigns every parsed option over the constructor's defaults and copies
 * unrecognised keys into ExtProperties. ToString writes Server first, then only the options that
 * differ from their defaults, then the extra properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Data
{
	public sealed class SqlConnectionString
	{
		private string mServer;
		
		private string mUserID;
		
		private string mPassword;
		
		private string mDatabase;
		
		private bool mIntegratedSecurity;
		
		private bool mPersistSecurityInfo;
		
		/// <summary>
		/// Keys that Parse does not recognise, kept with their original spelling and written last
		/// by ToString.
		/// </summary>
		private readonly IDictionary<string, string> mExtProperties = new LazyDictionary<string, string, Dictionary<string, string>>();
		
		private bool mPooling = true;
		
		private bool mUserInstance;
		
		private string mAttachedDBFileName;
		
		/// <summary>
		/// Constructors keep this default, but Parse overwrites it with the parsed value. That
		/// value is null when the string has no language key, so a parsed instance leaves Language
		/// out of ToString.
		/// </summary>
		private string mLanguage = "Simplified Chinese";
		
		private bool mEncrypt;

		
		/// <summary>
		/// Attach-file form: the server is (local) and Windows authentication is on. Database stays
		/// null, so ToString writes AttachDbFilename in its place.
		/// </summary>
		public SqlConnectionString (string attachedDbFile)
		{
			mServer = "(local)";
			mAttachedDBFileName = attachedDbFile;
			mIntegratedSecurity = true;
		}
		
		
		public SqlConnectionString (string server, string database, string userid, string password)
		{
			mServer = server;
			mDatabase = database;
			mUserID = userid;
			mPassword = password;
			// Encrypt is switched on when the server name contains the Azure SQL host suffix,
			// compared case-insensitively; Parse later overwrites it with the value from the
			// string.
			mEncrypt = IsSqlAzure (mServer);
		}
		
		private static bool IsSqlAzure(string server) {
			return ContainsIgnoreCase (server, "database.windows.net");
		}
		
		private static bool ContainsIgnoreCase(string str, string substr) {
			return !( str.IndexOf(substr, StringComparison.OrdinalIgnoreCase) == -1 );
		}
		
		/// <summary>
		/// Chains to the credential constructor with empty credentials, so UserID and Password are
		/// empty strings rather than null, then turns integrated security on.
		/// </summary>
		public SqlConnectionString (string server, string database) : this (server, database, string.Empty, string.Empty)
		{
			mIntegratedSecurity = true;
		}
		
		public string Server {
			get {
				return this.mServer;
			}
			set {
				this.mServer = value;
			}
		}
		
		public string UserID {
			get {
				return this.mUserID;
			}
			set {
				this.mUserID = value;
			}
		}
		
		public string Password {
			get {
				return this.mPassword;
			}
			set {
				this.mPassword = value;
			}
		}
		
		public string Database {
			get {
				return this.mDatabase;
			}
			set {
				this.mDatabase = value;
			}
		}
		
		public bool IntegratedSecurity {
			get {
				return this.mIntegratedSecurity;
			}
			set {
				this.mIntegratedSecurity = value;
			}
		}
		
		public bool PersistSecurityInfo {
			get {
				return this.mPersistSecurityInfo;
			}
			set {
				this.mPersistSecurityInfo = value;
			}
		}
		
		public IDictionary<string, string> ExtProperties {
			get {
				return this.mExtProperties;
			}
		}
		
		public bool Pooling {
			get {
				return this.mPooling;
			}
			set {
				this.mPooling = value;
			}
		}
		
		public bool UserInstance {
			get {
				return this.mUserInstance;
			}
			set {
				this.mUserInstance = value;
			}
		}
		
		public string AttachedDBFileName {
			get {
				return this.mAttachedDBFileName;
			}
			set {
				this.mAttachedDBFileName = value;
			}
		}

		public string Language {
			get {
				return this.mLanguage;
			}
			set {
				this.mLanguage = value;
			}
		}

		public bool Encrypt {
			get {
				return this.mEncrypt;
			}
			set {
				this.mEncrypt = value;
			}
		}
		
		public override string ToString ()
		{
			StringBuilder sb = new StringBuilder ();
			
			// Server is written even when null, which yields "Server=;".
			AppendSection (sb, "Server", Server);
			if (Database != null)
				AppendSection (sb, "Database", Database);
			if (AttachedDBFileName != null)
				AppendSection (sb, "AttachDbFilename", AttachedDBFileName);
			// Credentials are written only without integrated security; with it on, UserID and
			// Password are left out even if set.
			if (IntegratedSecurity)
				AppendSection (sb, "Integrated Security", "true");
			else {	
				AppendSection (sb, "User ID", UserID);
				AppendSection (sb, "Password", Password);
			}
			
			if (PersistSecurityInfo)
				AppendSection (sb, "Persist Security Info", "true");
			// Pooling defaults to true, so only false needs to be written.
			if (!Pooling)
				AppendSection (sb, "Pooling", "false");
			if (UserInstance)
				AppendSection (sb, "User Instance", "true");
			
			if (Language != null) { 
				AppendSection (sb, "Language", Language);
			}
			
			if (Encrypt) {
				AppendSection (sb, "Encrypt", "true");
			}
			
			foreach (KeyValuePair<string, string> kvp in ExtProperties) {
				AppendSection (sb, kvp.Key, kvp.Value);
			}
			
			return sb.ToString ();
		}
		
		/// <summary>
		/// Writes name=value; with no quoting or escaping, so values come out exactly as stored.
		/// </summary>
		private static void AppendSection (StringBuilder sb, string name, string value)
		{
			sb.Append (name);
			sb.Append ("=");
			sb.Append (value);
			sb.Append (";");
		}
		
		public static SqlConnectionString Parse (string connectionString)
		{
			NameValueCollection nvc;
			nvc = ConnectionStringUtil.ParseConnectionString (connectionString);
			
			string dataSource = null;
			string initialCatalog = null;
			string userId = null;
			string password = null;
			string attachedDbFileName = null;
			
			bool integratedSecurity = false;
			bool persistSecurityInfo = false;
			bool pooling = true;
			bool userInstance = false;
			bool encrypt = false;
			
			string currentLanguage = null;
			
			List<string> extProperties = new List<string> ();
			
			// Keys are matched after trimming and lower-casing, so " SERVER " and "server" are the
			// same setting; synonyms share one local.
			foreach (object rawKey in nvc.Keys) {
				String key = (string)rawKey;
				switch (key.Trim ().ToLowerInvariant ()) {
				case "data source":
				case "server":
				case "address":
				case "addr":
				case "network address":
					// Throws if a synonym has already set this value, for example "Server=a;Data
					// Source=b".
					CheckDuplicateConfig (dataSource, connectionString, key);
					dataSource = nvc [key];
					break;
					
				case "initial catalog":
				case "database":
					CheckDuplicateConfig (initialCatalog, connectionString, key);
					initialCatalog = nvc [key];
					break;
				
				case "uid":
				case "user id":
					CheckDuplicateConfig (userId, connectionString, key);
					userId = nvc [key];
					break;
					
				case "password":
				case "pwd":
					CheckDuplicateConfig (password, connectionString, key);
					password = nvc [key];
					break;
					
				// Boolean keys are not checked for duplicates; a later occurrence overwrites an
				// earlier one.
				case "integrated security":
				case "trusted_connection":
					integratedSecurity = ParseIntegratedSecurityValue (nvc [key]);
					break;
					
				case "persist security info":
					persistSecurityInfo = ParseBoolValue (nvc [key]);
					break;
				
				case "pooling":
					pooling = ParseBoolValue (nvc [key]);
					break;
					
				case "user instance":
					userInstance = ParseBoolValue (nvc [key]);
					break;
					
				case "attachdbfilename":
					attachedDbFileName = nvc [key];
					break;
					
				case "current language":
				case "language":
					currentLanguage = nvc [key];
					break;
				
				case "encrypt":
					encrypt = ParseBoolValue (nvc [key]);
					break;
					
				default:
					extProperties.Add (key);
					break;
				}
			}
			
			// Data source is the only key that must always be present.
			if (dataSource == null)
				throw new FormatException (string.Format ("连接字符串'{0}'中缺少必要的信息", connectionString));
			
			// Example: "Server=db;uid=sa;pwd=x" has neither a catalog nor an attach file, so
			// Database becomes master.
			if (initialCatalog == null && attachedDbFileName == null)
				initialCatalog = "master";
			
			SqlConnectionString scs;
			
			// SQL authentication needs both user id and password keys; an empty value passes, but
			// a missing key throws. With integrated security on, any parsed credentials are
			// dropped.
			if (!integratedSecurity) {
				if (userId == null || password == null)
					throw new FormatException (string.Format ("连接字符串'{0}'中缺少必要的信息", connectionString));
				
				scs = new SqlConnectionString (dataSource, initialCatalog, userId, password);
			} else
				scs = new SqlConnectionString (dataSource, initialCatalog);
			
			// These assignments override what the chosen constructor set, including the automatic
			// Encrypt and the default Language.
			scs.IntegratedSecurity = integratedSecurity;
			scs.PersistSecurityInfo = persistSecurityInfo;
			scs.Pooling = pooling;
			scs.UserInstance = userInstance;
			scs.AttachedDBFileName = attachedDbFileName;
			scs.Language = currentLanguage;
			scs.Encrypt = encrypt;
			
			foreach (string extPropertyKey in extProperties) {
				String key = (string)extPropertyKey;
				// Looks the value up again by the original key as it appeared in the parsed
				// collection.
				scs.ExtProperties.Add (key, nvc [key]);	
			}
			
			return scs;
		}
		
		/// <summary>
		/// A non-null earlier value means an equivalent key was already seen.
		/// </summary>
		private static void CheckDuplicateConfig (string lastConfigValue, string connectionString, string key)
		{
			if (lastConfigValue != null)
				throw new FormatException (string.Format ("连接字符串'{0}'中存在着重复或者等价的配置项'{1}'", connectionString, key));
		}

		private static bool ParseIntegratedSecurityValue (string value)
		{
			// "SSPI" is accepted as true, in addition to the plain boolean words.
			if (value.Equals ("sspi", StringComparison.OrdinalIgnoreCase)) {
				return true;
			} else
				return ParseBoolValue (value);
		}
		
		private static bool ParseBoolValue (string value)
		{
			// Accepts true/yes and false/no in any letter case; anything else, including an empty
			// value, throws FormatException.
			switch (value.ToLower ()) {
			case "true":
			case "yes":
				return true;
			case "false":
			case "no":
				return false;
			default:
				throw new FormatException ("连接字符串格式错误，不能识别bool类型的值: " + value);
			}
		}
		
		public static SqlConnectionString AttachDbFile (string server, string mdfFile)
		{
			// Uses the attach-file constructor, so Windows authentication is on, then replaces its
			// (local) server with the given one.
			var init = new SqlConnectionString (mdfFile) { Server = server };
			return init;
		}
	}
}
