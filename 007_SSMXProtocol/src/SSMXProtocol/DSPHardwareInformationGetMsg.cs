using System;

namespace SSMXProtocol
{
    /// <summary>
    /// Obtains the dsp version from date sensor or two 
    /// click card.
    /// </summary>
    public class DSPHardwareInformationGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DSPHardwareInformationGetMsg()
            : base(Protocol.Z3)
        {
            // The reply is read by fixed byte offsets: build date 0-3, serial number 4-33, first
            // expansion string 34-63, generation flag 64, and second expansion string 65-93.
            this.RequestPacket.Payload.MsgID = 31;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Build date that came from the get message, in the form YYYY-MM-DD,
        /// or "N/A" when the response is too short.
        /// </summary>
        public string DSPBuildDate
        {
            get
            {
                // The result is "N/A" only when the data is missing or shorter than 4 bytes. The
                // other string fields return "" in that case.
                string bdate = "";
                // copy the build date:
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 4)
                {
                    // The date bytes are shown as their hex digits, not converted as numbers. For
                    // example, bytes 0x12 0x34 0x05 0x06 print as "1234-05-06".
                    bdate += ToHexString(ResponsePacket.Payload.Data, 0, 2);
                    bdate += "-";
                    bdate += ToHexString(ResponsePacket.Payload.Data, 2, 1);
                    bdate += "-";
                    bdate += ToHexString(ResponsePacket.Payload.Data, 3, 1);
                }
                else
                {
                    bdate = "N/A";
                }
                return bdate;
            }
        }

        /// <summary>
        /// Gets the serial number of the dsp. This byte array may contain non-Unicode or non-ASCII characters.
        /// If so, the return value will be NULL. The return string will be trimmed of white-space. DSP serial
        /// number is a maximum of 30 characters.
        /// </summary>
        public string DSPSerialNumber
        {
            get
            {
                string retVal = "";
                // copy the serial number:
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 34)
                {
                    // The 34-byte minimum is the end of this field: offset 4 plus 30 bytes.
                    retVal = CreateString(ResponsePacket.Payload.Data, 4, 30);
                }

                return retVal;
            }
        }

        /// <summary>
        /// This is a user-defined string that can store text-based information about the loaded FPAA firmware. 
        /// Typically, this field will store the filename of the firmware package that was loaded. This byte 
        /// array may contain non-Unicode or non-ASCII characters. If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 30 characters.
        /// </summary>
        public string DSPExpansionStr1
        {
            get
            {
                string retVal = "";
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 64)
                {
                    // The 64-byte minimum is offset 34 plus 30 bytes.
                    retVal = CreateString(ResponsePacket.Payload.Data, 34, 30);
                }
                return retVal;
            }
        }

        /// <summary>
        /// Returns true if the FPAA is a newer generation
        /// </summary>
        public bool NewFpaa
        {
            get
            {
                bool retVal = false;
                // read the FPAA generation flag:
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 65)
                {
                    // Any nonzero byte at offset 64 reads as true, not just 1.
                    retVal = ResponsePacket.Payload.Data[64] != 0;
                }

                return retVal;
            }
        }

        /// <summary>
        /// This is a user-defined string that can store text-based information about the loaded FPAA firmware.
        /// Typically, this field will store the version firmware package that was loaded.This byte
        /// array may contain non-Unicode or non-ASCII characters.If so, the return value will be NULL.
        /// The return string will be trimmed of white-space. This field's maximum is a maximum of 29 characters.
        /// </summary>
        public string DSPExpansionStr2
        {
            get
            {
                string retVal = "";
                // copy the fpaa version:
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 94)
                {
                    // The 94-byte minimum is offset 65 plus 29 bytes.
                    retVal = CreateString(ResponsePacket.Payload.Data, 65, 29);
                }
                return retVal;

            }
        }

        /// <summary>
        /// Build date that came from the get message, split into year, month and day.
        /// </summary>
        public VersionInfoStruct DSPVersionBuildDate
        {
            get
            {
                VersionInfoStruct vi = new VersionInfoStruct();
                // copy the build date:
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 7)
                {
                    // At least 7 bytes are required here. With less data, vi keeps its default
                    // year, month and day.
                    try
                    {
                        // The hex text is parsed back as decimal, so 0x12 0x34 gives year 1234 and
                        // 0x05 gives month 5. A byte holding a digit above 9, such as 0x1A, makes
                        // Convert.ToInt32 throw. The empty catch then keeps whatever fields were
                        // already set.
                        vi.year = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 0, 2));
                        vi.month = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 2, 1));
                        vi.day = Convert.ToInt32(ToHexString(ResponsePacket.Payload.Data, 3, 1));
                    }
                    catch
                    {
                    }
                }
                return vi;
            }
        }

        private static char[] hexDigits = {
        				      '0', '1', '2', '3', '4', '5', '6', '7',
        				      '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
        				   };

        /// <summary>
        /// Makes a hex string from an arbitrarily long set of raw bytes.
        /// </summary>
        /// <param name="bytes">The raw bytes to convert</param>
        /// <param name="offset">The index of the first raw byte to be converted</param>
        /// <param name="count">The number of raw bytes to convert</param>
        /// <returns>
        /// A <c>string</c> representing the specified region of bytes converted into group of characters, where
        /// each pair is a single byte in hexadecimal format.
        /// </returns>
        private static string ToHexString(byte[] bytes, int offset, int count)
        {
            string result = "";
            for (int i = 0; i < count; i++)
            {
                // Each byte yields exactly two uppercase digits, so count bytes give 2 * count
                // characters. Bytes offset through offset + count - 1 must exist.
                result += string.Format("{0:X2}", bytes[i + offset]);
            }
            return result;
        }
    }
}
