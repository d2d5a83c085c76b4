using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This class gets version information.
    /// </summary>
    public class VersionInformationGetMsg : SSXMsg
    {
        /// <summary>
        /// Constructor set subtype and access type.
        /// </summary>
        public VersionInformationGetMsg()
            : base(Protocol.Z3)
        {
            // Reply layout: bytes 0-2 are the sensor version, 3-6 the DSP date, 7-10 the algorithm
            // date, 11-14 the FPGA date and 15-18 the FPAA date. Bytes 19-21 hold the DSP time.
            // Each byte is shown as its two hex digits.
            RequestPacket.Payload.MsgID = 1;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Returns sensor version in the form V#.#.# (example: V1.1.0).
        /// </summary>
        public string SensorVersion
        {
            get
            {
                // Each of the three version bytes is printed as two hex digits, so 0x23 0x16 0x01
                // gives "V23.16.01".
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 3)
                    return "V" + ToHexString(ResponsePacket.Payload.Data, 0, 1) + "." + ToHexString(ResponsePacket.Payload.Data, 1, 1) + "." + ToHexString(ResponsePacket.Payload.Data, 2, 1);
                return "N/A";
            }
        }

        /// <summary>
        /// Returns DSP Date in the form of YYYY-MM-DD. (example: 2010-02-28).
        /// </summary>
        public string DSPCodeRev
        {
            get
            {
                string date = "";
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 7)
                {
                    // The year takes two bytes and the month and day take one each: 0x20 0x10 0x02
                    // 0x28 gives "2010-02-28".
                    date += ToHexString(ResponsePacket.Payload.Data, 3, 2);
                    date += "-";
                    date += ToHexString(ResponsePacket.Payload.Data, 5, 1);
                    date += "-";
                    date += ToHexString(ResponsePacket.Payload.Data, 6, 1);
                }
                else
                    date = "N/A";
                return date;
            }
        }

        /// <summary>
        /// Returns algorithm revision
        /// </summary>
        public string AlgorithmRev
        {
            get
            {
                string version = "";
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 12)
                   {
                        // The algorithm date sits at bytes 7-10, with a two-byte year followed by
                        // month and day.
                        version += ToHexString(ResponsePacket.Payload.Data, 7, 2);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 9, 1);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 10, 1);
                    }
                    else
                        version = "N/A";

                return version;
            }
        }

        /// <summary>
        /// Returns FPGA Version
        /// </summary>
        public string FPGAVersion
        {
            get
            {
                string version = "";
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 16)
                    {
                        // The FPGA date sits at bytes 11-14, in the same year, month, day layout.
                        version +=  ToHexString(ResponsePacket.Payload.Data, 11, 2);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 13, 1);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 14, 1);
                    }
                    else
                        version = "N/A";

                return version;
            }
        }

        /// <summary>
        /// Returns FPAA Version
        /// </summary>
        public string FPAAVersion
        {
            get
            {
                string version = "";
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 19)
                    {
                        // The FPAA date sits at bytes 15-18, in the same year, month, day layout.
                        version += ToHexString(ResponsePacket.Payload.Data, 15, 2);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 17, 1);
                        version += "-";
                        version += ToHexString(ResponsePacket.Payload.Data, 18, 1);
                    }
                    else
                        version = "N/A";

                return version;
            }
        }
        
        /// <summary>
        /// Returns the major version number as an int, read from the hex digits of the byte (so V23.16.1 is sent as 0x23 0x16 0x01)
        /// </summary>
        public int Major
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 1)
                    return Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 0, 1));
                return -1;
            }
        }

        /// <summary>
        /// Returns the minor version number as an int, read from the hex digits of the byte (so V23.16.1 is sent as 0x23 0x16 0x01)
        /// </summary>
        public int Minor
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 2)
                    return Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 1, 1));
                return -1;
            }
        }

        /// <summary>
        /// Returns the build number as an int, read from the hex digits of the byte (so V23.16.1 is sent as 0x23 0x16 0x01)
        /// </summary>
        public int Build
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 3)
                    return Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 2, 1));
                return -1;
            }

        }

        /// <summary>
        /// Returns DSP Date in the form of DateTime structure
        /// </summary>
        public DateTime DSPVersionCodeRev
        {
            get
            {
                // The default DateTime is DateTime.MinValue. It is returned when there are fewer
                // than 7 bytes or when parsing fails.
                DateTime dspCodeRev = new DateTime(); ;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 7)
                {
                    try
                    {
                        // The year is read from two bytes: 0x20 0x10 gives "2010", which parses to
                        // 2010.
                        int year = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 3, 2)); //two digits
                        int month = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 5, 1));
                        int day = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 6, 1));
                        int hours = 0;
                        int min = 0;
                        int sec = 0;
                        // The time of day is read only when the reply is at least 22 bytes long;
                        // otherwise it stays at midnight.
                        if (ResponsePacket.Payload.Data.Length >= 22)
                        {
                            hours = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 19, 1));
                            min = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 20, 1));
                            sec = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 21, 1));
                            sec = SSXDriver.SSMDspCodeVersion.Second;
                        }

                        // The DateTime constructor throws for out-of-range parts such as month 0.
                        // That exception is caught below, along with FormatException from the
                        // digit parsing.
                        dspCodeRev = new DateTime(year, month, day, hours, min, sec);
                    }
                    catch (Exception e) { } //ignore, because you will just return a datetime with 0's
                }
                return dspCodeRev;
            }
        }

        /// <summary>
        /// Returns Algorithm Date in the form of VersionInfoStruct structure
        /// </summary>
        public VersionInfoStruct AlgorithmVersionRev
        {
            get
            {
                // The fields are filled in order, so a failure part way leaves the earlier fields
                // set. For example, a bad day byte keeps the year and month already parsed.
                VersionInfoStruct version = new VersionInfoStruct();
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 12)
                {
                    try
                    {
                        version.year = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 7, 2)); //two digits
                        version.month = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 9, 1));
                        version.day = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 10, 1));
                    }
                    catch (Exception e) { } //ignore, because you will just return a version with 0's
                }
                return version;
            }
        }

        /// <summary>
        /// Returns FPGA Version in the form of VersionInfoStruct structure
        /// </summary>
        public VersionInfoStruct FPGAVer
        {
            get
            {
                VersionInfoStruct version = new VersionInfoStruct();
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 16)
                {
                    try
                    {
                        version.year = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 11, 2)); //two digits
                        version.month = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 13, 1));
                        version.day = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 14, 1));
                    }
                    catch (Exception e) { } //ignore, because you will just return a version with 0's
                }
                return version;
            }
        }

        /// <summary>
        /// Returns FPAA Version in the form of VersionInfoStruct structure
        /// </summary>
        public VersionInfoStruct FPAAVer
        {
            get
            {
                VersionInfoStruct version = new VersionInfoStruct();
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 19)
                {
                    try
                    {
                        version.year = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 15, 2)); //two digits
                        version.month = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 17, 1));
                        version.day = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 18, 1));
                    }
                    catch (Exception e) { } //ignore, because you will just return a version with 0's
                }
                return version;
            }
        }
        
        private static char[] hexDigits = { 
                       '0', '1', '2', '3', '4', '5', '6', '7',
                       '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};
        private static string ToHexString(byte[] bytes, int offset, int count)
        {
            string version = "";
            for (int i = 0; i < count; i++)
            {
                // Each byte becomes two uppercase hex digits, concatenated in order: 0x20 0x10
                // gives "2010".
                version += string.Format("{0:X2}", bytes[i+offset]);
            }
            return version;
        }
    }
}
