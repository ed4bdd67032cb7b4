/*
 * Turns a query tree into its key by running a new DQueryHashVisitor over it. The Try form returns
 * false with a null key, instead of throwing, when the tree holds a part that cannot be cached.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{

	internal static class Extensions
	{
		public static bool TryGetQueryHash(this IDQueryDom dom, out DQueryDomHash hash)
		{
			try {
				hash = dom.GetQueryHash();
				return true;
			}
			catch (NotCacheableException) {
				hash = null;
				return false;
			}
		}

		public static DQueryDomHash GetQueryHash(this IDQueryDom dom)
		{
			DQueryHashVisitor visitor = new DQueryHashVisitor();
			dom.Accept(visitor);
			return visitor.Hash;
		}
	}
}
