/*
 * Decorator for tasks that exposes the inner task's DMO object, so a wrapper acts on the same
 * object as the task it wraps.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{


	internal abstract class ObjectTaskDecorate<T> : Decorate<T> where T : IDmoObjectTask
	{
		protected ObjectTaskDecorate(T inner) : base(inner)
		{
		}

		public Object DmoObject
		{
			get { return Inner.DmoObject; }
		}
	}
}
