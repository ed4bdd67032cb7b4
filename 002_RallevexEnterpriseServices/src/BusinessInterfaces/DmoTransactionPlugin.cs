/*
 * Emits the transaction handling for each generated business method wrapper. Every plugin hook
 * builds a fresh strategy from the context and forwards to it. The strategy depends on the wrap
 * type and on a TransactionAttribute, taken first from the method, then from the class, and
 * otherwise defaulting to Required for topmost wrappers and Supported for inner ones. Hooks that
 * only return type lists build the strategy with a null generator. EmitBeforeBody and
 * EmitDefaultConstructor emit nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Serialization;
using EmitUtil=Rallevex.Utils.EmitUtil;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	/// <summary>
	/// Dmo transaction plugin.
	/// </summary>
	public sealed class DmoTransactionPlugin : IBIPlugin
	{
		#region IBIPlugin Members

		public void EmitInit(ILGenerator ilgen, BMGenContext context)
		{
			// A new strategy is built on each call, so strategies keep no state between hooks;
			// anything shared, such as the session local and field, is passed through the
			// context's state tables.
			CreateStrategy(ilgen, context).EmitInit();
		}

		public void EmitBeforeBody(ILGenerator ilgen, BMGenContext context)
		{}

		public void EmitAfterBody(ILGenerator ilgen, BMGenContext context)
		{
			CreateStrategy(ilgen, context).EmitAfterBody();
		}

		public void EmitFinally(ILGenerator ilgen, BMGenContext context)
		{
			CreateStrategy(ilgen, context).EmitFinally();
		}

		public IEnumerable<Type> GetExceptionHandlers(BMGenContext context)
		{
			// No generator is passed here because the strategy only reports which exception types
			// it catches; it would fail if it tried to emit.
			return CreateStrategy(null, context).GetExceptionHandlers();
		}

		public bool EmitExceptionHandler(ILGenerator ilgen, BMGenContext context, Type type)
		{
			CreateStrategy(ilgen, context).EmitExceptionHandler(type);
			return false; //超级类处理异常
		}

		public void EmitDefaultConstructor(ILGenerator ilgen, BMGenContext context)
		{}

		/// <summary>
		/// An attribute on the method wins over one on the class; the wrap-type default is used
		/// only when neither has one.
		/// </summary>
		private static TransactionAttribute GetAttribute(BMGenContext context)
		{
			PCheck.IsNotNullA(context, "context");
			//先尝试类方法的属性
			if (context.BCMethod != null)
			{
				TransactionAttribute attribute = ReflectionUtil.GetAttribute<TransactionAttribute>(context.BCMethod);
				if (attribute != null) return attribute;
			}

			//再尝试类属性
			{
				TransactionAttribute attribute = ReflectionUtil.GetAttribute<TransactionAttribute>(context.BCType);
				if (attribute != null) return attribute;
			}

			//最后使用默认值
			switch (context.WrapType)
			{
				case BCWrapClassType.TopMost:
					return TransactionAttribute.Required;
				case BCWrapClassType.Inner:
					return TransactionAttribute.Supported;
				default:
					PCheck.UnknownEnumValue(context.WrapType);
					return null;
			}
		}

		public IEnumerable<Type[]> GetConstructors(BMGenContext context)
		{
			return CreateStrategy(null, context).GetConstructors();
		}

		public void EmitConstructor(ILGenerator ilgen, BMGenContext context, Type[] conSign)
		{
			CreateStrategy(ilgen, context).EmitConstructor(conSign);
		}

		#endregion

		/// <summary>
		/// Example: an inner wrapper with no attribute gets Supported and so an
		/// InnerSupportedStrategy, while a topmost wrapper has no Supported strategy and falls into
		/// the unknown-value branch.
		/// </summary>
		private static DmoTransactionPlugins.IStrategy CreateStrategy(ILGenerator ilgen, BMGenContext context)
		{
			PCheck.IsNotNullA(context, "context");
			TransactionAttribute attribute = GetAttribute(context);

			switch (context.WrapType)
			{
				case BCWrapClassType.TopMost:
					switch (attribute.Option)
					{
						case TransactionOption.Required:
							return new DmoTransactionPlugins.TopMostNeedTransStrategy(ilgen, context);
						case TransactionOption.Disabled:
							return new DmoTransactionPlugins.DisabledStrategy(ilgen, context);
						case TransactionOption.Supported:
						default:
							// GetAttribute is called again here and returns the same attribute, so
							// the value reported is the one that failed to match.
							PCheck.UnknownEnumValue(GetAttribute(context).Option);
							return null; //will not execute
					}
				case BCWrapClassType.Inner:
					switch (attribute.Option)
					{
						case TransactionOption.Required:
							// Only the inner strategies take SafeMode; it decides whether a null
							// context or session is tolerated.
							return new DmoTransactionPlugins.InnerRequiredStrategy(ilgen, context, attribute.SafeMode);
						case TransactionOption.Disabled:
							return new DmoTransactionPlugins.DisabledStrategy(ilgen, context);
						case TransactionOption.Supported:
							return new DmoTransactionPlugins.InnerSupportedStrategy(ilgen, context, attribute.SafeMode);
						default:
							PCheck.UnknownEnumValue(GetAttribute(context).Option);
							return null; //will not execute
					}
				default:
					PCheck.UnknownEnumValue(context.WrapType);
					return null; //will not execute
			}
		}
	}
}
