/*
 * Field SQL creator that can hand out a separate creator for each named inner value.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2
{
  public interface IDmoInterValueSqlCreator : IDmoFieldSqlCreator
  {
    IDmoFieldSqlCreator GetInterCreator(string interValueName);
  }
}
