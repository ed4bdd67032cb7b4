/*
 * Creates instances of generated wrapper classes for business interfaces and caches each generated
 * type per wrap kind and interface, so later requests reuse it. Init must run first to supply the
 * plugins, and it registers Reset with ResetUtil, which clears them again. A StringBuilder kept in
 * CallContext collects messages for the current logical call until ResetContext frees it.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting.Messaging;
using System.Text;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	public static class BIFactory
	{
		private const string MSGBUILDER = "msgbuilder";

		public static T Create<T>()
		{
			return Create<T>(BCWrapClassType.TopMost);
		}

		/// <summary>
		/// The arguments pick the wrapper constructor: no arguments use the default one, and any
		/// others match only a signature that some plugin requested.
		/// </summary>
		public static T Create<T>(BCWrapClassType wrapType, params object[] args)
		{
			return (T)Create(typeof(T), wrapType, args);
		}

		public static object Create(Type biType)
		{
			PCheck.IsNotNullA(biType, "biType");
			return Create(biType, BCWrapClassType.TopMost);
		}

		private static readonly EnumIndexList<BCWrapClassType, ConcurrentDictionary<Type, Type>> mCachedBC = CreateCachedBC();

		private static EnumIndexList<BCWrapClassType, ConcurrentDictionary<Type, Type>> CreateCachedBC()
		{
			var result = new EnumIndexList<BCWrapClassType, ConcurrentDictionary<Type, Type>>();
			foreach (BCWrapClassType key in Enum.GetValues(typeof(BCWrapClassType)))
			{
				result[key] = new ConcurrentDictionary<Type, Type>();
			}
			return result;
		}

		public static object Create(Type biType, BCWrapClassType wrapType, params object[] args)
		{
			PCheck.IsNotNullA(biType, "biType");
			return Activator.CreateInstance(GetType(biType, wrapType), args);
		}

		public static T Create<T>(IDmoContext context)
		{
			return (T)Create(typeof(T), BCWrapClassType.Inner, context);
		}

		public static T Create<T>(DomainObjects2.IDmoSession session)
		{
			return (T)Create(typeof(T), BCWrapClassType.Inner, new DmoContext(session));
		}

		public static Type GetType(Type biType, BCWrapClassType wrapType)
		{
			var dict = mCachedBC[wrapType];
			// On concurrent first access GetOrAdd may run the generator more than once; only one
			// result is kept, and each run gets its own type name.
			return dict.GetOrAdd(biType, k => new BCWrapClassGenerator(k, wrapType).Create());
		}

		public static void Init(params IBIPlugin[] plugins)
		{
			BCWrapClassGenerator.Plugins = plugins;
			ResetUtil.Add(Reset);
		}

		public static string GetLastMessage()
		{
			return MsgBuilder.ToString();
		}

		public static StringBuilder MsgBuilder
		{
			get
			{
				var sb = (StringBuilder)CallContext.GetData(MSGBUILDER);
				if (sb == null)
				{
					sb = new StringBuilder();
					CallContext.SetData(MSGBUILDER, sb);
				}
				return sb;
			}
		}

		public static void ResetContext()
		{
			CallContext.FreeNamedDataSlot(MSGBUILDER);
		}

		private static void Reset()
		{
			BCWrapClassGenerator.Plugins = null;
		}
	}
}
