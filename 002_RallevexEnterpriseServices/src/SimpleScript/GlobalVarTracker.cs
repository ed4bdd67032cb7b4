using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Names declared "global" while parsing, one set per function body being parsed; a variable
    /// named in the current set refers to Runner.Global.
    /// </summary>
    internal sealed class GlobalVarTracker
    {
        private HashSet<string> mCurrent = new HashSet<string>();
        private readonly Stack<HashSet<string>> mStack = new Stack<HashSet<string>>();

        public void Push()
        {
            mStack.Push(mCurrent);
            mCurrent = new HashSet<string>();
        }

        public void Pop()
        {
            mCurrent = mStack.Pop();
        }

        public void MarkGlobal(string name)
        {
            mCurrent.Add(name);
        }

        public bool IsGlobal(string name)
        {
            return mCurrent.Contains(name);
        }
    }
}
