/*
 * Loader that passes each request straight to DmoBroker.Load with the same session service and
 * identity.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
	internal sealed class SimpleEntityLoader : IDmoLoader
	{
        #region IDmoLoader 成员

        public object Load(IDmoSessionService service, IDmoIdentity id)
        {
            return DmoBroker.Load(service, id);
        }

        #endregion
    }
}
