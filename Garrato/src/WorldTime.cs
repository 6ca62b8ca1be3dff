using System;
using UnityEngine;

/// <summary>
/// A time of day. As a number (the explicit float and double casts) it is the fraction of a world
/// day, 0 at midnight and 0.5 at noon, which is the unit TimeManager and the time nodes work in.
/// </summary>
[Serializable]
public struct WorldTime
{
    public const int HoursPerDay = 24;
    public const int SecondsPerDay = HoursPerDay * 60 * 60;

    public int hours;
    public int minutes;
    public float seconds;

    public WorldTime(int hours, int minutes, float seconds)
    {
        this.hours = hours;
        this.minutes = minutes;
        this.seconds = seconds;
    }

    public static WorldTime Minute
    {
        get { return new WorldTime(0, 1, 0); }
    }

    public static WorldTime Hour
    {
        get { return new WorldTime(1, 0, 0); }
    }

    /// <summary>
    /// Fields above their usual range (for example 30 hours) still count in full here.
    /// </summary>
    public double TotalSeconds
    {
        get { return hours * 3600.0 + minutes * 60.0 + seconds; }
    }

    /// <summary>
    /// Builds a time of day from seconds, dropping whole days so the result lies in [0, 24h).
    /// Rounds to the millisecond first, so a time read back from a day fraction keeps its minute.
    /// </summary>
    public static WorldTime FromSeconds(double totalSeconds)
    {
        totalSeconds = Math.Round(totalSeconds, 3);
        totalSeconds -= Math.Floor(totalSeconds / SecondsPerDay) * SecondsPerDay;
        int h = (int)(totalSeconds / 3600.0);
        totalSeconds -= h * 3600.0;
        int m = (int)(totalSeconds / 60.0);
        totalSeconds -= m * 60.0;
        return new WorldTime(h, m, (float)totalSeconds);
    }

    /// <summary>
    /// Inclusive at both ends. When start is later than end the window runs across midnight, for
    /// example 22:00 to 02:00.
    /// </summary>
    public bool Between(WorldTime start, WorldTime end)
    {
        double t = (double)this;
        double a = (double)start;
        double b = (double)end;
        if (a <= b)
        {
            return t >= a && t <= b;
        }
        return t >= a || t <= b;
    }

    /// <summary>
    /// True when this time lies within length after start, wrapping past midnight. A length of a
    /// day or more covers every time.
    /// </summary>
    public bool BetweenLength(WorldTime start, WorldTime length)
    {
        double span = length.TotalSeconds;
        if (span >= SecondsPerDay)
        {
            return true;
        }
        double sinceStart = TotalSeconds - start.TotalSeconds;
        sinceStart -= Math.Floor(sinceStart / SecondsPerDay) * SecondsPerDay;
        return sinceStart <= span;
    }

    /// <summary>
    /// The sum wraps around midnight, so it is always a time of day.
    /// </summary>
    public static WorldTime operator +(WorldTime a, WorldTime b)
    {
        return FromSeconds(a.TotalSeconds + b.TotalSeconds);
    }

    public static WorldTime operator -(WorldTime a, WorldTime b)
    {
        return FromSeconds(a.TotalSeconds - b.TotalSeconds);
    }

    public static explicit operator double(WorldTime time)
    {
        return time.TotalSeconds / SecondsPerDay;
    }

    /// <summary>
    /// Implicit so a WorldTime can be handed to the float time API of TimeManager (SetTime,
    /// ScheduleTimeEvent).
    /// </summary>
    public static implicit operator float(WorldTime time)
    {
        return (float)(time.TotalSeconds / SecondsPerDay);
    }

    /// <summary>
    /// Takes a fraction of a day; whole days are dropped, so 1.25 gives 06:00.
    /// </summary>
    public static explicit operator WorldTime(double dayFraction)
    {
        return FromSeconds(dayFraction * SecondsPerDay);
    }

    public static explicit operator WorldTime(float dayFraction)
    {
        return FromSeconds((double)dayFraction * SecondsPerDay);
    }

    public override string ToString()
    {
        return hours.ToString("D2") + ":" + minutes.ToString("D2");
    }
}
