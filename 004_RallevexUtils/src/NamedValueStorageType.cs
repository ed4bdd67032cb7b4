/*
 * Names the two storage types a named value may use.
 */
namespace Rallevex.Utils
{
    public enum NamedValueStorageType
    {
        Byte,
        Int16
    }
}
