/*
 * Reads one saved path through message 11, sending the path number as the sub-ID. It rebuilds a
 * Lane from the reply by walking a byte cursor through a fixed header and then a variable node
 * list. Lane.ID is taken from the reply's sub-ID.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class SavedPathGetMsg:SSXMsg
    {
        public SavedPathGetMsg(int path):base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 11;
            this.RequestPacket.Payload.MsgSubID = (byte)path;
            this.RequestPacket.Payload.Access = AccessType.read;

            // Allows an extra 200 ms for the reply.
            this.AddedTimeout = 200;  // 200 ms
        }

        public Lane Lane
        {
            get
            {
                // Byte 0 is the state, 1 the stopbar status, 2–5 the stopbar X and Y, and 6 the
                // node count, followed by eight bytes per node; two nodes span 7 + 2×8 = 23 bytes.
                int ptr = 0;
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length < 5)
                    return null;
                Lane lane = new Lane();
                lane.ID = this.ResponsePacket.Payload.MsgSubID;
                lane.State = (Lane.LaneState)this.ResponsePacket.Payload.Data[ptr++]; 
                lane.StopbarStatus = (Lane.StopbarState)this.ResponsePacket.Payload.Data[ptr++]; 
                // Skips the stopbar coordinates for now; they are decoded after the node loop.
                ptr += 2; 
                ptr += 2;  
                FPoint location = new FPoint();
                int numNodes = this.ResponsePacket.Payload.Data[ptr++]; 
                Node[] nodes = new Node[numNodes]; 
                for (int i = 0; i < numNodes; i++)
                {
                    nodes[i] = new Node();
                    location = new FPoint();
                    location.X = CreateFloatFrom10Dot6(this.ResponsePacket.Payload.Data, ptr, 2);
                    ptr += 2;
                    location.Y = CreateFloatFrom10Dot6(this.ResponsePacket.Payload.Data, ptr, 2);
                    ptr += 2;
                    nodes[i].Location = location; 
                    nodes[i].Width = CreateFloatFrom10Dot6(this.ResponsePacket.Payload.Data, ptr, 2);
                    ptr += 2;
                    // Each node ends with two attached-path bytes, so the next node begins eight
                    // bytes after this one started.
                    nodes[i].AttachedPaths[0] = this.ResponsePacket.Payload.Data[ptr++]; 
                    nodes[i].AttachedPaths[1] = this.ResponsePacket.Payload.Data[ptr++]; 
                }
                lane.Nodes = nodes;
                FPoint stopbarLoc = new FPoint();
                // Rewinds the cursor to the stopbar X at byte 2, with Y following at byte 4.
                ptr = 2;
                stopbarLoc.X = CreateFloatFrom10Dot6(this.ResponsePacket.Payload.Data, ptr, 2);
                ptr += 2;
                stopbarLoc.Y = CreateFloatFrom10Dot6(this.ResponsePacket.Payload.Data, ptr, 2);  
                lane.StopbarLocation = stopbarLoc;
                return lane;
            }
        }
    } 
}
