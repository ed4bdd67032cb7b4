/*
 * Immutable name-and-type pair; DBBackupFileDataSource matches these by Name only.
 */
using System;
namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class DataColumnDef
    {
        public readonly string Name;
        public readonly Type Type; 

        public DataColumnDef(string name, Type type)
        {
            Name = name;
            Type = type;
        }
    }
}
