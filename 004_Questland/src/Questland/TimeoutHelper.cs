/*
 * Computes how much of a millisecond timeout is left, measured from a start tick taken with
 * GetTime.
 */
using System;

namespace Questland
{
    internal static class TimeoutHelper
    {
        public static uint GetTime()
        {
            // Casting to uint lets the unsigned subtraction in UpdateTimeOut stay correct when
            // TickCount wraps: start 4294967000 and now 200 give 496 elapsed.
            return (uint)Environment.TickCount;
        }

        public static int UpdateTimeOut(uint startTime, int originalWaitMillisecondsTimeout)
        {
            var elapsedMilliseconds = TimeoutHelper.GetTime() - startTime;

            // Check for overflow
            if (elapsedMilliseconds > int.MaxValue)
            {
                return 0;
            }

            // For example, 1000 - 300 elapsed leaves 700. Zero or negative remainders, including
            // negative originals, become 0.
            var waitTime = originalWaitMillisecondsTimeout - (int)elapsedMilliseconds;
            if (waitTime <= 0)
            {
                return 0;
            }

            return waitTime;
        }
    }
}
