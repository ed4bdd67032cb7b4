/*
 * Collects reset callbacks and runs them in registration order when Reset is called. AddReset is
 * compiled away in callers built without DEBUG, registers only while TestMode is on, and skips a
 * delegate already in the list; Reset does not clear the list, so each later Reset runs them all
 * again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Rallevex.JsonRpc.Client
{
	public static class ResetHelper
	{
	    private static readonly List<Action> mResets = new List<Action>();

		private static bool mTestMode;

		[Conditional("DEBUG")]
		public static void AddReset(Action action)
		{
		    if (TestMode && !mResets.Contains(action))
		    {
		        mResets.Add(action);
		    }
		}
        public static void Reset()
	    {
	        foreach (var i in mResets)
	        {
	            i();
	        }
	    }

		public static bool TestMode
		{
			get { return mTestMode; }
			set { mTestMode = value; }
		}
	}
}
