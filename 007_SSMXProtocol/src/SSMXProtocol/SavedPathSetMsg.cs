/*
 * Builds a write for message 11 that stores a Lane under the path number given as the sub-ID, with
 * four extra seconds on the reply timeout. The Lane setter serializes the lane into the request
 * payload and sets the header's payload size to match. The getter decodes that same payload back
 * at fixed offsets, in the read message's layout. Coordinates and widths go out through
 * StoreAs10Dot6 and come back through CreateFloatFrom10Dot6.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class SavedPathSetMsg:SSXMsg
    {
        public SavedPathSetMsg(int path):base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 11;
            this.RequestPacket.Payload.MsgSubID  = (byte)path;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.AddedTimeout = this.AddedTimeout + 4000;  // 4 s
        }

        public Lane Lane
        {
            get
            {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length < 5)
                    return null;
                Lane lane = new Lane();
                 lane.ID = this.RequestPacket.Payload.MsgSubID;
                 lane.State = (Lane.LaneState)this.RequestPacket.Payload.Data[0];
                 lane.StopbarStatus = (Lane.StopbarState)this.RequestPacket.Payload.Data[1];

                FPoint location = new FPoint();
                // Node i starts at byte 7 + 8i, with X at +0, Y at +2, width at +4 and the
                // attached paths at +6 and +7, so node 1's X sits at byte 15.
                int numNodes = this.RequestPacket.Payload.Data[6]; 
                Node[] nodes = new Node[numNodes]; 
                for (int i = 0; i < numNodes; i++)
                {
                    nodes[i] = new Node();
                    location = new FPoint();
                    location.X = CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 7 + i * 8, 2);
                    location.Y = CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 9 + i * 8, 2);
                    nodes[i].Location = location; 
                    nodes[i].Width = CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 11 + i * 8, 2);
                    nodes[i].AttachedPaths[0] = this.RequestPacket.Payload.Data[13 + i * 8];
                    nodes[i].AttachedPaths[1] = this.RequestPacket.Payload.Data[14 + i * 8];  
                }
                 lane.Nodes = nodes;
                FPoint stopbarLoc = new FPoint();
                stopbarLoc.X = CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 2, 2);
                stopbarLoc.Y = CreateFloatFrom10Dot6(this.RequestPacket.Payload.Data, 4, 2);
                lane.StopbarLocation = stopbarLoc;
                return lane;
            }
            set
            {
                int ptr = 0;
                // Sizes the data as a 7-byte header plus eight bytes per node and sets PayloadSz
                // three bytes larger, so two nodes give 23 data bytes and a size of 26. The byte
                // casts fit up to 30 nodes (10 + 8×30 = 250); value, its Nodes and each node's two
                // AttachedPaths entries must be present.
                this.RequestPacket.Payload.Data = new byte[7 + value.Nodes.Length * 8];
                this.RequestPacket.Header.PayloadSz = (byte)(10 + value.Nodes.Length * 8);  
                this.RequestPacket.Payload.Data[ptr++] = (byte)value.State;
                this.RequestPacket.Payload.Data[ptr++] = (byte)value.StopbarStatus;           

                // StoreAs10Dot6 returns the buffer, which is assigned back each time, so Data must
                // remain the array sized above.
                this.RequestPacket.Payload.Data = StoreAs10Dot6(this.RequestPacket.Payload.Data, ptr, 2, value.StopbarLocation.X);
                ptr += 2;
                this.RequestPacket.Payload.Data = StoreAs10Dot6(this.RequestPacket.Payload.Data, ptr, 2, value.StopbarLocation.Y);
                ptr += 2;

                this.RequestPacket.Payload.Data[ptr++] = (byte)value.Nodes.Length;  
                for (int i = 0; i < value.Nodes.Length; i++)
                {
                    this.RequestPacket.Payload.Data = StoreAs10Dot6(this.RequestPacket.Payload.Data, ptr, 2, value.Nodes[i].Location.X);
                    ptr += 2;
                    this.RequestPacket.Payload.Data = StoreAs10Dot6(this.RequestPacket.Payload.Data, ptr, 2, value.Nodes[i].Location.Y);
                    ptr += 2;
                    this.RequestPacket.Payload.Data = StoreAs10Dot6(this.RequestPacket.Payload.Data, ptr, 2, value.Nodes[i].Width);    
                    ptr += 2;
                    this.RequestPacket.Payload.Data[ptr++] = (byte)value.Nodes[i].AttachedPaths[0]; 
                    this.RequestPacket.Payload.Data[ptr++] = (byte)value.Nodes[i].AttachedPaths[1];     
                }
            }
        }
    } 
}
