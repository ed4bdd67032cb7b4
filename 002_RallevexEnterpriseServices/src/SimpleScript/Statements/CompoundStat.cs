/*
 * Statement block: runs its statements in array order on the same runner, so an exception from one
 * statement skips the rest.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class CompoundStat : IStatement
    {
        private readonly IStatement[] mStatements;
    
        public CompoundStat(IStatement[] statments)
        {
            mStatements = statments;
        }
        
        public IEnumerable<IStatement> GetStatements()
        {
            return mStatements;
        }

        public void Execute(Runner runner)
        {
            foreach(IStatement x in mStatements)
            {
                x.Execute(runner);
            }
        }

        public override string ToString()
        {
            // The cast selects the object-array overload of String.Join, which calls ToString on
            // each statement.
            return String.Join("\n", (object[])mStatements);
        }
    }
}
