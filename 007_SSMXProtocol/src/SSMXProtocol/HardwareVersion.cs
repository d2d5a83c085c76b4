/*
 * Compares two kinds of version, dates (year-month-day) and numbers (major.minor.build), and holds
 * hardware details read from a device. Both version classes implement IComparable and build their
 * operators on CompareTo. == and != accept a null left operand, but the ordering operators call
 * CompareTo on the left operand directly, so it must be non-null. HardwareVersion only stores a
 * build date, a serial number and two expansion strings.
 */
using System;

namespace SSMXProtocol
{
    public class VersionInfoStruct : IComparable
    {
        public VersionInfoStruct()
        {
            year = 0;
            month = 0;
            day = 0;
        }

        public VersionInfoStruct(int yearInput, int monthInput, int dayInput)
        {
            year = yearInput;
            month = monthInput;
            day = dayInput;
        }

        /// <summary>
        /// Expects "yyyy-mm-dd"; e.g. "2018-03-20" gives 2018, 3, 20. Fewer than three parts throws
        /// IndexOutOfRangeException, and non-numeric parts throw FormatException.
        /// </summary>
        public VersionInfoStruct(string version)
        {
            char[] split = { '-' };
            string[] splitDate = version.Split(split);
            year = Convert.ToInt32(splitDate[0]);
            month = Convert.ToInt32(splitDate[1]);
            day = Convert.ToInt32(splitDate[2]);
        }

        public int year;
        public int month;
        public int day;

        /// <summary>
        /// Compares by building a DateTime for each side; null counts as smaller, and an object of
        /// another type throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            // If other is not a valid object reference, this instance is greater.
            if (obj == null) return 1;

            // CompareTo() is converting the Object obj to VersionInfoStruct.
            VersionInfoStruct otherVersion = obj as VersionInfoStruct;
            if (otherVersion != null)
            {
                System.Globalization.GregorianCalendar MyGreCale = new System.Globalization.GregorianCalendar();

                int iReturnVal;
                try
                {
                    // If either side is not a valid date, such as the default 0-0-0, DateTime
                    // throws and the result is 1. An invalid version therefore compares greater
                    // than anything, even an equal invalid one.
                    System.DateTime myDate = new System.DateTime(year, month, day, MyGreCale);
                    System.DateTime otherDate = new System.DateTime(otherVersion.year, otherVersion.month, otherVersion.day, MyGreCale);

                    iReturnVal = myDate.CompareTo(otherDate);
                }
                catch (ArgumentOutOfRangeException)
                {
                    iReturnVal = 1;
                }

                return iReturnVal;
            }
            else
                throw new ArgumentException("Object is not a VersionInfoStruct");
        }

        public static bool operator >=(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            return version1.CompareTo(version2) >= 0;
        }

        public static bool operator <=(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            return version1.CompareTo(version2) <= 0;
        }

        public static bool operator <(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            return version1.CompareTo(version2) < 0;
        }

        public static bool operator >(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            return version1.CompareTo(version2) > 0;
        }

        public static bool operator !=(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            // Checked before CompareTo so two nulls are equal; a null right operand reaches
            // CompareTo and counts as smaller, so v == null is false.
            if (ReferenceEquals(version1, null)) return !ReferenceEquals(version2, null);
            return version1.CompareTo(version2) != 0;
        }

        public static bool operator ==(VersionInfoStruct version1, VersionInfoStruct version2)
        {
            if (ReferenceEquals(version1, null)) return ReferenceEquals(version2, null);
            return version1.CompareTo(version2) == 0;
        }

        public override string ToString()
        {
            // Month and day are zero-padded, e.g. 2018, 3, 5 becomes "2018-03-05"; the year is not
            // padded.
            return year.ToString() + "-" + String.Format("{0}", month.ToString("D2")) + "-" + String.Format("{0}", day.ToString("D2"));
        }

