using System;

namespace GalvoMex
{
    /// <summary>
    /// This type holds time of day part of a <see cref="DateTime"/> value
    /// with millisecond
    /// </summary>
    public struct TimeOfDay
    {
        #region " Private Fields "
        /// <summary>
        /// Holds a full DateTime whose date part is only padding; every getter reads the time
        /// fields alone.
        /// </summary>
        private DateTime _time;
        #endregion


        #region " Public Static Fields "
        /// <summary>
        /// Max value of <see cref="TimeOfDay"/>
        /// </summary>
        public static readonly TimeOfDay MaxValue = new TimeOfDay(23, 59, 59, 999);
        
        /// <summary>
        /// Min value of <see cref="TimeOfDay"/>
        /// </summary>
        public static readonly TimeOfDay MinValue = new TimeOfDay(0, 0, 0, 0);
        #endregion


        #region " Public Constructors "
        /// <summary>
        /// Create new <see cref="TimeOfDay"/>
        /// </summary>
        /// <param name="hour">hour part</param>
        /// <param name="minute">minute part</param>
        public TimeOfDay(int hour, int minute)
            : this(hour, minute, 0)
        {
        }

        /// <summary>
        /// Create new <see cref="TimeOfDay"/>
        /// </summary>
        /// <param name="hour">hour part</param>
        /// <param name="minute">minute part</param>
        /// <param name="second">second part</param>
        public TimeOfDay(int hour, int minute, int second)
            : this(hour, minute, second, 0)
        {
        }

        /// <summary>
        /// Create new <see cref="TimeOfDay"/>
        /// </summary>
        /// <param name="hour">hour part</param>
        /// <param name="minute">minute part</param>
        /// <param name="second">second part</param>
        /// <param name="millisecond">millisecond part</param>
        public TimeOfDay(int hour, int minute, int second, int millisecond)
        {
            // Each part is checked against its own range, so a value such as 24:00 or 12:60 throws
            // instead of rolling over into the next unit.
            if (hour < 0 || hour > 23)
                throw new ArgumentOutOfRangeException("hour");
            if (minute < 0 || minute > 59)
                throw new ArgumentOutOfRangeException("minute");
            if (second < 0 || second > 59)
                throw new ArgumentOutOfRangeException("second");
            if (millisecond < 0 || millisecond > 999)
                throw new ArgumentOutOfRangeException("millisecond");

            // The date comes from the local clock at construction, so equal times built on
            // different days hold different dates.
            DateTime now = DateTime.Now;
            // Every part was range-checked above, so this constructor cannot fail for the time
            // fields.
            _time = new DateTime(now.Year, now.Month, now.Day, hour, minute, second, millisecond);
        }
        #endregion


        #region " Public Properties "
        /// <summary>
        /// Get hour of this <see cref="TimeOfDay"/>
        /// </summary>
        public int Hour
        {
            get { return _time.Hour; }
        }
        
        /// <summary>
        /// Get minute of this <see cref="TimeOfDay"/>
        /// </summary>
        public int Minute
        {
            get { return _time.Minute; }
        }

        /// <summary>
        /// Get second of this <see cref="TimeOfDay"/>
        /// </summary>
        public int Second
        {
            get { return _time.Second; }
        }

        /// <summary>
        /// Get millisecond of this <see cref="TimeOfDay"/>
        /// </summary>
        public int Millisecond
        {
            get { return _time.Millisecond; }
        }

        /// <summary>
        /// Get current local time of day
        /// </summary>
        public static TimeOfDay Now
        {
            get { return TimeOfDay.FromDateTime(DateTime.Now); }
        }

        /// <summary>
        /// Get current UTC time of day
        /// </summary>
        public static TimeOfDay UtcNow
        {
            // Only the UTC time parts are copied; the stored date still comes from the local clock
            // in the constructor.
            get { return TimeOfDay.FromDateTime(DateTime.UtcNow); }
        }
        #endregion


        #region " Public Functions "
        /// <summary>
        /// Create new <see cref="TimeOfDay"/> from <see cref="DateTime"/>
        /// </summary>
        /// <param name="dateTime"><see cref="DateTime"/></param>
        /// <returns>new <see cref="TimeOfDay"/></returns>
        public static TimeOfDay FromDateTime(DateTime dateTime)
        {
            // Ticks below the millisecond are dropped, so 10:15:30.9996 becomes 10:15:30.999.
            return new TimeOfDay(dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
        }

        /// <summary>
        /// Format <see cref="TimeOfDay"/> to string
        /// </summary>
        /// <param name="format">Format string</param>
        /// <returns>String represent <see cref="TimeOfDay"/></returns>
        public string ToString(string format)
        {
            // The format is applied to the whole DateTime, so date specifiers such as "d" show the
            // construction day, not a meaningful value.
            return _time.ToString(format);
        }

        /// <summary>
        /// Get string for the day
        /// </summary>
        /// <returns>string for the day</returns>
        public override string ToString()
        {
            // Uses the current culture's short time pattern, which usually leaves out seconds and
            // milliseconds.
            return _time.ToShortTimeString();
        }
        #endregion
    }
}
