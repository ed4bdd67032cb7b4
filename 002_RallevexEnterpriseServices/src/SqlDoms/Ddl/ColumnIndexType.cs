/*
 * Index kinds; Unique makes SingleColumnCreateIndexDom emit CREATE UNIQUE INDEX.
 */
namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  public enum ColumnIndexType
  {
    Normal = 1,
    Unique = 2
  }
}
