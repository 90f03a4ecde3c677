/*
 * SportsTimeTicks wraps a DateTime, converts to its tick count, and compares with a DateTime by
 * ticks in either operand order. SportsTime counts days and fixed-length spans from a static epoch
 * that can be changed. It also finds the start and end of a numbered span from a caller-supplied
 * start.
 */
using System;

public struct SportsTimeTicks
{
    private DateTime dt;

    public SportsTimeTicks(long ticks)
    {
        // This constructor gives the DateTime Kind Unspecified, while the private Ticks setter
        // gives Utc.
        dt = new DateTime(ticks);
    }

    public SportsTimeTicks(DateTime dt)
    {
        this.dt = dt;
    }

    public static implicit operator long(SportsTimeTicks me)
    {
        return me.Ticks;
    }

    /// <summary>
    /// The comparisons use raw ticks and ignore DateTimeKind, so a local time and a UTC time with
    /// equal ticks compare as equal.
    /// </summary>
    public static bool operator >(SportsTimeTicks a, DateTime b)
    {
        return a.Ticks > b.Ticks;
    }

    public static bool operator <(SportsTimeTicks a, DateTime b)
    {
        return a.Ticks < b.Ticks;
    }

    public static bool operator >(DateTime a, SportsTimeTicks b)
    {
        return a.Ticks > b.Ticks;
    }

    public static bool operator <(DateTime a, SportsTimeTicks b)
    {
        return a.Ticks < b.Ticks;
    }

    public static bool operator >=(DateTime a, SportsTimeTicks b)
    {
        return a.Ticks >= b.Ticks;
    }

    public static bool operator <=(DateTime a, SportsTimeTicks b)
    {
        return a.Ticks <= b.Ticks;
    }

    public static bool operator >=(SportsTimeTicks a, DateTime b)
    {
        return a.Ticks >= b.Ticks;
    }

    public static bool operator <=(SportsTimeTicks a, DateTime b)
    {
        return a.Ticks <= b.Ticks;
    }

    private long Ticks
    {
        get { return dt.Ticks; }
        set { dt = new DateTime(value, DateTimeKind.Utc); }
    }

    private string utc
    {
        get { return dt.ToString(); }
    }

    public DateTime DateTime
    {
        get { return dt; }
        set { dt = value; }
    }
}

public static class SportsTime
{
    /// <summary>
    /// SetSportsEpoch replaces this value, which changes the result of every later epoch-based
    /// call.
    /// </summary>
    private static DateTime SportsEpoch = new DateTime(2014, 6, 2, 20, 0, 0, DateTimeKind.Utc);

    public static void SetSportsEpoch(DateTime time)
    {
        SportsEpoch = time;
    }

    public static int GetSportsWeek(DateTime now)
    {
        // This is whole days since the epoch modulo 7, so 10 days gives 3. Times before the epoch
        // give a negative remainder.
        return (now - SportsEpoch).Days % 7;
    }

    public static int GetSportsDay(DateTime now)
    {
        return (now - SportsEpoch).Days;
    }

    public static int GetSportsDayBlocks(DateTime now, int blockSize)
    {
        return (now - SportsEpoch).Days % blockSize;
    }

    public static int GetTimeSpansSinceSportsEpoch(DateTime time, TimeSpan span)
    {
        return GetTimeSpansSince(SportsEpoch, time, span);
    }

    public static int GetTimeSpansSince(DateTime start, DateTime now, TimeSpan span)
    {
        // Integer division truncates: 25 hours with a 12-hour span gives 2. A span of zero ticks
        // throws DivideByZeroException.
        return (int)((now - start).Ticks / span.Ticks);
    }

    public static TimeSpan GetTimeUntilEndOfSpan(DateTime start, TimeSpan spanLength, int spanNumber)
    {
        return GetEndOfSpan(start, spanLength, spanNumber) - start;
    }

    public static DateTime GetEndOfSpan(DateTime start, TimeSpan spanLength, int spanNumber)
    {
        // Span n ends after n+1 lengths. With 1-day spans, span 0 ends at start+1 day and span 2
        // ends at start+3 days.
        TimeSpan increment = new TimeSpan((spanNumber + 1) * spanLength.Ticks);
        return start + increment;
    }

    public static DateTime GetStartOfSpan(DateTime start, TimeSpan spanLength, int spanNumber)
    {
        // The start of span n is the end of span n-1, which is start plus n lengths.
        return GetEndOfSpan(start, spanLength, spanNumber - 1);
    }

    public static bool IsTimeBetween(DateTime time, DateTime startTime, TimeSpan spanLength)
    {
        DateTime endTime = startTime + spanLength;
        // Both ends of the range count as inside.
        return time >= startTime && time <= endTime;
    }

    public static bool IsTimeBefore(DateTime time, DateTime startTime)
    {
        return time < startTime;
    }
}
