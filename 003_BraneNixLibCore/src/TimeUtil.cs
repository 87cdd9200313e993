using System;

namespace BraneNix.Lib.Core
{
    /// <summary>
    /// Times are kept in Japan Standard Time (UTC+9), whatever the device's zone.
    /// </summary>
    public static class TimeUtil
    {
        public static DateTime JstNow()
        {
            return DateTime.SpecifyKind(DateTime.UtcNow.AddHours(9), DateTimeKind.Unspecified);
        }

        public static DateTime ToUtcTime(DateTime Src)
        {
            return Src.ToUniversalTime();
        }
    }
}
