using System;
using UnityEngine;

/// <summary>
/// A calendar date with a time of day. As a number (the explicit float and double casts) it is the
/// count of world days since day 0 of year 0, with the time of day as the fraction, which is how
/// TimeManager advances and compares dates. Day and month are zero-based; a year has
/// MonthsPerYear months of DaysPerMonth days (SazziadDate names the twelve months and six weekdays).
/// </summary>
[Serializable]
public class WorldDate
{
    public const int DaysPerMonth = 30;
    public const int MonthsPerYear = 12;
    public const int DaysPerYear = DaysPerMonth * MonthsPerYear;
    public const int DaysPerWeek = 6;

    public int year;
    public int month;
    public int day;
    public WorldTime time;

    public WorldDate()
    {
    }

    public WorldDate(int year, int month, int day, WorldTime time)
    {
        this.year = year;
        this.month = month;
        this.day = day;
        this.time = time;
    }

    /// <summary>
    /// Copies another date; null gives day 0.
    /// </summary>
    public WorldDate(WorldDate other)
    {
        if (other == null)
        {
            return;
        }
        year = other.year;
        month = other.month;
        day = other.day;
        time = other.time;
    }

    /// <summary>
    /// Builds the date from a count of world days, see the class summary.
    /// </summary>
    public WorldDate(double totalDays)
    {
        SetTotalDays(totalDays);
    }

    /// <summary>
    /// Whole days since day 0 of year 0 plus the time of day as a fraction.
    /// </summary>
    public double TotalDays
    {
        get { return ((double)year * MonthsPerYear + month) * DaysPerMonth + day + (double)time; }
    }

    /// <summary>
    /// Zero-based index into the six weekdays of SazziadDate.GetDayOfWeek.
    /// </summary>
    public int DayOfWeek
    {
        get
        {
            long days = (long)Math.Floor(TotalDays);
            return (int)(((days % DaysPerWeek) + DaysPerWeek) % DaysPerWeek);
        }
    }

    public int GetTotalHours()
    {
        return (int)Math.Floor(TotalDays * WorldTime.HoursPerDay);
    }

    void SetTotalDays(double totalDays)
    {
        double wholeDays = Math.Floor(totalDays);
        long days = (long)wholeDays;

        year = (int)FloorDiv(days, DaysPerYear);
        long dayOfYear = days - (long)year * DaysPerYear;
        month = (int)(dayOfYear / DaysPerMonth);
        day = (int)(dayOfYear % DaysPerMonth);
        time = (WorldTime)(totalDays - wholeDays);
    }

    static long FloorDiv(long a, long b)
    {
        long q = a / b;
        if ((a % b != 0) && ((a < 0) != (b < 0)))
        {
            q--;
        }
        return q;
    }

    /// <summary>
    /// A null date counts as day 0 in the arithmetic and comparisons below.
    /// </summary>
    static double Days(WorldDate date)
    {
        return date == null ? 0 : date.TotalDays;
    }

    public static WorldDate operator +(WorldDate a, WorldDate b)
    {
        return new WorldDate(Days(a) + Days(b));
    }

    public static WorldDate operator -(WorldDate a, WorldDate b)
    {
        return new WorldDate(Days(a) - Days(b));
    }

    public static bool operator >(WorldDate a, WorldDate b)
    {
        return Days(a) > Days(b);
    }

    public static bool operator <(WorldDate a, WorldDate b)
    {
        return Days(a) < Days(b);
    }

    public static bool operator >=(WorldDate a, WorldDate b)
    {
        return Days(a) >= Days(b);
    }

    public static bool operator <=(WorldDate a, WorldDate b)
    {
        return Days(a) <= Days(b);
    }

    public static explicit operator double(WorldDate date)
    {
        return Days(date);
    }

    public static explicit operator float(WorldDate date)
    {
        return (float)Days(date);
    }

    public static explicit operator WorldDate(double totalDays)
    {
        return new WorldDate(totalDays);
    }

    public static explicit operator WorldDate(float totalDays)
    {
        return new WorldDate((double)totalDays);
    }

    public override string ToString()
    {
        return (day + 1) + "." + (month + 1) + "." + year + " " + time.ToString();
    }
}
