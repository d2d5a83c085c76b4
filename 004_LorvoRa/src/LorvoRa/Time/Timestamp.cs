using System;
using System.Globalization;
using LorvoRa.Language;

namespace LorvoRa.Time
{
	/// <summary>
	/// Defines a time stamp of a specific time referenced by the number of ticks since January 1st, 2000.
	/// </summary>
    public class Timestamp
    {
        #region Constants
        /// <summary>
        /// Defines a fields used in TimestampString.
        /// </summary>
        public enum Fields
        {
            /// <summary>
            /// Year.
            /// </summary>
            yr = 0,
            /// <summary>
            /// Month.
            /// </summary>
            mo = 1,
            /// <summary>
            /// Day.
            /// </summary>
            day = 2,
            /// <summary>
            /// Hour.
            /// </summary>
            hr = 3,
            /// <summary>
            /// Minute.
            /// </summary>
            min = 4,
            /// <summary>
            /// Second.
            /// </summary>
            sec = 5,
            /// <summary>
            /// Millisecond.
            /// </summary>
            ms = 6,
            /// <summary>
            /// Serves as the "no next field" marker in TimestampString and produces no text.
            /// </summary>
            undefined = 7
        }

        #endregion

        #region Member variables
        /// <summary>
        /// SetDateTime always sets _dt and _ticks together, so they describe the same instant.
        /// </summary>
        private DateTime _dt;
        private long _ticks;
        private bool _invalidTime;
        #endregion


		/// <summary>
		/// Constructs a new Timestamp from the current system time.
		/// </summary>
        public Timestamp()
        {
            DateTime dt = DateTime.Now;
            SetDateTime(dt);
        }

		/// <summary>
		/// Constructs a new Timestamp from a count of ticks since January 1st, 2000.
		/// </summary>
		public Timestamp(long ticksSince2000)
		{
			// Negative counts give times before 2000. A total outside DateTime's range throws
			// ArgumentOutOfRangeException.
			DateTime dt = new DateTime(BaseTicks + ticksSince2000);
			SetDateTime(dt);
		}

        /// <summary>
        /// Constructs a new Timestamp from a serialized data stream.
        /// </summary>
        /// <param name="data"></param>
        public Timestamp(byte[] data)
        {
            DateTime dt = LoadDateTime(data);
            SetDateTime(dt);
        }

        public Timestamp(byte[] data, bool bInGMT)
        {
            DateTime dt = LoadDateTime(data);
            // Only a decoded value is shifted. With fewer than eight bytes, LoadDateTime returns
            // DateTime.Now, whose Kind is Local, and ToLocalTime leaves it unchanged.
            if (bInGMT)
                dt = dt.ToLocalTime();

            SetDateTime(dt);
        }

        //constructor that accepts a DateTime object as a parameter
        public Timestamp(DateTime dt)
        {
            SetDateTime(dt);
        }

        public Timestamp(DateTime dt, bool bInGMT)
        { 
            // ToLocalTime treats an Unspecified or Utc value as UTC and leaves a Local value
            // unchanged. A Local-kind argument is therefore never shifted, even when bInGMT is
            // true.
            if(bInGMT)
                dt = dt.ToLocalTime();

            SetDateTime(dt);
        }        
        
        public Timestamp(int y, int mo, int d, int h, int m, int s, int ms)
        {
            try
            {
                DateTime dt = new DateTime(y, mo, d, h, m, s, ms);
                SetDateTime(dt);
            }
            catch{
                // On an invalid date, _dt stays default(DateTime) (year 1) and _ticks stays 0.
                // Ticks then reads as January 1st, 2000, and comparisons treat the timestamp that
                // way.
                _invalidTime = true;
            }
        }

        public Timestamp(int y, int mo, int d, int h, int m, int s, int ms, bool bInGMT)
        {
            try
            {
                DateTime dt = new DateTime(y, mo, d, h, m, s, ms);
                // A DateTime built from components is Unspecified, which ToLocalTime treats as
                // UTC.
                if(bInGMT)
                    dt = dt.ToLocalTime();
            
                SetDateTime(dt);
            }
            catch{
                _invalidTime = true;
            }
        }

