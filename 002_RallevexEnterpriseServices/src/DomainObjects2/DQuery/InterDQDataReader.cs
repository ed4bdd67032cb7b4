/*
 * Query reader that passes the session and query to DQDataReaderBase and also stores the session
 * in the inherited mInterSession field.
 */
#region Using Directives

using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DomainObjects2.Data;
using Rallevex.Bizland.Sql;

#endregion

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal sealed class InterDQDataReader : DQDataReaderBase
    {
        public InterDQDataReader(IDmoSessionService session, DQueryDom dquery)
            : base(session, dquery)
        {
            mInterSession = session;
        }
    }

}
