/*
 * Stands in when live DFInfo is not enabled: every Create call throws RallevexLibException,
 * whatever object is passed.
 */
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
    internal sealed class LiveInfoNotEnabledFactory : IDFLiveInfoFactory
    {
        public IDFLiveInfo Create(object obj)
        {
            throw new RallevexLibException("Live DFInfo not enabled.");
        }
    }

}
