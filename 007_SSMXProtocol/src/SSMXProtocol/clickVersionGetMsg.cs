using System;

namespace SSMXProtocol
{
    /// <summary>
    /// Use this message to return the version string back from the click.
    /// </summary>
    public class ClickVersionGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ClickVersionGetMsg() : base( Protocol.Z2 )
        {
            this.RequestPacket.Payload.MsgID = 4;
        }

        /// <summary>
        /// Gets the string associated with the version from the click.
        /// </summary>
        public string Version
        {
            get
            {
                byte[] data = this.ResponsePacket.Payload.Data;

                // skip the first byte:
                string retVal = "";

                // The loop starts at index 1, so the first reply byte is dropped. Every later byte
                // maps to one char by code value. Data must be non-null, and a one-byte reply
                // gives "".
                for ( int x = 1; x < data.Length; x++ )
                {
                    retVal += Convert.ToChar( data[x] ).ToString();
                }

                return retVal;
            }
        }
    }

}
