using System.Linq;

namespace SSMXProtocol
{
    /// <summary>
    /// This message determines if the sensor is a newer FPAA generation;
    /// it will return 0 for false, and 1 for true.
    /// 65535 when it is not known, or the FPAA is not programmed yet.
    /// </summary>
    public class IsNewFpaaMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public IsNewFpaaMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 51;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Returns true if the FPAA is a new generation FPAA.
        /// </summary>
        public bool NewFpaa
        {
            get 
            {
                // return 1 (true) if the packet data is 1 (new FPAA).
                // otherwise, return false.
                if ( this.ResponsePacket == null || this.ResponsePacket.Payload == null ||
                     this.ResponsePacket.Payload.Data == null || !this.ResponsePacket.Payload.Data.Any() )
                {
                    return false;
                }
                // Only a first byte of exactly 1 gives true. 0, the 65535 answer (first byte 255)
                // and missing or empty data all give false, so false does not tell old from
                // unknown.
                return ( this.ResponsePacket.Payload.Data[0] == 1 );
            }
        }
    }
}
