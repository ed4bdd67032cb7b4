namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
	internal sealed partial class DQueryHashVisitor
	{
		// Only queries are cached: a statement that changes data, or an unbound parameter whose
		// value is not known yet, has no cache key.

		public void VisitUpdate(DQUpdateDom update)
		{
			throw new NotCacheableException();
		}

		public void VisitUpdateColumn(DQUpdateColumn updateColumn)
		{
			throw new NotCacheableException();
		}

		public void VisitInsertSelect(DQInsertSelectDom insertSelect)
		{
			throw new NotCacheableException();
		}

		public void VisitDelete(DQDeleteDom delete)
		{
			throw new NotCacheableException();
		}

		public void VisitInsert(DQInsertDom insert)
		{
			throw new NotCacheableException();
		}

		public void VisitParameter(DQParameterExpression param)
		{
			throw new NotCacheableException();
		}
	}
}
