using System;

namespace Rallevex.Utils
{
    /// <summary>
    /// The clock the library reads; the system clock until Init puts another service in.
    /// </summary>
    public static class DateTimeService
    {
        private static IDateTimeService mService;

        public static DateTime Now
        {
            get
            {
                IDateTimeService service = mService;
                return service == null ? DateTime.Now : service.Now;
            }
        }

        public static void Init(IDateTimeService service)
        {
            mService = service;
            ResetUtil.Add(Reset);
        }

        private static void Reset()
        {
            mService = null;
        }
    }
}
