/*
 * Pass-through converter exposed as a singleton. Type reports object and FromDB returns the
 * database value unchanged. GetDBType and ToDB throw, so only reading values back is supported.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    internal sealed class DirectTypeConverter : IDmoTypeConverter
    {
        public static readonly DirectTypeConverter Default = new DirectTypeConverter();
        /// <summary>
        /// Private, so Default is the only instance.
        /// </summary>
        private DirectTypeConverter()
        { }

        public ITypeDesc Type
        {
            get
            {
                return TypeDesc.Get(typeof(object));
            }
        }

        public MetaType GetDBType()
        {
            throw new RallevexLibException("Internal error: d19f79f6-6e7e-4456-8552-25d87e78511c");
        }

        public object FromDB(object dbVal)
        {
            return dbVal;
        }

        public object ToDB(object value)
        {
            throw new RallevexLibException("Internal error: 334aaa30-388d-4381-8f1c-df4578e5b1d7");
        }
    }
}
