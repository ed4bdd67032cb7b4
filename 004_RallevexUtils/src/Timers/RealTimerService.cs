/*
 * Implements ITimerService by forwarding to RealTimer: Create builds a new RealTimer instance,
 * while Delay and AbortDelay call its static members with the arguments unchanged.
 */
using System;

namespace Rallevex.Utils.Timers
{
    sealed class RealTimerService : ITimerService
    {
        public ITimer Create(string name, Action func, int first, int interval, bool initialStop)
        {
            return new RealTimer(name, func, first, interval, initialStop);
        }

        public int Delay(string name, Action func, int delay, bool disableLog)
        {
            return RealTimer.Delay(name, func, delay, disableLog);
        }

        public void AbortDelay(int delayId)
        {
            RealTimer.AbortDelay(delayId);
        }
    }
}
