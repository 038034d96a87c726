/*
 * Formats parts of the current local time by a selector code, returning "" or 0 for unknown codes.
 * Each call reads the clock anew, so a date and a time fetched separately can straddle midnight.
 */
using System; 

public class DateTimeHelper
{ 
    public string get_date(int typ)
    {
        if (typ == 0) return DateTime.Now.ToString("yyyy-MM-dd");
        if (typ == 1) return DateTime.Now.ToString("dd.MM.yyyy");     
        return "";
    }
    public string get_time(int typ)
    { 
        if (typ == 0) return DateTime.Now.ToString("HH-mm");
        if (typ == 1) return DateTime.Now.ToString("HH:mm");
        if (typ == 2) return DateTime.Now.ToString("HH:mm:ss");
        return ""; 
    }
    public int get_timn(int typ)
    {
        if (typ == 0) return DateTime.Now.Millisecond;
        if (typ == 1) return DateTime.Now.Second;
        if (typ == 2) return DateTime.Now.Minute;
        if (typ == 3) return DateTime.Now.Hour;
          return 0;
    }
    /// <summary>
    /// The switch uses the DayOfWeek enum name, which does not depend on culture.
    /// </summary>
    public int get_dow()
    {//dow 1: monday, 2: tuesday, 3: wednesday, 4: thursday, 5: friday, 6: saturday, 7: sunday, 0: no start
        DateTime t1 = DateTime.Now;
        switch (t1.DayOfWeek.ToString())
        {
            case "Monday": return 1;
            case "Tuesday": return 2;
            case "Wednesday": return 3;
            case "Thursday": return 4;
            case "Friday": return 5;
            case "Saturday": return 6;
            case "Sunday": return 7;
            default: return 0;
        }
    }
    /// <summary>
    /// Takes a 0-based index, so get_wday(get_dow() - 1) gives today's abbreviation; a negative typ
    /// throws IndexOutOfRangeException.
    /// </summary>
    public string get_wday(int typ)
    {
        string[] s = { "Mo", "Tu", "We", "Th", "Fr", "Sa", "So" };
        if (typ < 7) return s[typ];
        return "";
    }
    public int get_year()
    {
        return DateTime.Now.Year; 
    }
}
