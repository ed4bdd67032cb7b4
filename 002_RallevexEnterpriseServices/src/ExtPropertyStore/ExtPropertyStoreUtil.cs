using System;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.ExtPropertyStore
{
    public static class ExtPropertyStoreUtil
    {
        private static IExtPropertyService mService;

        /// <summary>
        /// Sets the service that stores the extension properties. Without one no type has any.
        /// </summary>
        public static void Init(IExtPropertyService service)
        {
            mService = service;
            ResetUtil.Add(() => mService = null);
        }

        /// <summary>
        /// The extension properties of a .NET type, looked up by assembly, namespace and name.
        /// </summary>
        public static ExtPropertyTypeStore Resolve(ITypeDesc type)
        {
            if (mService == null)
                return new ExtPropertyTypeStore();

            Type t = ((IDotNetTypeDesc)type).Type;
            return mService.Resolve(t.Assembly.FullName, t.Namespace, t.Name);
        }

        /// <summary>
        /// The .NET type that holds the property's value; value types are nullable when the
        /// property allows null.
        /// </summary>
        public static ITypeDesc MapToDotnet(ExtPropertyRec rec)
        {
            Type type;
            switch (rec.Type)
            {
                case ExtPropertyType.String:
                case ExtPropertyType.DropList:
                    return TypeDesc.Get(typeof(string));
                case ExtPropertyType.DateTime:
                    type = typeof(DateTime);
                    break;
                case ExtPropertyType.Int32:
                    type = typeof(int);
                    break;
                case ExtPropertyType.Decimal:
                    type = typeof(decimal);
                    break;
                case ExtPropertyType.Boolean:
                    type = typeof(bool);
                    break;
                default:
                    PCheck.UnknownEnumValue(rec.Type);
                    throw new RallevexLibException("Internal error: a7c23dbf-3ed4-401d-b375-c265dbc9619a");
            }
            if (rec.AllowNull)
                return TypeDesc.Get(type).WrapNullable();
            return TypeDesc.Get(type);
        }
    }
}
