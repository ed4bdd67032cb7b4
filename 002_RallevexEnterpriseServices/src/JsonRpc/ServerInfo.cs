/*
 * Exposes a version tag and the configured application name as an RPC object. The shared Default
 * instance starts with a tag made from the current local time's ticks, and Inc replaces that tag
 * with a fresh one.
 */
using System;
using System.Globalization;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc
{
	[RpcObject]
	public sealed class ServerInfo
	{
		private string mVersionTag;

		public string VersionTag
		{
			get
			{
				return mVersionTag;
			}
			set
			{
				mVersionTag = value;
			}
		}

		public string AppName
		{
			get
			{
				return Config.GetConfig<string>("AppName", "");
			}
			set
			{
			}
		}

      public static readonly ServerInfo Default = new ServerInfo {
			VersionTag = NewTag()
		};

		public static void Inc()
		{
			ServerInfo.Default.VersionTag = ServerInfo.NewTag();
		}

		private static string NewTag()
		{
			return DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture);
		}
	}
}
