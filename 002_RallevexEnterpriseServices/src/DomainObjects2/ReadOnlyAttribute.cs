/*
 * Property attribute carrying a read-only flag; the parameterless form stores true, and
 * ReadOnly(false) stores false.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
	/// <summary>
	/// 标识属性为只读属性
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ReadOnlyAttribute : Attribute
	{
	    private readonly bool mReadOnly;

		public ReadOnlyAttribute() : this(true) {}
		public ReadOnlyAttribute(bool readOnly)
		{
			mReadOnly = readOnly;
		}

		public bool ReadOnly
		{
			get { return mReadOnly; }
		}
	}
}
