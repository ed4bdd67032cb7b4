/*
 * Pairs any object with a DmoState value; both are freely settable. The parameterless constructor
 * leaves Obj null and State at its default value.
 */
using System;
using Rallevex.Utils;
namespace Rallevex.EnterpriseServices.DomainObjects2
{
    public class DmoCollectionItem
    {
        private Object mObj;
        private DmoState mState;
        public DmoCollectionItem() { }
        public DmoCollectionItem(Object obj, DmoState state)
        {
            Obj = obj;
            State = state;
        }
        public object Obj
        {
            get { return mObj; }
            set { mObj = value; }
        }

        public DmoState State
        {
            get { return mState; }
            set { mState = value; }
        }
    }



}
