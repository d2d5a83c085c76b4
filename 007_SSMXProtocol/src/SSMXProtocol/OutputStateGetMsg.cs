/*
 * Builds a read request for protocol Z3 with message ID 99 and sub-ID 0xff, then decodes the reply
 * payload into two flag arrays. Both getters return null unless the reply's Data holds exactly 34
 * bytes.
 */
namespace SSMXProtocol
{
    /// <summary>
    /// This message requsts the current state of the zeon loop
    /// outputs
    /// </summary>
    public class OutputStateGetMsg : SSXMsg
    {
        public OutputStateGetMsg()
            :
            base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 99;
            RequestPacket.Payload.MsgSubID = (byte)0xff;
            RequestPacket.Payload.Access = AccessType.read;
        }

        public bool[] ChannelState
        {
            get 
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data==null || ResponsePacket.Payload.Data.Length != 34)
                {
                    return null;
                }

                // Data[0] gives the channel count, and the channel flags follow from index 1. A
                // byte counts as set only when it equals 1.
                bool[] output = new bool[(int)ResponsePacket.Payload.Data[0]];

                int outputLoc = 1;

                for (int count = 0; count < output.Length; count++)
                {
                    if (ResponsePacket.Payload.Data[count + outputLoc]==1)
                    {
                        output[count] = true;
                    }
                }

                return output;
            }
        }

        public bool[] ZoneState
        {
            get 
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length != 34)
                {
                    return null;
                }

                int numLanes = (int)ResponsePacket.Payload.Data[0];

                // The zone section starts right after the channel flags. For example, with
                // Data[0]=16, Data[17] holds the zone count and the zone flags begin at index 18,
                // so 16 zones fill indexes 18 to 33, the last of the 34 bytes.
                bool[] output = new bool[(int)ResponsePacket.Payload.Data[numLanes+1]];

                int outputLoc = numLanes + 2;

                for (int count = 0; count < output.Length; count++)
                {
                    if (ResponsePacket.Payload.Data[count + outputLoc] == 1)
                    {
                        output[count] = true;
                    }
                }

                return output;
            }
        }
    }
}