        /// <summary>This function expects a DSP revision in the format yyyy-mm-dd</summary>
        public static VersionInfoStruct parseDspString(string dspRev)
        {
            int yearD = 0;
            int monthD = 0;
            int dayD = 0;

            char[] split = new char[] { '-' };
            // Same parsing and exceptions as the string constructor.
            string[] splitDate = dspRev.Split(split);

            yearD = Convert.ToInt32(splitDate[0]);
            monthD = Convert.ToInt32(splitDate[1]);
            dayD = Convert.ToInt32(splitDate[2]);

            return new VersionInfoStruct(yearD, monthD, dayD);
        }
    }

    public class SensorVersion : IComparable
    {
        public SensorVersion(int major, int minor, int build)
        {
            _major = major;
            _minor = minor;
            _build = build;
        }

        public int _major;
        public int _minor;
        public int _build;

        public override string ToString()
        {
            string displayStr;
            // An all-zero version shows "???"; others show like "V1.4.0".
            if (_major == 0 && _minor == 0 && _build == 0)
            {
                displayStr = "???";
            }
            else
            {
                displayStr = "V" + _major.ToString() + "." + _minor.ToString() + "." + _build.ToString();
            }
            return displayStr;
        }

        public int CompareTo(object obj)
        {
            // If other is not a valid object reference, this instance is greater.
            if (obj == null) return 1;

            // CompareTo() is converting the Object obj to SensorVersion.
            SensorVersion otherVer = obj as SensorVersion;
            if (otherVer != null)
            {
                // Ordering is by major, then minor, then build; e.g. 1.4.0 against 1.3.9 gives 1
                // because minor 4 is greater than 3.
                int iReturnVal;

                // Do an idiot test first.
                if (_major == otherVer._major && _minor == otherVer._minor && _build == otherVer._build)
                {
                    iReturnVal = 0;
                }
                else if (_major > otherVer._major ||
                    (_major == otherVer._major && _minor > otherVer._minor) ||
                    (_major == otherVer._major && _minor == otherVer._minor && _build > otherVer._build))
                    iReturnVal = 1;
                else
                    iReturnVal = -1;

                return iReturnVal;
            }
            else
                throw new ArgumentException("Object is not a SensorVersion");
        }
       
        public static bool operator >=(SensorVersion version1, SensorVersion version2)
        {
            return version1.CompareTo(version2) >= 0;
        }

        public static bool operator <=(SensorVersion version1, SensorVersion version2)
        {
            return version1.CompareTo(version2) <= 0;
        }

        public static bool operator >(SensorVersion version1, SensorVersion version2)
        {
            return version1.CompareTo(version2) > 0;
        }

        public static bool operator <(SensorVersion version1, SensorVersion version2)
        {
            return version1.CompareTo(version2) < 0;
        }

        public static bool operator ==(SensorVersion version1, SensorVersion version2)
        {
            // Same null handling as in VersionInfoStruct: two nulls are equal, and a null right
            // operand is never equal.
            if (ReferenceEquals(version1, null)) return ReferenceEquals(version2, null);
            return version1.CompareTo(version2) == 0;
        }

        public static bool operator !=(SensorVersion version1, SensorVersion version2)
        {
            if (ReferenceEquals(version1, null)) return !ReferenceEquals(version2, null);
            return version1.CompareTo(version2) != 0;
        }        
    }

    public class HardwareVersion
    {
        /// <summary>
        /// Starts as the 0-0-0 date from the default constructor, which CompareTo treats as greater
        /// than any valid date.
        /// </summary>
        private VersionInfoStruct _buildDate;
        private string _serialNumber;
        private string _expansion1String;
        private string _expansion2String;

        public HardwareVersion()
        {
            _buildDate = new VersionInfoStruct();
        }

        public VersionInfoStruct BuildDate
        {
            get { return _buildDate; }
            set { _buildDate = value; }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public string Expansion1
        {
            get { return _expansion1String; }
            set { _expansion1String = value; }
        }

        public string Expansion2
        {
            get { return _expansion2String; }
            set { _expansion2String = value; }
        }
    }
}
