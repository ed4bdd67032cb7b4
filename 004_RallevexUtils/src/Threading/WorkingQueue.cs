/*
 * Declares a queue type built with a queue size and thread count, with Start, Shutdown and Join
 * methods.
 */
namespace Rallevex.Utils.Threading
{
    public sealed class WorkingQueue
    {
        public WorkingQueue(int queueSize, int threadCount)
        {
        }

        public void Start()
        {
        }

        public void Shutdown()
        {
        }

        public void Join()
        {
        }
    }
}
