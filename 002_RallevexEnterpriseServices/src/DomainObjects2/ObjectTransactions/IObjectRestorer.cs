/*
 * Pairs Backup, which returns saved data for an object, with Restore, which takes that data back.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.ObjectTransactions
{
   interface IObjectRestorer
  {
    object Backup(
      object obj);

    void Restore(
      object obj,
      object savedData);
  }
}