        #region private function LoadDataTime
        //Lets the byte-array constructors share the same decoding code.
        private DateTime LoadDateTime( byte[] data )
        {
            DateTime dt;

            if (data.Length >= 8)
            {
                // Reads the first eight bytes as one big-endian 64-bit value, with data[0] the
                // most significant; any further bytes are ignored. A null array throws at
                // data.Length.
                UInt64 value64 = ((((((((UInt64)data[0] << 8) + (UInt64)data[1] << 8)
                    + (UInt64)data[2] << 8) + (UInt64)data[3] << 8) + (UInt64)data[4] << 8)
                    + (UInt64)data[5] << 8) + (UInt64)data[6] << 8) + (UInt64)data[7];

                // These masks mirror the layout the Long getter writes: year in bits 41-52, month
                // in 37-40, day in 32-36, hour in 22-26, minute in 16-21, second in 10-15 and
                // millisecond in 0-9.
                long maskYear = 9005000231485440L;
                long maskMonth = 2061584302080L;
                long maskDay = 133143986176L;
                long maskHour = 130023424L;
                long maskMinute = 4128768L;
                long maskSecond = 64512L;
                long maskMillisecond = 1023L;

                int y = (int)(((Int64)value64 & maskYear) >> 41);
                int mo = (int)(((Int64)value64 & maskMonth) >> 37);
                int d = (int)(((Int64)value64 & maskDay) >> 32);
                int h = (int)(((Int64)value64 & maskHour) >> 22);
                int m = (int)(((Int64)value64 & maskMinute) >> 16);
                int s = (int)(((Int64)value64 & maskSecond) >> 10);
                int ms = (int)(((Int64)value64 & maskMillisecond));

                // A zero year, month or day, as in an all-zero buffer, maps to the fixed value
                // 1999-01-02. So does any field combination that DateTime rejects. The caller
                // therefore always gets a date.
                if (y > 0 && mo > 0 && d > 0)
                {
                    try
                    {
                        dt = new DateTime(y, mo, d, h, m, s, ms);
                    }
                    catch
                    {
                        dt = new DateTime(1999, 1, 2, 0, 0, 0, 0);
                    }
                }
                else
                {
                    dt = new DateTime(1999, 1, 2, 0, 0, 0, 0);
                }
            } else
            {
                // Fewer than eight bytes is not an error; the timestamp silently becomes the
                // current local time.
                dt = DateTime.Now;
            }

            return dt;
        }
        #endregion

        /// <summary>
        /// This is false only when a component constructor rejected its values. Every other
        /// constructor leaves it true.
        /// </summary>
        public bool IsTimeValid
        {
            get
            {
                return !_invalidTime;
            }
        }

		/// <summary>
		/// Gets the number of ticks used to start the time counter, known as Time Zero (January 1st, 2000).
		/// </summary>
		public long BaseTicks
		{
			get
			{
				// Parsed with the current culture on every call. Because day and month are both 1,
				// month-first and day-first cultures give the same date.
				DateTime dt = DateTime.Parse("1/1/2000 00:00:00");
				return dt.Ticks;
			}
		}

        /// <summary>
		/// Gets or sets the <see cref="long"/> the represents the date and time information as bit-masked values.
		/// </summary>
		/// <remarks>
		/// <para>
        /// This property is typically used to retrieve a serializable byte representation of date and time
		/// information.  Setting the <see cref="Timestamp"/> object to the resulting date and time will return
		/// the precise date and time since the property uses 10 bits for milliseconds.
		/// </para>
		/// </remarks>
        public long Long
        {
            get
            {
                // Packs the fields as year<<41 | month<<37 | day<<32 | hour<<22 | minute<<16 |
                // second<<10 | millisecond. Because + binds tighter than <<, each field is added
                // first and then shifted left by the width of the fields after it. Example:
                // 2000-01-01 00:00:00.000 gives 2000*2^41 + 2^37 + 2^32 = 4398188245024768. Year
                // is not masked, so only years up to 4095 survive the 12-bit field the setter
                // reads.
                return (((((((long)_dt.Year << 4) + (15 & _dt.Month) << 5) + (31 & _dt.Day) << 10) + (31 & _dt.Hour) << 6) + (63 & _dt.Minute) << 6) + (63 & _dt.Second) << 10) + (1023 & _dt.Millisecond);
            }
            set
            {
                long longInt = value;
                // Unlike LoadDateTime, this has no fallback. A zero year, month or day, or a field
                // past its calendar range such as hour 24-31 or millisecond 1000-1023, makes the
                // DateTime constructor throw ArgumentOutOfRangeException.
                int y = (int)((longInt & 9005000231485440L) >> 41);
                int mo = (int)((longInt & 2061584302080L) >> 37);
                int d = (int)((longInt & 133143986176L) >> 32);
                int h = (int)((longInt & 130023424L) >> 22);                                    
                int m = (int)((longInt & 4128768L) >> 16);
                int s = (int)((longInt & 64512L) >> 10);
                int ms = (int)((longInt & 1023L));

                DateTime newTimestamp = new DateTime(y, mo, d, h, m, s, ms);
                SetDateTime(newTimestamp);
            }
        }

