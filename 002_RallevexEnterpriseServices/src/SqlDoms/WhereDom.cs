/*
 * A condition-based SQL fragment whose base is constructed with the keyword text "WHERE ".
 */
using System;


namespace Rallevex.EnterpriseServices.SqlDoms
{
	/// <summary>
	/// 表示一个Where子句
	/// </summary>
	[Serializable]
	public sealed class WhereDom : ConditionBasedDom
	{
		public WhereDom() : base("WHERE ")
		{
		}
	}
}
