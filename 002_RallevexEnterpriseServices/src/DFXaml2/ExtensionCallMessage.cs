using System;
using System.Linq;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// The arguments of "{Type a, b, Name=v}": "Name=v" sets the property Name when the extension
	/// has one; the other arguments go to its constructor as strings.
	/// </summary>
	internal sealed class ExtensionCallMessage
	{
		readonly string[] mArgs;

		ExtensionCallMessage(string[] args)
		{
			mArgs = args;
		}

		public static ExtensionCallMessage Parse(string args)
		{
			return new ExtensionCallMessage(args.Split(',').Select(x => x.Trim()).ToArray());
		}

		public object CreateInstance(Type type)
		{
			var info = DFXamlObjectInfo.Get(type);
			var ctorArgs = mArgs.Where(x => GetNamedProperty(info, x) == null).ToArray();
			var obj = Activator.CreateInstance(type, ctorArgs);
			foreach (var arg in mArgs)
			{
				var prop = GetNamedProperty(info, arg);
				if (prop != null)
				{
					object val;
					prop.TryParse(arg.Substring(arg.IndexOf('=') + 1).Trim(), out val);
					prop.SetValue(obj, val);
				}
			}
			return obj;
		}

		static DFXamlPropInfo GetNamedProperty(DFXamlObjectInfo info, string arg)
		{
			int p = arg.IndexOf('=');
			DFXamlPropInfo prop;
			if (p > 0 && info.TryGetProperty(arg.Substring(0, p).Trim(), out prop))
				return prop;
			return null;
		}
	}
}
