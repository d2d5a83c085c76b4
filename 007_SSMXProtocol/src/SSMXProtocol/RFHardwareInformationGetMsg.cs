/*
 * Requests message 32 and slices the reply's data into RF hardware fields at fixed offsets: bytes
 * 0–3 hold a build date, 4–33 a serial number, and 34–63 and 64–93 two further strings. Each
 * property first checks that the reply is long enough for its slice and otherwise returns an empty
 * or placeholder value. Both date properties render the date bytes as two hex digits per byte
 * through ToHexString, while the strings come from the inherited CreateString.
 */
using System;
using LorvoRa;

namespace SSMXProtocol
{
    public class RFHardwareInformationGetMsg:SSXMsg
    {
        public RFHardwareInformationGetMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 32;
            this.RequestPacket.Payload.MsgSubID = 0xff;
            this.RequestPacket.Payload.Access = AccessType.read;
            
        }

        public VersionInfoStruct RFVersionBuildDate
        {
            get
            {
                // The date bytes hold their digits as hex nibbles, so the hex text is parsed as
                // decimal: bytes 0x12 0x34 give "1234" and then 1234. A nibble from A to F makes
                // Convert.ToInt32 throw; the empty catch then returns retVal with whatever fields
                // were already set, for example year filled in but month and day as constructed.
                VersionInfoStruct retVal = new VersionInfoStruct();
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 7)
                {
                    try
                    {
                        string yearStr;
                        string monthStr;
                        string dayStr;
                        yearStr = ToHexString(this.ResponsePacket.Payload.Data, 0, 2);
                        monthStr = ToHexString(this.ResponsePacket.Payload.Data, 2, 1);
                        dayStr = ToHexString(this.ResponsePacket.Payload.Data, 3, 1);
                        retVal.year = Convert.ToInt32(yearStr);
                        retVal.month = Convert.ToInt32(monthStr);
                        retVal.day = Convert.ToInt32(dayStr);
                    }
                    catch { }
                }
                return retVal;
            }
        }

        public string RFBuildDate
        {
            get
            {
                // Formats the four date bytes as year-month-day text, so 0x12 0x34 0x05 0x06
                // becomes "1234-05-06"; a null or shorter data array gives "N/A".
                string retVal = "";
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 4)
                {
                    retVal = ToHexString(this.ResponsePacket.Payload.Data, 0, 2);
                    retVal += "-";
                    retVal +=  ToHexString(this.ResponsePacket.Payload.Data, 2, 1);
                    retVal += "-";
                    retVal += ToHexString(this.ResponsePacket.Payload.Data, 3, 1);
                }
                else
                    retVal = "N/A";
                return retVal;
            }
        }

        static char[] hexDigits = { 
       '0', '1', '2', '3', '4', '5', '6', '7',
       '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

        /// <summary>
        /// Appends each byte's two uppercase hex digits in order, so count bytes yield 2×count
        /// characters.
        /// </summary>
        private static string ToHexString(byte[] bytes, int offset, int count)
        {
            string hexString = "";
            for (int i = 0; i < count; i++)
            {
                hexString += String.Format("{0:X2}", bytes[i + offset]);
            }
            return hexString;
        }  
      
       
        public string RFSerialNumber
        {
            get
            {
                string retVal = "";
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 34)
                {
                    retVal = CreateString(this.ResponsePacket.Payload.Data, 4, 30);
                }
                return retVal;
            }
        }

        public string RFExpansionStr1
        {
            get
            {
                string retVal = "";
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 64)
                {
                    retVal = CreateString(this.ResponsePacket.Payload.Data, 34, 30);
                }
                return retVal;
            }
        }

        public string RFExpansionStr2
        {
            get
            {
                string retVal = "";
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 94)
                {
                    retVal = CreateString(this.ResponsePacket.Payload.Data, 64, 30);
                }
                return retVal;
            }
        }
    }

}
