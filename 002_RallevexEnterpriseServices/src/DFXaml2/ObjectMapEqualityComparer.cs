using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	/// <summary>
	/// Reference identity: only the same instance counts as the same shared object.
	/// </summary>
	internal sealed class ObjectMapEqualityComparer : IEqualityComparer<object>
	{
		public new bool Equals(object x, object y)
		{
			return ReferenceEquals(x, y);
		}

		public int GetHashCode(object obj)
		{
			return RuntimeHelpers.GetHashCode(obj);
		}
	}
}
