/*
 * Server clock with two adjustments: a tick offset added to the local UTC clock, and a stack of
 * frozen times from FreezeGun that, while non-empty, replaces the clock entirely. UpdateServerTime
 * and OffsetLocalTime set the offset, and ValidateClientTime checks times against the adjusted
 * clock. All state is static and shared process-wide.
 */
using dortelor.tech;
using System;
using System.Collections.Generic;

namespace GameServer
{
    public class ServerTimeValidationException : Exception
    {
        public ServerTimeValidationException() { }
        public ServerTimeValidationException(string message) : base(message) { }
        public ServerTimeValidationException(string message, Exception inner) : base(message, inner) { }
    }
    public static class ServerTime
    {
        public class FreezeGun : IDisposable
        {
            DateTime _time;

            /// <summary>
            /// Dispose pops whatever is on top rather than this instance's own entry, so instances
            /// must be disposed in reverse order of creation, as nested using blocks do.
            /// </summary>
            public FreezeGun(DateTime time)
            {
                _time = time;
                overrideTimeStack.Push(_time);
            }

            public void Dispose()
            {
                overrideTimeStack.Pop();
            }

            public DateTime GetTime()
            {
                return _time;
            }
        }

        static Stack<DateTime> overrideTimeStack   = new Stack<DateTime>();
        public static long clientTimeOffsetTicks   = 0;
        private static bool useOverride => overrideTimeStack.Count > 0;
        private static DateTime overrideTime       => overrideTimeStack.Peek();
        static DateTime epochTime                  = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        static DateTime serverTime                 = default(DateTime);

        /// <summary>
        /// While a freeze is active the top frozen time is returned as is, without
        /// clientTimeOffsetTicks.
        /// </summary>
        public static long UtcNowTicks => useOverride ? overrideTime.Ticks : (System.DateTime.UtcNow.Ticks + clientTimeOffsetTicks);
        public static DateTime UtcNow => new DateTime(UtcNowTicks);

        /// <summary>
        /// Throws when ticks lie more than secondsTolerance ahead of now; with validateTimeInPast
        /// the distance counts in either direction. Example: a 5 s tolerance is 50,000,000 ticks,
        /// so a time 6 s ahead throws.
        /// </summary>
        public static void ValidateClientTime(long ticks, double secondsTolerance, bool validateTimeInPast)
        {
            long utc = UtcNowTicks;
            long delta = ticks - utc;
            if(validateTimeInPast)
            {
                delta = Math.Abs(delta);
            }
            var tolerance = secondsTolerance * 1000 * TimeSpan.TicksPerMillisecond; //convert secondsTolerance to ticks
            if(delta > tolerance)
            {
                throw new ServerTimeValidationException($"ticks: {ticks} utc: {utc} delta:{delta}, tolerance:{tolerance}");
            }
        }

        public static void ValidateClientTime(DateTime time, double secondsTolerance, bool validateTimeInPast)
        {
            ValidateClientTime(time.Ticks, secondsTolerance, validateTimeInPast);
        }
                

        public static double ClientTimeToUnixTime()
        {
            return ToUnixTime(UtcNow);
        }

        public static double ToUnixTime(DateTime t)
        {
            return (t - epochTime).TotalSeconds;
        }

        /// <summary>
        /// anything in the server with a clock should be synchronized to this function through SSS
        /// </summary>
        public static void UpdateServerTime(double unixTime)
        {
            serverTime = epochTime.AddSeconds(unixTime);
            // Example: a given time 30 s ahead of the local clock sets the offset to 300,000,000
            // ticks, so UtcNowTicks reads 30 s ahead; any earlier OffsetLocalTime shift is
            // replaced.
            clientTimeOffsetTicks = serverTime.Ticks - DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// ugh but need to do this to get a reset server
        /// </summary>
        public static void OffsetLocalTime(double localSeconds) 
        { 
            clientTimeOffsetTicks += TimeSpan.FromSeconds(localSeconds).Ticks;
        }
    }
}
