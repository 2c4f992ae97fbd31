using System;
using System.Globalization;

namespace GalvoMex
{
    /// <summary>
    /// Custom DateTime extension methods that provide quick shortcuts for
    /// common operations and helper methods that are used through the 
    /// framework and applications using it
    /// </summary>
    public static class DateTimeExtensionMethods
    {
        /// <summary>
        /// Returns just the time component of a DateTime as 
        /// a <see cref="TimeOfDay"/> structure -- this was done as a
        /// convenient structure for presenting hours and minutes in
        /// forms and then reassembling them to combine with date as needed
        /// It is also useful when working with appointments and scheduling
        /// </summary>
        /// <param name="dateTime">The date time to get the time of day from
        /// </param>
        /// <returns>A TimeOfDay indicating hour and minutes for the
        /// time of day from the source date time</returns>
        public static TimeOfDay Time(this DateTime dateTime)
        {
            // Only the time part is used; the date is dropped.
            return TimeOfDay.FromDateTime(dateTime);
        }

        /// <summary>
        /// Returns a string of a DateTime value that is in a sortable form
        /// with year first then month and finally day, it also has time
        /// with it too.  This is a common database sorting format and
        /// also a way to view datetime values in a way that isn't specific
        /// to the user's current culture
        /// </summary>
        /// <param name="dateTime">The date time instance to convert to the
        /// sortable string</param>
        /// <returns>A string representing the date and time in a sortable
        /// form ready for things like text file sorting or database
        /// scripts</returns>
        public static string ToSortableString(this DateTime dateTime)
        {
            // The invariant culture keeps "/" and ":" and the Gregorian calendar whatever the
            // current culture is. HH gives a 24-hour clock.
            return dateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This method takes an object of type DateTime an returns
        /// the week number for the year using the display (1,2,....52) 
        /// rather than base 0 (0,1...,51)
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int ToWeekNumber(this DateTime date)
        {
            // The result depends on the current culture's calendar.
            return date.ToWeekNumber(CultureInfo.CurrentCulture);
        }

        public static int ToWeekNumber(this DateTime date,
                                       CultureInfo cultureInfo)
        {
            // Weeks start on Monday, and week 1 is the first full Monday-to-Sunday week. Days
            // before it belong to the last week of the previous year, numbered 52 or 53.
            return cultureInfo.Calendar.GetWeekOfYear(date,
                                   CalendarWeekRule.FirstFullWeek,
                                   DayOfWeek.Monday);
        }
        

        /// <summary>
        /// Method that given the date object returns an integer that
        /// represents the year and week number
        /// </summary>
        /// <param name="date"></param>
        /// <returns>integer of the year * 100s and week number</returns>
        public static int ToYearWeekNumber(this DateTime date)
        {
            // Year times 100 plus week, e.g. 2024 and week 7 give 202407. Early January days in
            // the previous year's last week count to that year, e.g. 202352.
            int week = date.ToWeekNumber();
            return ((date.Month == 1 && week > 50 ? date.Year - 1 : date.Year) * 100) + week;
        }

        public static int ToYearWeekNumber(this DateTime date,
                                            CultureInfo cultureInfo)
        {
            int week = date.ToWeekNumber(cultureInfo);
            return ((date.Month == 1 && week > 50 ? date.Year - 1 : date.Year) * 100) + week;
        }
    }
}
