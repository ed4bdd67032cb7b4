/*
 * Declares a timer that can be started and stopped.
 */
namespace Rallevex.Utils.Timers
{
    public interface ITimer
    {
        void Start();

        void Stop();
    }
}
