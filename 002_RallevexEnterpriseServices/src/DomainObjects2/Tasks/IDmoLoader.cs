/*
 * Loader that returns an object for an identity through a session service, plus a factory that
 * creates loaders.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
  interface IDmoLoader
  {
    object Load(IDmoSessionService service, IDmoIdentity id);
  }
  interface IDmoLoaderFactory
  {
    IDmoLoader CreateLoader();
  }
}
