/*
 * Strategies that write IL for the transaction parts of a wrapped business method. StrategyBase
 * keeps the generator and context and supplies snippets that load the proxy local and create,
 * commit, roll back or dispose its session. The topmost strategy opens a transactional session and
 * object transaction at init, commits after the body, rolls back on Exception and disposes in
 * finally. Inner strategies add a constructor taking an IDmoContext, whose session goes into a
 * generated mSession field recorded in CustomStates. At init they declare a session local recorded
 * in MethodStates, and commit, dispose and rollback run only when that local is non-null.
 * EmitConstructor must therefore run before EmitInit, and EmitInit before the other emit hooks.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using EmitUtil=Rallevex.Utils.EmitUtil;

namespace Rallevex.EnterpriseServices.BusinessInterfaces.DmoTransactionPlugins
{
	/// <summary>
	/// 策略基类。
	/// </summary>
	internal abstract class StrategyBase : IStrategy
	{
		/// <summary>
		/// The generator may be null for strategies used only to report types; the context is
		/// required.
		/// </summary>
		protected StrategyBase(ILGenerator ilgen, BMGenContext context)
		{
			PCheck.IsNotNullA(context, "context");

			this.mILGen = ilgen;
			this.Context = context;
		}

		private readonly ILGenerator mILGen;
		/// <summary>
		/// Checked on every access, so a strategy built without a generator fails as soon as it
		/// tries to emit.
		/// </summary>
		protected ILGenerator ILGen
		{
			get
			{
				PCheck.IsNotNullA(this.mILGen, "ILGen");
				return this.mILGen;
			}
		}

		protected readonly BMGenContext Context;
		/// <summary>
		/// A single catch of Exception, so one handler covers every failure in the body.
		/// </summary>
		protected static readonly Type[] ExcpetionsToCatch = new Type[] { typeof(Exception) };

		/// <summary>
		/// Session getter and setter on the proxy object, shared with the inner strategies.
		/// </summary>
		protected static readonly PropertyInfo mBCSessionProp = typeof(BusinessClass).GetProperty("Session");
		private static readonly MethodInfo mNewSessionMethod = typeof(Dmo).GetMethod("NewSession", new Type[] { typeof(SessionBehaviors) });

		#region IStrategy 成员

		/// <summary>
		/// 当需要session的时候。
		/// </summary>
		public virtual void EmitInit()
		{}

		public virtual void EmitAfterBody()
		{}

		public virtual void EmitExceptionHandler(Type exceptionType)
		{}

		public virtual void EmitFinally()
		{}

		public virtual void EmitConstructor(Type[] conSign)
		{}

		public virtual IEnumerable<Type> GetExceptionHandlers()
		{
			return EnumerableUtil.Null<Type>();
		}

		public virtual IEnumerable<Type[]> GetConstructors()
		{
			return EnumerableUtil.Null<Type[]>();
		}

		#endregion

		#region 常见的 op

		//发射 session = (newTransaction)
		protected void EmitInitSession(bool disableTransaction)
		{
			// With transactions enabled, a new object transaction is set on the proxy first, and
			// every parameter that counts as a Dmo is added to it.
			if (!disableTransaction)
			{
				EmitLoadProxyVar(); //obj retained
				ILGen.Emit(OpCodes.Call, typeof(Dmo).GetMethod("NewObjectTransaction"));
				ILGen.Emit(OpCodes.Callvirt, typeof(BusinessClass).GetProperty("ObjectTransaction").GetSetMethod());
				// Needs BCMethod to be non-null, which holds for a method wrapper but not for a
				// class-level context.
				ParameterInfo[] paramers = this.Context.BCMethod.GetParameters();
				foreach(ParameterInfo info in paramers)
				{
					if(!NonDmoTypeAttribute.IsDmo(info))continue;
					EmitLoadObjectTransaction();
					// Argument 0 is this, so a parameter at Position 0 is loaded as argument 1.
					EmitUtil.LoadArg(ILGen,info.Position+1);
					ILGen.Emit(OpCodes.Callvirt,typeof(IObjectTransaction).GetMethod("Add"));
				}
			}
			//obj retained
			EmitLoadProxyVar();
			// The proxy stays on the stack under the new session so the Session setter can consume
			// both.
			EmitNewSession(disableTransaction);
			ILGen.Emit(OpCodes.Callvirt, mBCSessionProp.GetSetMethod());
		}

		//发射 obj
		protected void EmitLoadProxyVar()
		{
			ILGen.Emit(OpCodes.Ldloc, this.Context.ProxyVar);
		}

		private void EmitLoadObjectTransaction()
		{
			EmitLoadProxyVar(); //obj retained
			ILGen.Emit(OpCodes.Callvirt, typeof(BusinessClass).GetProperty("ObjectTransaction").GetGetMethod());
		}

		//发射 session = (newSession)
		protected void EmitNewSession(bool disableTransaction)
		{
			// The two constants are the SessionBehaviors values passed to NewSession; which one is
			// used depends only on disableTransaction.
			if (disableTransaction)
				ILGen.Emit(OpCodes.Ldc_I4_3);
			else
				ILGen.Emit(OpCodes.Ldc_I4_2);
			ILGen.Emit(OpCodes.Call, mNewSessionMethod);
		}

		//发射 session.Commit();
		protected void EmitCommit()
		{
			// The session commits first and the object transaction second; the object transaction
			// is skipped when the proxy has none.
			EmitLoadSession();
			ILGen.Emit(OpCodes.Callvirt, typeof(IDmoSessionWithTransaction).GetMethod("Commit"));
			
			Label falseLabel = ILGen.DefineLabel();
			Label endLabel = ILGen.DefineLabel();
			
			EmitLoadObjectTransaction();
			// Dup keeps one copy for the Commit call because Brfalse_S consumes the other; on the
			// null path the leftover copy is popped so both paths leave an empty stack. Trace:
			// [ot] then [ot, ot], after the branch [ot], and Commit leaves [].
			ILGen.Emit(OpCodes.Dup);
			ILGen.Emit(OpCodes.Brfalse_S,falseLabel);
			ILGen.Emit(OpCodes.Callvirt, typeof(IObjectTransaction).GetMethod("Commit"));
			ILGen.Emit(OpCodes.Br_S,endLabel);
			ILGen.MarkLabel(falseLabel);
			ILGen.Emit(OpCodes.Pop);
			ILGen.MarkLabel(endLabel);
		}
		
		protected void EmitLoadSession()
		{
			EmitLoadProxyVar(); //obj retained
			ILGen.Emit(OpCodes.Callvirt, mBCSessionProp.GetGetMethod());
		}

		//发射 session.Rollback();
		protected void EmitRollback()
		{
			// Rollback runs in the reverse order of commit: object transaction first, then the
			// session. Inner wrappers have no ObjectTransaction, so it is skipped when null.
			Label falseLabel = ILGen.DefineLabel();
			Label endLabel = ILGen.DefineLabel();

			EmitLoadObjectTransaction();
			ILGen.Emit(OpCodes.Dup);
			ILGen.Emit(OpCodes.Brfalse_S, falseLabel);
			ILGen.Emit(OpCodes.Callvirt, typeof(IObjectTransaction).GetMethod("Rollback"));
			ILGen.Emit(OpCodes.Br_S, endLabel);
			ILGen.MarkLabel(falseLabel);
			ILGen.Emit(OpCodes.Pop);
			ILGen.MarkLabel(endLabel);
			// The session is read again from the proxy, so this works wherever the proxy's Session
			// was set at init.
			EmitLoadSession();
			ILGen.Emit(OpCodes.Callvirt, typeof(IDmoSessionWithTransaction).GetMethod("Rollback"));
		}

		//发射 session.Dispose();
		protected void EmitDispose()
		{
			// Disposes whatever session the proxy holds at that point, which for the topmost
			// strategy is the one created in EmitInitSession.
			EmitLoadSession();
			ILGen.Emit(OpCodes.Callvirt, typeof(IDisposable).GetMethod("Dispose"));
		}

		#endregion
	}

	//禁止事务时，啥也不做
	internal sealed class DisabledStrategy : StrategyBase
	{
		/// <summary>
		/// Inherits every no-op, so a disabled method gets no session, no handler and no extra
		/// constructor.
		/// </summary>
		public DisabledStrategy(ILGenerator ilgen, BMGenContext context) : base(ilgen, context)
		{}
	}

	//同样使用内部类的逻辑
	internal abstract class InnerStrategy : StrategyBase
	{
		/// <summary>
		/// Shared logic for wrappers nested inside another business call: an outer session arrives
		/// through the IDmoContext constructor and is reused or replaced per method.
		/// </summary>
		protected InnerStrategy(ILGenerator ilgen, BMGenContext context, bool safeMode) : base(ilgen, context)
		{
			this.mSafeMode = safeMode;
		}

		private const string SessionFieldKey = "SessionField";
		protected const string SessionVarKey = "DmoTransaction_SessionVar";

		/// <summary>
		/// A single extra constructor, taking one IDmoContext; EmitConstructor asserts exactly this
		/// signature.
		/// </summary>
		private static readonly Type[][] ExtraConstructors = new Type[][] { new Type[] { typeof(IDmoContext) } };

		public override IEnumerable<Type[]> GetConstructors()
		{
			return ExtraConstructors;
		}

		private readonly bool mSafeMode;

		/// <summary>
		/// 是否使用安全模式。
		/// 安全模式下传入的IDmoContext允许为空。
		/// </summary>
		public bool SafeMode
		{
			get { return this.mSafeMode; }
		}

		/// <summary>
		/// Defines the mSession field and records it under SessionFieldKey so later method emits on
		/// the same context can load it.
		/// </summary>
		public override void EmitConstructor(Type[] conSign)
		{
			PCheck.IsNotNullA(conSign, "conSign");
			PCheck.Assert(1 == conSign.Length);
			PCheck.Assert(conSign[0] == typeof(IDmoContext));

			//定义字段
			FieldBuilder fb = this.Context.NewWrapBCClass.DefineField("mSession", typeof(IDmoSessionWithTransaction), FieldAttributes.Private);
			this.Context.CustomStates.Add(SessionFieldKey, fb);

			//初始化
			this.ILGen.Emit(OpCodes.Ldarg_0); //this
			this.ILGen.Emit(OpCodes.Ldarg_1);
			Label endLabel = ILGen.DefineLabel();
			if (this.SafeMode)
			{
				// Dup plus Brfalse_S tests a copy of ctx; a null ctx branches with this and ctx
				// still on the stack and leaves the field at its default null.
				this.ILGen.Emit(OpCodes.Dup);
				this.ILGen.Emit(OpCodes.Brfalse_S, endLabel);
			}
			// Outside safe mode there is no check, so a null ctx makes this getter call throw
			// NullReferenceException when the constructor runs.
			this.ILGen.Emit(OpCodes.Callvirt, typeof(IDmoContext).GetProperty("Session").GetGetMethod());
			this.ILGen.Emit(OpCodes.Stfld, (FieldInfo)fb);
			if (this.SafeMode)
			{
				// A null ctx branches here with this and ctx still on the stack: drop both.
				Label storedLabel = ILGen.DefineLabel();
				this.ILGen.Emit(OpCodes.Br_S, storedLabel);
				this.ILGen.MarkLabel(endLabel);
				this.ILGen.Emit(OpCodes.Pop);
				this.ILGen.Emit(OpCodes.Pop);
				this.ILGen.MarkLabel(storedLabel);
			}
		}

		/// <summary>
		/// The local is non-null only when this wrapper made its own session; a reused outer
		/// session is left for its owner to commit.
		/// </summary>
		public override void EmitAfterBody()
		{
			this.EmitIfSessionVarNotNull(new Action(this.EmitCommit));
		}

		public override void EmitFinally()
		{
			this.EmitIfSessionVarNotNull(new Action(this.EmitDispose));
		}

		#region 常见的op

		//相当于 session
		protected void EmitLoadSessionField()
		{
			this.ILGen.Emit(OpCodes.Ldarg_0);
			// Reads the field recorded by EmitConstructor, so it fails if the constructor has not
			// been emitted with this context.
			this.ILGen.Emit(OpCodes.Ldfld, (FieldBuilder)this.Context.CustomStates[SessionFieldKey]);
		}

		//相当于 apartment.Session = session
		protected void EmitInitSessionBySessionField()
		{
			this.EmitLoadProxyVar();
			this.EmitLoadSessionField();
			// The proxy shares the outer session here, so work inside the call joins the caller's
			// session.
			this.ILGen.Emit(OpCodes.Callvirt, StrategyBase.mBCSessionProp.GetSetMethod());
		}

		protected delegate void Action();

		//if(sessionvar != null) {trueAction();} else (falseAction);
		protected void EmitIfSessionVarNotNull(Action action)
		{
			EmitIfSessionVarNotNull(action, null);
		}

		//if(sessionvar != null) {trueAction();} else (falseAction);
		protected void EmitIfSessionVarNotNull(Action trueAction, Action falseAction)
		{
			// When falseAction is null no jump to endLabel is emitted, and both labels mark the
			// same spot after trueAction.
			Label falseLabel = this.ILGen.DefineLabel();
			Label endLabel = this.ILGen.DefineLabel();
			
			LocalBuilder sessionVar = GetSessionVar();
			this.ILGen.Emit(OpCodes.Ldloc, sessionVar);
			this.ILGen.Emit(OpCodes.Brfalse_S, falseLabel);
			trueAction();
			if(falseAction != null)
				this.ILGen.Emit(OpCodes.Br_S, endLabel);
			//falseLabel:
			this.ILGen.MarkLabel(falseLabel);
			if(falseAction != null)
				falseAction();
			//endLabel:
			this.ILGen.MarkLabel(endLabel);
		}

		//SessionVar = null
		protected void InitSessinVarToNull(LocalBuilder sessionVar)
		{
			PCheck.IsNotNullA(sessionVar, "sessionVar");

			this.ILGen.Emit(OpCodes.Ldnull);
			this.ILGen.Emit(OpCodes.Stloc, sessionVar);
		}

		//newLocalSession
		protected LocalBuilder DefineSessionVar()
		{
			// Recorded in MethodStates so AfterBody, Finally and the exception handler, each run
			// through a new strategy, find the same local.
			LocalBuilder result = this.ILGen.DeclareLocal(typeof(IDmoSessionWithTransaction));
			this.Context.MethodStates.Add(SessionVarKey, result);
			return result;
		}

		//localSession
		protected LocalBuilder GetSessionVar()
		{
			// Valid only after EmitInit has defined the local for the current method.
			return (LocalBuilder)this.Context.MethodStates[SessionVarKey];
		}

		/// <summary>
		/// The new session goes both into the local and onto the proxy, so later commit, rollback
		/// and dispose checks see it as this wrapper's own.
		/// </summary>
		protected void EmitInitSessionAndSessionVar(LocalBuilder sessionVar, bool disableTransaction)
		{
			PCheck.IsNotNullA(sessionVar, "sessionVar");

			//apartment retained
			this.EmitLoadProxyVar();
			//apartment, session
			this.EmitNewSession(disableTransaction);
			//apartment, session, session
			this.ILGen.Emit(OpCodes.Dup);
			//apartment, session
			this.ILGen.Emit(OpCodes.Stloc, sessionVar);
			//empty stack
			this.ILGen.Emit(OpCodes.Callvirt, StrategyBase.mBCSessionProp.GetSetMethod());
		}

		#endregion
	}

	/// <summary>
	/// 以一个外层方式加入事务的类。
	/// </summary>
	internal sealed class InnerRequiredStrategy : InnerStrategy
	{
		public InnerRequiredStrategy(ILGenerator ilgen, BMGenContext context, bool safeMode)
			: base(ilgen, context, safeMode)
		{}

		#region 活动部件

		/// <summary>
		/// Must run before the other hooks because it defines the session local they test.
		/// </summary>
		public override void EmitInit()
		{
			this.EmitInitLocalVar();
		}

		public override void EmitExceptionHandler(Type exceptionType)
		{
			// Rollback happens only for a session this wrapper created; a session reused from the
			// caller is not rolled back here.
			this.EmitIfSessionVarNotNull(new Action(this.EmitRollback));
		}

		public override IEnumerable<Type> GetExceptionHandlers()
		{
			return StrategyBase.ExcpetionsToCatch;
		}

		#endregion

		/// <summary>
		/// If the session from the field is already in a transaction it is reused: the local stays
		/// null and the proxy gets that session. Otherwise, and in safe mode also when the field is
		/// null, a new session is created with disableTransaction false and stored in the local.
		/// Later commit, rollback and dispose act only on that new session.
		/// </summary>
		private void EmitInitLocalVar()
		{
			LocalBuilder sessionVar = this.DefineSessionVar();
			Label label_init = ILGen.DefineLabel();
			Label label_not_init = ILGen.DefineLabel();
			Label label_end = ILGen.DefineLabel();
			
			//if(session.InTransaction)
			this.EmitLoadSessionField(); //Session
			if(SafeMode)
			{
				// The field value is parked in the local only to test and reload it; both later
				// paths overwrite the local.
				ILGen.Emit(OpCodes.Dup);
				ILGen.Emit(OpCodes.Stloc,sessionVar);
				ILGen.Emit(OpCodes.Brfalse_S,label_not_init);
				ILGen.Emit(OpCodes.Ldloc,sessionVar);
			}
			
			// Outside safe mode a null field reaches this getter and throws NullReferenceException
			// at runtime.
			ILGen.Emit(OpCodes.Callvirt,typeof(IDmoSessionWithTransaction).GetProperty("InTransaction").GetGetMethod());
			ILGen.Emit(OpCodes.Brtrue_S, label_init);
			
			this.ILGen.MarkLabel(label_not_init);
			this.EmitInitSessionAndSessionVar(sessionVar, false); //初始化不带事务的session
			this.ILGen.Emit(OpCodes.Br_S,label_end);

			//else
			this.ILGen.MarkLabel(label_init);
			//session = null
			InitSessinVarToNull(sessionVar);
			//apartment.Session = session
			this.EmitInitSessionBySessionField();

			//endif
			this.ILGen.MarkLabel(label_end);
		}
	}

	//以一个外层方式加入事务的类。
	internal sealed class InnerSupportedStrategy : InnerStrategy
	{
		public InnerSupportedStrategy(ILGenerator ilgen, BMGenContext context, bool safeMode)
			: base(ilgen, context, safeMode)
		{}

		public override void EmitInit()
		{
			EmitInitLocalVar();
		}

		/// <summary>
		/// The proxy first shares the outer session and the local stays null, so nothing is
		/// committed or disposed. In safe mode that is always replaced by a new session with
		/// transactions disabled, which this wrapper then commits and disposes.
		/// </summary>
		private void EmitInitLocalVar()
		{
			LocalBuilder sessionVar = DefineSessionVar();
			//session = null
			InitSessinVarToNull(sessionVar);
			//apartment.Session = session
			EmitInitSessionBySessionField();
			//in safe mode, we will use a NON-TRANSACTION session.
			if(SafeMode)EmitInitSessionAndSessionVar(sessionVar, true);
		}
	}

	/// <summary>
	/// 在外部正常占有一个事务的类。
	/// </summary>
	internal sealed class TopMostNeedTransStrategy : StrategyBase
	{
		/// <summary>
		/// Owns the whole unit of work: it creates the session and object transaction, then
		/// commits, rolls back and disposes them.
		/// </summary>
		public TopMostNeedTransStrategy(ILGenerator ilgen, BMGenContext context) : base(ilgen, context)
		{}

		public override void EmitInit()
		{
			this.EmitInitSession(false);
		}

		public override void EmitAfterBody()
		{
			this.EmitCommit();
		}

		public override IEnumerable<Type> GetExceptionHandlers()
		{
			return StrategyBase.ExcpetionsToCatch;
		}

		/// <summary>
		/// The type is ignored because only Exception is ever registered.
		/// </summary>
		public override void EmitExceptionHandler(Type excpetionType)
		{
			this.EmitRollback();
		}

		public override void EmitFinally()
		{
			// Emitted in finally, so the session is disposed after commit on success and after
			// rollback on failure.
			this.EmitDispose();
		}
	}
}