        /// <summary>
        /// Gets the year portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Year
        {
            get
            {
                return _dt.Year;
            }
        }

        /// <summary>
        /// Gets the month portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Month
        {
            get
            {
                return _dt.Month;
            }
        }

        /// <summary>
        /// Gets the day portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Day
        {
            get
            {
                return _dt.Day;
            }
        }

        /// <summary>
        /// Gets the hour portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Hour
        {
            get
            {
                return _dt.Hour;
            }
        }

        /// <summary>
        /// Gets the minute portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Minute
        {
            get
            {
                return _dt.Minute;
            }
        }

        /// <summary>
        /// Gets the second portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Second
        {
            get
            {
                return _dt.Second;
            }

            set
            {
                int y = _dt.Year;
                int mo = _dt.Month;
                int d = _dt.Day;
                int h = _dt.Hour;
                int m = _dt.Minute;
                int s = value;
                int ms = Millisecond;

                // Values outside 0-59 throw from the DateTime constructor. The millisecond part is
                // kept.
                SetDateTime(new DateTime(y, mo, d, h, m, s, ms));
            }
        }

        /// <summary>
        /// Gets the millisecond portion of the <see cref="Timestamp"/>.
        /// </summary>
        public int Millisecond
        {
            get
            {
                return _dt.Millisecond;
            }
        }

        /// <summary>
        /// Gets the number of ticks (1/10,000,000 divisions of a second) since January 1st, 2000.
        /// </summary>
        public long Ticks
        {
            get
            {
                return _ticks;
            }
        }

        /// <summary>
        /// Gets the number of milliseconds since January 1st, 2000.
        /// </summary>
        public long TicksAsMilliseconds
        {
            get
            {
                // The division is exact, since _ticks always holds whole milliseconds.
                return _ticks / TimeSpan.TicksPerMillisecond;
            }
        }
        

        /// <summary>
        /// Gets the number of days that have passed since January 1st, 2000.
        /// </summary>
        public int DaysSince2000
        {
            get
            {
                // The result is one-based, so 2000-01-01 gives 1. The (Year - 1997) / 4 term
                // counts the leap years from 2000 up to the year before this one. The last term
                // adds this year's leap day once February has passed. Example: 2001-03-01 gives
                // 365 + 1 + 59 + 1 + 0 = 426. The count matches the calendar for years 2000
                // through 2100.
                return (_dt.Year - 2000) * 365 + (_dt.Year - 1997) / 4 + DaysToMonthConstant(_dt.Month) + _dt.Day + (_dt.Month > 2 && DateTime.IsLeapYear(_dt.Year) ? 1 : 0);
            }
        }

        /// <summary>
        /// Gets the number of milliseconds since midnight.
        /// </summary>
        public int MillisecondsToday
        {
            get
            {
                // The result is at most 86,399,999, which fits in an int.
                return _dt.Hour * 3600000 + _dt.Minute * 60000 + _dt.Second * 1000 + _dt.Millisecond;
            }
        }

        /// <summary>
        /// Returns a readable representation of the timestamp format, used in synchronization.
        /// </summary>
        public string TimestampString()
        {
            // Milliseconds follow a colon, not a period. The layout is fixed whatever the culture.
            return String.Format("{0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}:{6:000}", Year, Month, Day, Hour, Minute, Second, Millisecond);
        }

        /// <summary>
        /// Returns the date in the current culture's short date format.
        /// </summary>
        public string RegionalShortDateString()
        {
            DateTime myDate = new DateTime(this.Year, this.Month, this.Day);
            return myDate.ToString("d", (CultureInfo.CurrentCulture.DateTimeFormat));
        }

