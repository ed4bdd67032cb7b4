using System;
using System.ComponentModel;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices
{
    /// <summary>
    /// Key of an entity: the class's DmoTypeID plus a running number within that class. As an
    /// Int64 the type id takes the bits above the low 38 bits of the number, so the value stays
    /// within 53 bits and survives JSON, which carries it as a double (EntityKeyRpcType). Keys of
    /// one class sort by number, so MAX of the column gives the last number used.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EntityKeyTypeConverter))]
    public struct EntityKey
    {
        private const int NoBits = 38;
        private const long NoMask = (1L << NoBits) - 1;

        private readonly short mEntityID;
        private readonly long mNo;

        public EntityKey(short entityId, long no)
        {
            mEntityID = entityId;
            mNo = no;
        }

        public long No
        {
            get { return mNo; }
        }

        /// <summary>
        /// The class registered under the type id (DmoTypeIDAttribute).
        /// </summary>
        public Type EntityClass
        {
            get { return DmoTypeIDAttribute.ResolveID(mEntityID); }
        }

        public long ToInt64()
        {
            // Example: type id 65 and number 7 give 65 * 2^38 + 7.
            return ((long)mEntityID << NoBits) | (mNo & NoMask);
        }

        public static EntityKey FromInt64(long value)
        {
            return new EntityKey((short)(value >> NoBits), value & NoMask);
        }
    }
}
