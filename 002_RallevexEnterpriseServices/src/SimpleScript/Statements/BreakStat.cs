/*
 * break works by throwing BreakException, which ForStat catches around its whole loop to stop
 * iterating. BreakStat has a private constructor and is shared through Default.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{

    internal sealed class BreakException : Exception
    {
        public BreakException()
            : base()
        {
        }
    }
    
    internal sealed class BreakStat : IStatement
    {
        private BreakStat() 
        {
        }
        
        public void Execute(Runner runner)
        {
            throw new BreakException();
        }
        
        public static IStatement Default = new BreakStat();
    }
}
