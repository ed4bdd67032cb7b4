/*
 * Wraps an action in an IDisposable, so that a using block runs the action when the block exits.
 */
using System;

namespace Rallevex.Utils
{

	public static class ContextUtil
	{
		public static IDisposable AutoFinally(Action func)
		{
			return new AutoFinallyDisposable(func);
		}
		private class AutoFinallyDisposable : IDisposable
		{
			private readonly Action mFunc;
			public AutoFinallyDisposable(Action func)
			{
				mFunc = func;
			}
			/// <summary>
			/// Each call runs the action, so disposing twice runs it twice.
			/// </summary>
			public void Dispose()
			{
				mFunc();
			}
		}
	}
}
