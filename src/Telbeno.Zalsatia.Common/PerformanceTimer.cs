using System;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// When the last timed service call started and ended.
    /// </summary>
    public static class PerformanceTimer
    {
        public static DateTime ServiceStart { get; set; }
        public static DateTime ServiceEnd { get; set; }
    }
}
