/*
 * Base for decorators: it holds one inner object of type T, refuses a null one, and exposes it to
 * subclasses.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks

{


	internal abstract class Decorate<T>
	{
		private readonly T mInner;

		protected Decorate(T inner)
		{
			inner.IsNotNullA("inner");
			mInner = inner;
		}

		protected T Inner
		{
			get { return mInner; }
		}
	}
}
