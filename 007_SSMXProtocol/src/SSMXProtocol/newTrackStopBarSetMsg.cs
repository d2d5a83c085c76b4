using System;

namespace SSMXProtocol
{
    /// <summary>
    /// New Track Stop Bar Mode sets:<br/>
    /// <list type="number">
    /// <item><term>true</term><description>(Byte val 1), Prevents shared 2-digit detectors from tracking across phase zones</description></item>
    /// <item><term>false</term><description>(Byte val 0), Allows shared 2-digit detectors to track across phase zones (standard legacy mode).</description></item>
    /// </list>
    /// </summary>
    public class NewTrackStopBarSetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public NewTrackStopBarSetMsg()
            : base( Protocol.Z3 )
        {
            this.RequestPacket.Payload.MsgID = 49;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            // A single byte starting at 0, so a new message requests false until the property is
            // set.
            this.RequestPacket.Payload.Data = new byte[1];
        }

        /// <summary>
        /// New Track Stop Bar Mode<br/>
        /// <list type="number">
        /// <item><term>true</term><description>(Byte val 1), Prevents shared 2-digit detectors from tracking across phase zones</description></item>
        /// <item><term>false</term><description>(Byte val 0), Allows shared 2-digit detectors to track across phase zones (standard legacy mode).</description></item>
        /// </list>
        /// </summary>
        public bool NewTrackStopBar
        {
            get
            {
                // If this is not exactly 1 byte, it's an invalid request
                if ( ( this.RequestPacket.Payload == null ) ||
                     ( this.RequestPacket.Payload.Data == null ) ||
                     ( this.RequestPacket.Payload.Data.Length != 1 ) )
                {
                    return false;
                }

                // Any nonzero byte reads as true, matching the get message.
                return this.RequestPacket.Payload.Data[0] != 0;
            }
            set
            {
                // Only 0 or 1 is ever written, following the byte values listed for this mode.
                if ( !value )
                {
                    this.RequestPacket.Payload.Data[0] = 0;
                    return;
                }

                this.RequestPacket.Payload.Data[0] = 1;
            }
        }
    }
}
