using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
	/// <summary>
	/// Thrown when an update or delete finds no row with the expected key and row version: the
	/// row was changed or deleted by someone else.
	/// </summary>
	[Serializable]
	public class OptimizerLockException : DmoException
	{
		internal OptimizerLockException(string message) : base("{0}", message)
		{
		}

		protected OptimizerLockException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
