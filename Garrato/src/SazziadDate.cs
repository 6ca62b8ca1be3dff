/*
 * Converts world dates into in-game calendar text. Day and month are stored zero-based, and the
 * year is shifted by one before use. GetAge places the shifted year into one of three ages by
 * fixed start years, and GetAgeYear counts the year within that age. GetWrittenDate gives a
 * compact numeric form, while GetSpokenDate builds prose from ToOrdinalWords and, optionally, the
 * month names.
 */
using System;
using UnityEngine;
using ParadoxNotion;

public class SazziadDate
{

    /// <summary>
    /// Indexed directly by a zero-based day; GetDayOfWeek checks the index against
    /// WorldDate.DaysPerWeek before reading it.
    /// </summary>
    static string[] daysOfWeek = new string[] { "Mahl'a", "Iht'a", "Tahhl'a", "Ahb'a", "Jasm'a", "Siht'a" };

    /// <summary>
    /// Indexed by the zero-based month when GetSpokenDate is asked for a named month.
    /// </summary>
    static string[] months = new string[] { "Mahūn Rhy", "Ihtūn Rhy", "Tahūn Rhy", "Ahbūn Khin", "Jahūn Khin", "Sihūn Khin", "Sehbūn Hari", "Tehmūn Hari", "Tihs'ūn Hari", "Ashūn Sha'v", "Korūn Sha'v", "Mivūn Sha'v"};

    /// <summary>
    /// First year of the second age; GetAge compares with &gt;=, so this year is itself age 2 and
    /// year 0 of that age.
    /// </summary>
    static int secondAgeStart = 6001;

    /// <summary>
    /// Tested before the second-age start in GetAge, so a year past both thresholds lands in the
    /// third age.
    /// </summary>
    static int thirdAgeStart = 9664;


    public static string GetDayOfWeek(int day)
    {
        // Any index outside 0 to DaysPerWeek - 1 returns null instead of throwing, so callers must
        // handle null.
        if ((day >= 0) && (day < WorldDate.DaysPerWeek)) { return daysOfWeek[day]; }
        else { return null; }

    }

    public static int GetAge(int year)
    {
        // Thresholds are tested from the latest age down; e.g. 7000 fails the third-age test and
        // passes the second, giving 2.
        if (year >= thirdAgeStart) { return 3; }
        else if (year >= secondAgeStart) { return 2; }
        else { return 1; }

    }

    public static int GetAgeYear(int year)
    {
        int age = GetAge(year);

        // Subtracts the start year of the age found, so 7000 gives 999; first-age years are
        // returned unchanged.
        if(age == 3) { return year - thirdAgeStart; }
        else if(age == 2) { return year - secondAgeStart; }
        else { return year; }

    }


    public static string GetWrittenDate(WorldDate date)
    { 

        // Shows day, month and the age number, not the year; e.g. day 0, month 2, year 6500 gives
        // 1.3.2A.
        return (date.day + 1) + "." + (date.month + 1) + "." + (GetAge(date.year + 1)) + "A";

    }

    public static string GetSpokenDate(WorldDate date, bool spokenMonth, bool includeYear, bool spokenYear)
    {
        // Adds one so that a stored day of 0 reads as first.
        string spokenDate = ToOrdinalWords(date.day + 1);

        if (spokenMonth) { spokenDate += " day of " + months[date.month]; }
        else { spokenDate += " day of the " + ToOrdinalWords(date.month + 1) + " Moon"; }
        string spokenYearString = "";

        // Built even when includeYear is false. For example, day 4, month 0, year 6030 with every
        // flag true: year + 1 = 6031 is age 2, year 30, giving fifth day of Mahūn Rhy in the
        // thirtieth year of the Second Age. Without spokenYear, the ending becomes of 30 2A.
        if (spokenYear) { spokenYearString =" in the " + ToOrdinalWords(GetAgeYear(date.year + 1)) + " year of the " + StringUtils.CapitalizeFirst(ToOrdinalWords(GetAge(date.year + 1))) + " Age"; }
        else { spokenYearString = " of " + GetAgeYear(date.year + 1) + " " + GetAge(date.year + 1) + "A"; }

        if (includeYear) { return spokenDate + spokenYearString; }
        else { return spokenDate; }
    }


    static string ToOrdinalWords(int value)
    {
        // Zero and every negative input read as zeroth.
        if (value <= 0)
            return "zeroth";

        // Exact tens are answered here because the strict greater-than tests below would otherwise
        // send, e.g., 30 to the twenty branch.
        if (value == 90) return "ninetieth";

        if (value == 80) return "eightieth";

        if (value == 70) return "seventieth";

        if (value == 60) return "sixtieth";

        if (value == 50) return "fiftieth";

        if (value == 40) return "fortieth";

        if (value == 30) return "thirtieth";

        if (value == 20) return "twentieth";

        if (value == 10) return "tenth";




        string ordunits = "";

        // The value is reduced to its units digit once the tens word is chosen, e.g. 35 becomes 5,
        // giving "thirty fifth".
        if (((float)value / 90f) > 1) { ordunits += "ninety "; value %= 10; }
        else if (((float)value / 80f) > 1) { ordunits += "eighty "; value %= 10; }
        else if (((float)value / 70f) > 1) { ordunits += "seventy "; value %= 10; }
        else if (((float)value / 60f) > 1) { ordunits += "sixty "; value %= 10; }
        else if (((float)value / 50f) > 1) { ordunits += "fifty "; value %= 10; }
        else if (((float)value / 40f) > 1) { ordunits += "forty "; value %= 10; }
        else if (((float)value / 30f) > 1) { ordunits += "thirty "; value %= 10; }
        else if (((float)value / 20f) > 1) { ordunits += "twenty "; value %= 10; }

        else if (((float)value / 10f) > 1)
        {
            // Only 11 to 19 reach here; the teen word replaces ordunits rather than appending to
            // it and is returned at once.
            if (value == 19) { ordunits = "nineteenth"; }
            if (value == 18) { ordunits = "eighteenth"; }
            if (value == 17) { ordunits = "seventeenth"; }
            if (value == 16) { ordunits = "sixteenth"; }
            if (value == 15) { ordunits = "fifteenth"; }
            if (value == 14) { ordunits = "fourteenth"; }
            if (value == 13) { ordunits = "thirteenth"; }
            if (value == 12) { ordunits = "twelfth"; }
            if (value == 11) { ordunits = "eleventh"; }
            if (value == 10) { ordunits = "tenth"; }
            return ordunits;
        }

        // Reached with 1 to 9, either directly or as the units digit left after a tens word; e.g.
        // 47 arrives here as 7.
        if (value > 0)
        {
            if (value == 9) { ordunits += "ninth"; }
            if (value == 8) { ordunits += "eighth"; }
            if (value == 7) { ordunits += "seventh"; }
            if (value == 6) { ordunits += "sixth"; }
            if (value == 5) { ordunits += "fifth"; }
            if (value == 4) { ordunits += "fourth"; }
            if (value == 3) { ordunits += "third"; }
            if (value == 2) { ordunits += "second"; }
            if (value == 1) { ordunits += "first"; }
        }
        return ordunits.Trim();
    }



}
