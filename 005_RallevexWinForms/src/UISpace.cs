/*
 * Name-keyed registry shared by a form's commands, with one dictionary for controls and other
 * objects and another for actions registered by name. Commands look things up by key instead of
 * holding references, and ExceptionCatcher uses it to pass event data. Entries may be stored as
 * Func<object> factories that are resolved on first read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Rallevex.EnterpriseServices;
using Rallevex.Utils;

namespace Rallevex.WinForms
{
	/// <summary>
	/// 用于避免窗体UI命令的横向引用所引起的错误。
	/// 可以检索组件而无需保留对组件的引用。
	/// </summary>
	/// <see cref="ICommand"/>
	public class UISpace
	{
		/// <summary>
		/// 构造控件图
		/// 可以直接检索控件而无需保存对这些控件的直接引用。
		/// </summary>
		IDictionary<String, Object> mControls = new Dictionary<String, Object>();

		/// <summary>
		/// 构造Action表
		/// 按照ICommand.Name命令名注册
		/// </summary>
		readonly IDictionary<String, IGuiAction> mActions = new Dictionary<String, IGuiAction>();

		readonly DomainSpace mDomains;

		public UISpace(DomainSpace domainSpace)
		{
			mDomains = domainSpace;
		}

		public object this[string name]
		{
			get
			{
				// An unknown name throws KeyNotFoundException from the dictionary.
				Object obj = mControls[name];
				if (obj is Func<object>)
				{
					obj = ((Func<object>)obj)();
					// A null factory result is not cached, so the factory runs again on the next
					// read.
					if (obj != null)
						mControls[name] = obj;
				}
				return obj;
			}
			set { mControls[name] = value; }
		}

		public bool ContainsKey(string name)
		{
			return mControls.ContainsKey(name);
		}

		public DomainSpace Domains
		{
			get { return mDomains; }
		}

		public IGuiAction GetAction(String name)
		{
			try
			{
				return mActions[name];
			}
			catch (KeyNotFoundException e)
			{
				throw new RallevexLibException("没有名为'" + name + "'的Action", e);
			}
		}

		/// <summary>
		/// 注册命令到UISpace
		/// 注册以后可以使用 ref name 引用这个对象。
		/// 一般情况下GuiAction不会公开给外部使用，只用在内部做ICommand参数。
		/// </summary>
		/// <param name="action"></param>
		public void AddAction(IGuiAction action)
		{
			AddAction(action.Name, action);
		}

		/// <summary>
		/// 注册命令到UISpace，绑定命令名和命令对象
		/// </summary>
		/// <param name="name">命令名</param>
		/// <param name="action">命令对象</param>
		public void AddAction(String name, IGuiAction action)
		{
			// Null or empty names are skipped, so such actions are never registered.
			if (!string.IsNullOrEmpty(name))
				try { mActions.Add(name, action); }
				catch (ArgumentException exp)
				{
					// Registering the same instance again under its name is ignored; a different
					// instance under a taken name throws.
					if (!ReferenceEquals(GetAction(name), action))
						throw new RallevexLibException("名为'" + name + "'的Action已经注册了", exp);
				}
		}

		/// <summary>
		/// 执行已经注册过的命令
		/// </summary>
		/// <param name="name"></param>
		public void ExecuteAction(String name)
		{
			// Runs through ExceptionCatcher, so a disabled command is skipped and errors are shown
			// rather than thrown.
			new ExceptionCatcher(GetAction(name), this).Execute();
		}

		public void ExecuteAction(String name, bool disableExceptionCatch)
		{
			if (!disableExceptionCatch)
				ExecuteAction(name);
			else
				GetAction(name).Execute(this);
		}

		public void SetStatus(String text)
		{
			// Requires a StatusBar stored under "status"; when it shows panels, the text goes to
			// the first panel.
			StatusBar bar = (StatusBar)this["status"];
			if (bar.ShowPanels)
				bar.Panels[0].Text = text;
			else
				bar.Text = text;
		}

		/// <summary>
		/// 从UISpace中移除存储的控件
		/// </summary>
		/// <param name="name">和存入控件相同的键值</param>
		public void Remove(string name)
		{
			mControls.Remove(name);
		}
	}
}
