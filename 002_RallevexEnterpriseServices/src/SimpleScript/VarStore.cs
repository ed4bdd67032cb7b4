/*
 * Holds script variables as a chain of scope dictionaries that starts at the runner's Global
 * table. Push saves the current scope and switches to a fresh empty one, and Pop restores the one
 * saved last. Lookups, definition checks and removals see only the current scope, never the outer
 * ones.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class VarStore
    {
        IDictionary<string, object> mCurrent;
        readonly Stack<IDictionary<string, object>> mStack = new Stack<IDictionary<string, object>>();

        public VarStore(Runner r)
        {
            mCurrent = r.Global;
        }

        public object this[string name]
        {
            get { return mCurrent[name]; }
            set { mCurrent[name] = value; }
        }

        public void Push()
        {
            this.mStack.Push(this.mCurrent);
            this.mCurrent = new Dictionary<string, object>();
        }

        public void Pop()
        {
            try
            {
                this.mCurrent = this.mStack.Pop();
            }
            catch (InvalidOperationException exp)
            {
                // A Pop without a matching Push finds the stack empty; the resulting
                // InvalidOperationException is rethrown as an internal error.
                throw new ExecutionEngineException("Internal error: EA36679A-1770-41d0-89DC-6D9282ED881C", exp);
            }
        }

        public bool IsDefined(string name)
        {
            return mCurrent.ContainsKey(name);
        }

        public void Remove(string name)
        {
            mCurrent.Remove(name);
        }
    }
}