        /// <summary>
        /// Returns the time in the current culture's long time format.
        /// </summary>
        public string RegionalTimeString()
        {
            DateTime myDate = new DateTime(this.Year, this.Month, this.Day, this.Hour, this.Minute, this.Second);
            return myDate.ToString("T", (CultureInfo.CurrentCulture.DateTimeFormat));
        }

        public string TimestampString(Fields[] fields)
        {
            string retString = "";
            for (int count = 0; count < fields.Length; count++)
            {
                string delimeter = "";
                Fields currentField = Fields.undefined;
                Fields nextField = Fields.undefined;
                currentField = fields[count];
                if (count < fields.Length - 1)
                    nextField = fields[count + 1];

                // A date field (yr, mo, day) is preceded by "-". A time field is preceded by a
                // space after a date field and by ":" after a time field. Nothing follows the last
                // field. Example: {yr, mo, day, hr, min} yields "yyyy-MM-dd HH:mm", and {hr, min,
                // day} yields "HH:mm-dd".
                if (nextField == Fields.day || nextField == Fields.mo || nextField == Fields.yr)
                    delimeter = "-";
                else if ((currentField == Fields.day || currentField == Fields.mo || currentField == Fields.yr) && (nextField == Fields.hr || nextField == Fields.min || nextField == Fields.sec || nextField == Fields.ms))
                    delimeter = " ";
                else if (nextField == Fields.hr || nextField == Fields.min || nextField == Fields.sec || nextField == Fields.ms)
                    delimeter = ":";

                // Fields.undefined writes nothing but still gets its delimiter. An empty array
                // returns "".
                switch (fields[count])
                {
                    case Fields.yr:
                        retString += String.Format("{0:0000}", Year);
                        break;

                    case Fields.mo:
                        retString += String.Format("{0:00}", Month);
                        break;

                    case Fields.day:
                        retString += String.Format("{0:00}", Day);
                        break;

                    case Fields.hr:
                        retString += String.Format("{0:00}", Hour);
                        break;

                    case Fields.min:
                        retString += String.Format("{0:00}", Minute);
                        break;

                    case Fields.sec:
                        retString += String.Format("{0:00}", Second);
                        break;

                    case Fields.ms:
                        retString += String.Format("{0:000}", Millisecond);
                        break;
                }
                retString += delimeter;
            }
            return retString;
        }

        /// <summary>
        /// Returns a readable representation of time, given whether the time format is military or non-military.
        /// </summary>
        /// <param name="military">Indicates if the time should be presented in military time</param>
        /// <returns>A formatted string representing the time represented by the <see cref="Timestamp"/> object.</returns>
        public string TimeString(bool military, bool showMilliseconds)
        {
            int tempHour = Hour;
            // Only hours 13-23 are reduced, so midnight stays "00" and noon stays "12". No AM/PM
            // marker is added.
            if (military == false && Hour > 12)
                tempHour = Hour - 12;

            string sz;
            sz = sz = String.Format("{0:00}", tempHour) + ":" + String.Format("{0:00}", Minute) + ":" + String.Format("{0:00}", Second);
            if (showMilliseconds)
                sz += ":" + String.Format("{0:000}", Millisecond);

            return sz;
        }

        /// <summary>
        /// Returns a string formatted as "Month# Day#, Year#"
        /// </summary>
        public string MonthDayYearString()
        {
            string month = "";
            switch (Month)
            {
                case 1:
                    month = BaseStrings.STR("January");
                    break;

                case 2:
                    month = BaseStrings.STR("February");
                    break;

                case 3:
                    month = BaseStrings.STR("March");
                    break;

                case 4:
                    month = BaseStrings.STR("April");
                    break;

                case 5:
                    month = BaseStrings.STR("May");
                    break;

                case 6:
                    month = BaseStrings.STR("June");
                    break;

                case 7:
                    month = BaseStrings.STR("July");
                    break;

                case 8:
                    month = BaseStrings.STR("August");
                    break;

                case 9:
                    month = BaseStrings.STR("September");
                    break;

                case 10:
                    month = BaseStrings.STR("October");
                    break;

                case 11:
                    month = BaseStrings.STR("November");
                    break;

                case 12:
                    month = BaseStrings.STR("December");
                    break;
            }
            
            month += " ";

            // Day and year are not zero-padded, unlike in MMDDYYYY and YYYYMMDD.
            month += Day.ToString();
            month += ", ";
            month += Year.ToString();

            return month;
        }

