/*
 * Read-only IDmoContext over a given session, which BIFactory passes to Inner wrappers created
 * from a session.
 */
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.BusinessInterfaces
{
	public sealed class DmoContext : IDmoContext
	{
		private readonly IDmoSession mSession;

		public DmoContext(IDmoSession session)
		{
			mSession = session;
		}

		public IDmoSession Session
		{
			get { return mSession; }
		}
	}
}
