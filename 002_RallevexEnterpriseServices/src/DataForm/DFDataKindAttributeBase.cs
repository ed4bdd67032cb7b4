/*
 * Abstract attribute exposing a field's data kind, which DFDataKindAttribute.Get reads.
 */
namespace Rallevex.EnterpriseServices.DataForm
{
    using Rallevex.Utils;
    using System;

    [OnClassPropertyAttribute]
    public abstract class DFDataKindAttributeBase : Attribute
    {
        public abstract string DataKind { get; }
    }
}
