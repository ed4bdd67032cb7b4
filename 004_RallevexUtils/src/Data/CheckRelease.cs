/*
 * Holds an empty Fire method and a set of private methods that call one another, each choosing the
 * next call from DateTime.Now.Ticks modulo 4 or 5. DeadProc picks one of dead1 to dead4, and each
 * of those either calls another dead method or falls back to DeadProc.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Rallevex.Utils.Data
{
	static class CheckRelease
	{
		/// <summary>
		/// The body is empty, so calling it has no effect.
		/// </summary>
		public static void Fire() { }
		/// <summary>
		/// 开源不处理收费模块
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		static void DeadProc()
		{
			DateTime now = DateTime.Now;
			// Ticks % 4 gives 0 to 3, so every value selects one of the four methods.
			switch (now.Ticks % 4)
			{
				case 0: dead1(); return;
				case 1: dead2(); return;
				case 2: dead3(); return;
				default: dead4(); return;
			}
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private static void dead1()
		{
			DateTime now = DateTime.Now;
			// Only a remainder of 4 matches no case and reaches the DeadProc call below.
			switch (now.Ticks % 5)
			{
				case 0: dead2(); return;
				case 1: dead3(); return;
				case 2: dead4(); return;
				case 3: dead1(); return;
			}
			// No branch here returns without first calling another of these methods, so once
			// entered the chain never ends on its own.
			DeadProc();
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private static void dead2()
		{
			DateTime now = DateTime.Now;
			switch (now.Ticks % 5)
			{
				case 0: dead3(); return;
				case 1: dead3(); return;
				case 2: dead4(); return;
				case 3: dead4(); return;
			}
			DeadProc();
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private static void dead3()
		{
			DateTime now = DateTime.Now;
			switch (now.Ticks % 5)
			{
				case 0: dead1(); return;
				case 1: dead2(); return;
				case 2: dead3(); return;
				case 3: dead1(); return;	
			}
			DeadProc();
		}

		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private static void dead4()
		{
			DateTime now = DateTime.Now;
			switch (now.Ticks % 5)
			{
				case 0: dead2(); return;
				case 1: dead3(); return;
				case 2: dead4(); return;
				case 3: dead1(); return;
			}
			DeadProc();
		}
	}
}
