/*
 * Builds a Z2 request with message ID 82 and a four-byte payload whose last byte is 112, then
 * decodes the response payload into three fixed-width text fields. Each property reads its own
 * byte range of the response: module type from bytes 0-31, description from 64-95 and location
 * from 96-111. Each turns every byte into a char and trims NUL characters from both ends. The
 * properties read only the response, so they return empty text until a response with data is
 * present, and a non-null payload must hold at least 112 bytes for all three to read.
 */
using System;

namespace SSMXProtocol
{
    /// <summary>
    /// This message will return the description, location, and moduletype back from the click
    /// </summary>
    public class ClickConfigGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ClickConfigGetMsg()
            : base(Protocol.Z2)
        {
            this.RequestPacket.Payload.MsgID = 82;

            // Set the click to read the name:
            this.RequestPacket.Payload.Data = new byte[4];
            this.RequestPacket.Payload.Data[3] = 112;
        }

        /// <summary>
        /// Type of the module
        /// </summary>
        public string ModuleType
        {
            get
            {
                string retVal = "";

                if (this.ResponsePacket.Payload.Data != null)
                {
                    byte[] data = this.ResponsePacket.Payload.Data;
                    for (int x = 0; x < 32; x++)
                    {
                        // Convert.ToChar maps each byte to the char with the same code, so 0x41
                        // becomes 'A'; no text encoding is applied.
                        retVal += Convert.ToChar(data[x]).ToString();
                    }
                }

                // Only NUL characters are trimmed, so padding spaces remain; bytes 'A','B',0,0
                // give "AB".
                retVal = retVal.Trim(new char[] { '\0' });
                return retVal;
            }
        }

        /// <summary>
        /// Description of the click
        /// </summary>
        public string Description
        {
            get
            {
                string retVal = "";

                if (this.ResponsePacket.Payload.Data != null)
                {
                    byte[] data = this.ResponsePacket.Payload.Data;
                    for (int x = 64; x < 96; x++)
                    {
                        retVal += Convert.ToChar(data[x]).ToString();
                    }
                }

                retVal = retVal.Trim(new char[] { '\0' });
                return retVal;
            }
        }

        /// <summary>
        /// Physical location of this click
        /// </summary>
        public string Location
        {
            get
            {
                string retVal = "";

                if (this.ResponsePacket.Payload.Data != null)
                {
                    byte[] data = this.ResponsePacket.Payload.Data;
                    // Location is 16 bytes wide, half the width of the other fields, and bytes
                    // 32-63 are read by no property here.
                    for (int x = 96; x < 112; x++)
                    {
                        retVal += Convert.ToChar(data[x]).ToString();
                    }
                }

                retVal = retVal.Trim(new char[] { '\0' });
                return retVal;
            }
        }
    }

}
