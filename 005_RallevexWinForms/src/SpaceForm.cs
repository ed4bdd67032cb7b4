/*
 * Base form that gives each subclass its own DomainSpace, UISpace and CommandManager, with the
 * form itself registered under "this". It restores custom state once, when the form first becomes
 * visible, and saves it on disposal. State lives in a per-user isolated-storage file named after
 * the concrete type's full name, and subclasses override the reader and writer hooks. Any storage
 * error is swallowed, so a missing file means no restore.
 */
using System;
using System.Windows.Forms;
using Rallevex.EnterpriseServices;
using System.IO.IsolatedStorage;
using Rallevex.Utils.IO;
using System.IO;

namespace Rallevex.WinForms
{
	/// <summary>
	/// 确保窗体资源运行安全。
	/// 通过将窗体按钮View逻辑和后台Model逻辑分离来解除耦合。
	/// </summary>
	public abstract class SpaceForm : Form
	{
		private readonly CommandManager mCommandManager;
		private readonly UISpace mUISpace;
		private readonly DomainSpace mDomainSpace;
		private bool mRestored;

		protected SpaceForm()
		{
			mDomainSpace = new DomainSpace();
			mUISpace = new UISpace(mDomainSpace);
			mCommandManager = new CommandManager(mUISpace);
			// Commands such as CloseCommand find the form through this key.
			mUISpace["this"] = this;
		}

		protected CommandManager CommandManager
		{ get { return mCommandManager; } }

		protected UISpace UISpace
		{ get { return mUISpace; } }

		protected DomainSpace DomainSpace
		{ get { return mDomainSpace; } }

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			// Restores state once, when the form first becomes visible.
			if (Visible && !mRestored)
			{
				mRestored = true;
				RestoreCustomState();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// State is saved before the CommandManager is disposed, and only on explicit
				// disposal, not from a finalizer.
				SaveCustomState();
				mCommandManager.Dispose();
			}
			base.Dispose(disposing);
		}

		private void SaveCustomState()
		{
			try
			{
				if (DesignMode)
					return;
				using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
				{
					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(GetType().FullName,
						FileMode.Create, storage))
					{
						RallevexBinaryWriter writer = new RallevexBinaryWriter(stream);
						SaveCustomState(writer);
					}
				}
			}
			catch { }
		}

		private void RestoreCustomState()
		{
			try
			{
				if (DesignMode)
					return;
				using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly())
				{
					using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(GetType().FullName,
						FileMode.Open, storage))
					{
						RallevexBinaryReader reader = new RallevexBinaryReader(stream);
						RestoreCustomState(reader);
					}
				}
			}
			catch { }
		}

		protected virtual void SaveCustomState(RallevexBinaryWriter writer)
		{ }

		protected virtual void RestoreCustomState(RallevexBinaryReader reader)
		{ }
	}
}
