/*
 * Keeps triggers of one kind in a list created on the first Add, at which point the onNew callback
 * runs once. Execute builds a single TriggerContext from the session service, session and domain
 * object, then runs every trigger in insertion order. Add and Execute both lock the list object.
 * Subclasses only choose whether OnBefore or OnAfter is invoked.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DmoInfos
{
    abstract class TriggerList<T>
    {
        private readonly Action mOnNew;
        private IList<T> mTriggers;

        protected TriggerList(Action onNew)
        {
            mOnNew = onNew;
        }

        public void Add(T trigger)
        {
            lock (this)
            {
                if(mTriggers == null)
                {
                    mTriggers = new List<T>();
                    // Called inside the lock and only when the list is first created, so it fires
                    // once however many triggers follow.
                    mOnNew();
                }

                mTriggers.Add(trigger);
            }
        }

        public void Execute(IDmoSessionService sessionService, IDmoSession session, object dmo)
        {
            // Execute requires at least one prior Add; before that the list is still null.
            PCheck.IsNotNull(mTriggers);
            
            TriggerContext context;

            lock (this)
            {
                // One context is shared by every trigger in this run, so values placed in
                // TriggerContextValues are visible to later triggers.
                context = new TriggerContext(new ServiceSession(sessionService, session), dmo,
                                             sessionService.TriggerContextValues);
                foreach (T item in mTriggers)
                    ExecuteItem(item, context);
            }
        }

        protected abstract void ExecuteItem(T item, TriggerContext context);
    }

    sealed class AfterTriggerList : TriggerList<IAfterTrigger>
    {
        public AfterTriggerList(Action onNew) : base(onNew)
        {
        }

        protected override void ExecuteItem(IAfterTrigger item, TriggerContext context)
        {
            item.OnAfter(context);
        }
    }

    sealed class BeforeTriggerList : TriggerList<IBeforeTrigger>
    {
        public BeforeTriggerList(Action onNew) : base(onNew)
        {
        }

        protected override void ExecuteItem(IBeforeTrigger item, TriggerContext context)
        {
            item.OnBefore(context);
        }
    }
}
