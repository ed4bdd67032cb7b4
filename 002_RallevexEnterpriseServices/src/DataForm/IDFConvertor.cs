/*
 * Converts a value to a destination ITypeDesc within a validator context; EnableTrim reports
 * whether trimming is on.
 */
using System;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFConvertor {
        object Convert(object value, ITypeDesc destType, IDFValidatorContext context);
        bool EnableTrim {
            get;
        }
    }
}
