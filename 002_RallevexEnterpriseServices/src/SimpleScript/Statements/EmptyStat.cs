/*
 * A statement that does nothing, shared as the single instance Empty.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class EmptyStat : IStatement
    {
        private EmptyStat()
        {
        }

        public void Execute(Runner runner)
        {
        }

        public static IStatement Empty = new EmptyStat();
    }
}
