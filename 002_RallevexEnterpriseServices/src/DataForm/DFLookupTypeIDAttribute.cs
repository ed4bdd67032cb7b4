namespace Rallevex.EnterpriseServices.DataForm
{
    using System;

    /// <summary>
    /// Names the LookupValue type of a property; the field's data kind becomes "LV_" + TypeID.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DFLookupTypeIDAttribute : Attribute
    {
        private readonly ushort mTypeID;

        public DFLookupTypeIDAttribute(ushort typeID)
        {
            mTypeID = typeID;
        }

        public ushort TypeID
        {
            get { return mTypeID; }
        }
    }
}
