/*
 * Adds helpers to the data-form interfaces: a Convert overload that takes a Type, a field lookup
 * by name and a filter for extension fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rallevex.Utils.TypeDescs;
using Rallevex.Utils;


namespace Rallevex.EnterpriseServices.DataForm
{
    public static class Extension
    {
        public static object Convert(this IDFConvertor self, object value, Type destType, IDFValidatorContext context)
        {
            // The Type is turned into its TypeDesc before the interface method is called.
            return self.Convert(value, TypeDesc.Get(destType), context);
        }

        [Obsolete("Use IDFInfo.Fields[name]")]
        public static IDFField GetField(this IDFInfo dfInfo, string name)
        {
            return dfInfo.Fields[name];
        }

        public static IEnumerable<IDFField> GetExtFields(this IDFInfo dfInfo)
        {
            // The filter is deferred, so Fields is read only when the result is enumerated.
            return dfInfo.Fields.Where(x => x.IsExtProperty);
        }
    }
}
