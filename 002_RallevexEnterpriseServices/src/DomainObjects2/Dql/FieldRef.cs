/*
 * Reference to a field, optionally qualified by a join alias. Build ignores the context and emits
 * DQExpression.Field with a JoinAlias when the alias is set, otherwise with the bare field name.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	internal sealed class FieldRef : IExpression
	{
		private readonly String mField;

		private readonly String mAlias;

		public FieldRef(String field, String alias)
		{
			mField = field;
			mAlias = alias;
		}

		public String Alias
		{
			get
			{
				return mAlias;
			}
		}

		public String Field
		{
			get
			{
				return mField;
			}
		}

		public IDQExpression Build(DqlContext context)
		{
			if (Alias != null)
				return DQExpression.Field(new JoinAlias(Alias), Field);

			return DQExpression.Field(Field);
		}
	}
}
