/*
 * Expression node for a literal value. Build wraps the stored object, such as an Int32, Decimal,
 * string, bool or DBNull.Value, in DQExpression.Value.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	/// <summary>
	/// 具体值引用。
	/// </summary>
	internal sealed class ValueRef
		:
		IExpression
	{
		/* .Fields */

		private readonly object mValue;

		/* .Ctors */

		public ValueRef( object val )
		{
			this.mValue = val;
		}

		/* .Properties */

		public object Value
		{
			get { return this.mValue; }
		}

		/* .Methods */

		public IDQExpression Build( DqlContext context )
		{
			// A new DQuery value expression is created on every Build call.
			return DQExpression.Value( Value );
		}
	}
}
