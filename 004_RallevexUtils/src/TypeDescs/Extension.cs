/*
 * Extension methods linking System.Type and ITypeDesc: GetTypeDesc looks up a descriptor through
 * TypeDesc.Get, and NeedDotNetType goes back to the Type, throwing RallevexLibException when the
 * descriptor is not an IDotNetTypeDesc.
 */
namespace Rallevex.Utils.TypeDescs
{
    public static class Extension
    {
        public static System.Type NeedDotNetType(this ITypeDesc self)
        {
            var desc = self as IDotNetTypeDesc;
            if (desc == null)
            {
                throw new RallevexLibException("类型'{0}'没有对应的dotnet类型", self.FullName);
            }
            return desc.Type;
        }

        public static ITypeDesc GetTypeDesc(this System.Type type)
        {
            return TypeDesc.Get(type);
        }
    }
}
