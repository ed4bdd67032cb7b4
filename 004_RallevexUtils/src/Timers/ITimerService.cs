using System;

namespace Rallevex.Utils.Timers
{
    public interface ITimerService
    {
        ITimer Create(string name, Action func, int first, int interval, bool initialStop);

        /// <summary>
        /// Runs func once after delay milliseconds and returns an id for AbortDelay.
        /// </summary>
        int Delay(string name, Action func, int delay, bool disableLog);

        void AbortDelay(int delayId);
    }
}