        public string DayMoYearString()
        {
            string day;

            day = Day.ToString();
            day += " ";

            switch (Month)
            {
                case 1:
                    day += BaseStrings.STR("Jan");
                    break;

                case 2:
                    day += BaseStrings.STR("Feb");
                    break;

                case 3:
                    day += BaseStrings.STR("Mar");
                    break;

                case 4:
                    day += BaseStrings.STR("Apr");
                    break;

                case 5:
                    day += BaseStrings.STR("May");
                    break;

                case 6:
                    day += BaseStrings.STR("Jun");
                    break;
                case 7:
                    day += BaseStrings.STR("Jul");
                    break;
                case 8:
                    day += BaseStrings.STR("Aug");
                    break;
                case 9:
                    day += BaseStrings.STR("Sep");
                    break;
                case 10:
                    day += BaseStrings.STR("Oct");
                    break;
                case 11:
                    day += BaseStrings.STR("Nov");
                    break;
                case 12:
                    day += BaseStrings.STR("Dec");
                    break;
            }

            day += " ";
            day += Year.ToString();

            return day;
        }

        public string MMDDYYYY(char delimeter)
        {
            return String.Format("{1:00}{0}{2:00}{0}{3:0000}", delimeter, Month, Day, Year);
        }

        public string YYYYMMDD(char delimeter)
        {
            return String.Format("{1:0000}{0}{2:00}{0}{3:00}", delimeter, Year, Month, Day);
        }

        /// <summary>
        /// Sets the date and time of the <see cref="Timestamp"/>, truncated to whole milliseconds.
        /// </summary>
        /// <param name="dt">The date and time to set.</param>
        public void SetDateTime( DateTime dt )
        {
            // Rebuilding from components drops sub-millisecond ticks, so Ticks is always a
            // multiple of 10,000. It also drops Kind, leaving it Unspecified whatever was passed
            // in.
            _dt = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
            _ticks = _dt.Ticks - BaseTicks;
        }

        #region private function DaysToMonth
        /// <summary>
        /// Gives the cumulative days before the month in a non-leap year. It returns -1 outside
        /// 1-12, which _dt.Month never produces.
        /// </summary>
        private int DaysToMonthConstant(int month)
        {
            int constant = -1;

            if (month >= 1 && month <= 12)
            {
                switch (month)
                {
                    case 1:
                        constant = 0;
                        break;

                    case 2:
                        constant = 31;
                        break;

                    case 3:
                        constant = 59;
                        break;

                    case 4:
                        constant = 90;
                        break;

                    case 5:
                        constant = 120;
                        break;

                    case 6:
                        constant = 151;
                        break;

                    case 7:
                        constant = 181;
                        break;

                    case 8:
                        constant = 212;
                        break;

                    case 9:
                        constant = 243;
                        break;

                    case 10:
                        constant = 273;
                        break;

                    case 11:
                        constant = 304;
                        break;

                    case 12:
                        constant = 334;
                        break;
                }
            }

            return constant;
        }
        #endregion

        /// <summary>
        /// Performs a comparison of the parameter object's ticks to those of the current object, and returns an integral
        /// value indicating their relative values.
        /// </summary>
        /// <param name="timestamp">The object with which to compare.</param>
        /// <returns>Returns 0 if both objects are the same, -1 if the parameter object's ticks are less than the
        /// current object's ticks, or 1 if the parameter object's ticks are greater than the current object's
        /// ticks.</returns>
        public int CompareTimestamp(Timestamp timestamp)
        {
            // The sign follows the argument: a.CompareTimestamp(b) is 1 when b is later, the
            // reverse of the CompareTo convention. A null argument throws.
            if (timestamp.Ticks < _ticks)
                return -1;
            else if (timestamp.Ticks > _ticks)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Returns a <see cref="Timestamp"/> that represents the UTC time.
        /// </summary>
        /// <returns>A <see cref="Timestamp"/> that represents this time converted to UTC.</returns>
        public Timestamp ToUniversalTime()
        {
            // The rebuilt value is Unspecified, which ToUniversalTime treats as local time. The
            // new Timestamp then strips Kind again through SetDateTime.
            DateTime dt = new DateTime(Year,Month,Day,Hour,Minute,Second,Millisecond);
            return new Timestamp(dt.ToUniversalTime());
        }

    }
}
