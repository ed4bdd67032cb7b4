/*
 * continue throws ContinueException, which ForStat catches around each run of the body so that the
 * next element starts. The statement holds no state and is shared through Default.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class ContinueException : Exception
    {
        public ContinueException()
            :base()
        {
        }
    }
    
    internal sealed class ContinueStat : IStatement
    {
        private ContinueStat() 
        {
        }
        
        public void Execute(Runner runner)
        {
            throw new ContinueException();
        }
        
        public static IStatement Default = new ContinueStat();
    }
}
