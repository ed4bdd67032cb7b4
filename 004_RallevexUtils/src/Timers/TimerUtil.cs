/*
 * Static front end that routes timer creation and delayed calls to one swappable ITimerService,
 * which starts as a RealTimerService. Init replaces that service, also hands it to DateTimeService
 * when it implements IDateTimeService, and registers Reset with ResetUtil so that a later reset
 * installs a fresh RealTimerService.
 */
using System;

namespace Rallevex.Utils.Timers
{
    public static class TimerUtil
    {
        public static ITimer New(string name, Action func, int first, int period, bool initialStop = false)
        {
            return Service.Create(name, func, first, period, initialStop);
        }

        public static int Delay(string name, Action func, int delay = 0, bool disableLog = false)
        {
            return Service.Delay(name, func, delay, disableLog);
        }

        public static void AbortDelay(int delayId)
        {
            Service.AbortDelay(delayId);
        }

        static ITimerService Service
        {
            get
            {
                // Only reached as null after Init(null).
                PCheck.IsNotNull(mService, "[TimerUtil] 没有初始化");
                return mService;
            }
        }

        public static void Init(ITimerService service)
        {
            mService = service;

            var assignee = service as IDateTimeService;
            if (assignee != null)
            {
                DateTimeService.Init(assignee);
            }

            ResetUtil.Add(Reset);
        }

        static void Reset()
        {
            mService = new RealTimerService();
        }

        static ITimerService mService = new RealTimerService();
    }
}
