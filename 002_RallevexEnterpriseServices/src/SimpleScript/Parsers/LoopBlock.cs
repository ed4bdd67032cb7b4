namespace Rallevex.EnterpriseServices.SimpleScript.Parsers
{
    /// <summary>
    /// Depth of the for bodies being parsed; true inside one.
    /// </summary>
    internal sealed class LoopBlock
    {
        private int mDepth;

        public void Enter()
        {
            mDepth++;
        }

        public void Leave()
        {
            mDepth--;
        }

        public static explicit operator bool(LoopBlock block)
        {
            return block.mDepth > 0;
        }
    }
}
