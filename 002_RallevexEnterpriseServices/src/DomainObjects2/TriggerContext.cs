/*
 * Gives a trigger the session, the domain object and a Guid-keyed value store, and lets triggers
 * be registered per domain type. The value dictionary is the caller's own instance, so values set
 * through one context are visible to anything else holding that dictionary. TriggerExtensions add
 * a trigger to the matching before or after list on the type's DmoInfo.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public sealed class TriggerContext
    {
        private readonly IDmoSession mSession;
        private readonly object mDmo;
        private readonly IDictionary<Guid, object> mValues;

        public TriggerContext(IDmoSession session, object dmo, IDictionary<Guid, object> values)
        {
            mSession = session;
            mDmo = dmo;
            // Stored by reference, not copied; a null dictionary makes every value method throw.
            mValues = values;
        }

        public IDmoSession Session
        {
            get { return mSession; }
        }

        public object Dmo
        {
            get { return mDmo; }
        }

        private IDictionary<Guid, object> Values
        {
            get
            {
                return mValues;
            }
        }

        public bool TryGetValue(Guid key, out object value)
        {
            return Values.TryGetValue(key, out value);
        }

        public void SetValue(Guid key, object value)
        {
            // Overwrites any existing value for the key.
            Values[key] = value;
        }

        /// <summary>
        /// Use TryGetValue when the key may be absent.
        /// </summary>
        public object GetValue(Guid key)
        {
            try
            {
                return Values[key];
            }
            catch (KeyNotFoundException ex)
            {
                // A missing key is rethrown as RallevexLibException, carrying the key and the
                // original exception.
                throw new RallevexLibException(ex, "[TriggerContext] '{0}'不在context中", key);
            }
        }
    }

    public static class TriggerExtensions
    {
        public static void RegisterBeforeInsert(this IBeforeTrigger trigger, Type dmoType)
        {
            // Nothing here checks whether the trigger is already registered.
            DmoInfo.Get(dmoType).BeforeInsertTriggers.Add(trigger);
        }

        public static void RegisterAfterInsert(this IAfterTrigger trigger, Type dmoType)
        {
            DmoInfo.Get(dmoType).AfterInsertTriggers.Add(trigger);
        }

        public static void RegisterBeforeUpdate(this IBeforeTrigger trigger, Type dmoType)
        {
            DmoInfo.Get(dmoType).BeforeUpdateTriggers.Add(trigger);
        }

        public static void RegisterAfterUpdate(this IAfterTrigger trigger, Type dmoType)
        {
            DmoInfo.Get(dmoType).AfterUpdateTriggers.Add(trigger);
        }

        public static void RegisterBeforeDelete(this IBeforeTrigger trigger, Type dmoType)
        {
            DmoInfo.Get(dmoType).BeforeDeleteTriggers.Add(trigger);
        }

        public static void RegisterAfterDelete(this IAfterTrigger trigger, Type dmoType)
        {
            DmoInfo.Get(dmoType).AfterDeleteTriggers.Add(trigger);
        }        
    }
}
