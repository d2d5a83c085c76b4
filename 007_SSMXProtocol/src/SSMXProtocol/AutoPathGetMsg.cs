/*
 * Reads and writes one lane path through message ID 0x0C, with the sub ID selecting the path
 * number. Both directions share one payload layout. Byte 0 is the lane state and byte 1 the
 * stopbar status. Bytes 2–5 hold stopbar X and Y as two-byte 10.6 values, and byte 6 is the node
 * count. Each node then takes eight bytes: X, Y and width as two-byte 10.6 values, then two
 * attached-path bytes. The get message decodes this layout from the response, while the set
 * message builds it in the request from a Lane and can also decode it back.
 */
using LorvoRa;

namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for AutoPathGetMsg.
	/// </summary>
	public class AutoPathGetMsg : SSXMsg
	{
        public AutoPathGetMsg( int path ) : 
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x0C;
            RequestPacket.Payload.MsgSubID = (byte)path;
            RequestPacket.Payload.Access = AccessType.read;
        }
		
        public Lane Lane 
        { 
            get
            {
                int index = 0;
                Lane lane = new Lane();

                // A payload shorter than five bytes yields a Lane with default fields rather than
                // null, unlike the getter on AutoPathSetMsg, which returns null.
                if( (ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
					|| ( ResponsePacket.Payload.Data.Length < 5 ) ) 
                    return lane; // empty

		        // The lane ID comes from the response's sub ID, not from the data bytes.
		        lane.ID = ResponsePacket.Payload.MsgSubID;
		        lane.State = (Lane.LaneState)ResponsePacket.Payload.Data[index++];
		        lane.StopbarStatus = (Lane.StopbarState)ResponsePacket.Payload.Data[index++];
		        FPoint stopbarLocation;
		        // Skips the stopbar bytes 2–5 for now; they are decoded after the node loop by
		        // resetting index to 2.
		        index += 2;  // stopbar X
                index += 2;  // stopbar Y
		        FPoint location = new FPoint(); 
                // A five- or six-byte payload has no node count byte, so the lane returns with no
                // nodes and no stopbar location.
                if( ResponsePacket.Payload.Data.Length <= index )
                    return lane;
                // The array is sized by the declared count even when the data runs short, so it
                // can hold more slots than there are decoded nodes.
                int count = ResponsePacket.Payload.Data[index++];
                Node[] nodes = new Node[count];
		        for( int i=0; i<count; i++)
		        {
			        nodes[i] = new Node();
					// Continues only if index+7 is a valid position, meaning all eight bytes of
					// this node are present. Otherwise the node just created keeps its default
					// values and any later slots stay null. Example: count 2 with a 15-byte
					// payload decodes node 0 from bytes 7–14, then stops at index 15.
					if( ResponsePacket.Payload.Data.Length <= index+7 )
						break;
					location = new FPoint();
			        location.X = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, index, 2 );
			        index += 2;
			        location.Y = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, index, 2 );
			        index += 2;
			        nodes[i].Location = location;
			        nodes[i].Width = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, index, 2 );
			        index += 2;
			        nodes[i].AttachedPaths[0] = ResponsePacket.Payload.Data[index++];
			        nodes[i].AttachedPaths[1] = ResponsePacket.Payload.Data[index++];
		        }
		        lane.Nodes = nodes;
                stopbarLocation = new FPoint();
		        // Rewinds to byte 2 to decode the stopbar X and Y that were skipped above. This
		        // runs only when the payload reached the node count byte.
		        index = 2;  // stopbar location
		        stopbarLocation.X = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, index, 2 );
		        index += 2;
		        stopbarLocation.Y = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, index, 2 );
		        lane.StopbarLocation = stopbarLocation;
				return lane;
            }
        }
	}

    public class AutoPathSetMsg : SSXMsg
    {
        public AutoPathSetMsg( int path ) :
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x0C;
            RequestPacket.Payload.MsgSubID = (byte)path;
            RequestPacket.Payload.Access = AccessType.write;
        }
        public Lane Lane 
        { 
            get
            {
                // Returns null, not an empty Lane, when the request holds fewer than five data
                // bytes.
                if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
					|| ( RequestPacket.Payload.Data.Length < 5 ) ) 
                    return null;

		        Lane lane = new Lane();

                lane.ID = RequestPacket.Payload.MsgSubID;
                lane.State = (Lane.LaneState)RequestPacket.Payload.Data[0];
		        lane.StopbarStatus = (Lane.StopbarState)RequestPacket.Payload.Data[1];
		        FPoint location = new FPoint(); 
		        FPoint stopbarLocation;
                // Node offsets are computed directly rather than with a running index. Node i
                // starts at 7 + 8*i, so node 1 has X at bytes 15–16, Y at 17–18, width at 19–20
                // and attached paths at 21 and 22.
                int count = RequestPacket.Payload.Data[6];
                Node[] nodes = new Node[count];
                for( int i=0; i<count; i++)
		        {
			        nodes[i] = new Node();
         			location = new FPoint();
			        // The int casts drop the fraction of the decoded coordinates, so 12.5 comes
			        // back as 12. Width keeps its fraction.
			        location.X = (int)CreateFloatFrom10Dot6( RequestPacket.Payload.Data, (7+(i*8)), 2);
			        location.Y = (int)CreateFloatFrom10Dot6( RequestPacket.Payload.Data, (9+(i*8)), 2);
			        nodes[i].Location = location;
			        nodes[i].Width = CreateFloatFrom10Dot6( RequestPacket.Payload.Data, (11+(i*8)), 2);
			        nodes[i].AttachedPaths[0] = RequestPacket.Payload.Data[13+(i*8)];
			        nodes[i].AttachedPaths[1] = RequestPacket.Payload.Data[14+(i*8)];
		        }
		        lane.Nodes = nodes;
		        stopbarLocation = new FPoint();
                stopbarLocation.X = CreateFloatFrom10Dot6( RequestPacket.Payload.Data, 2, 2 );
                stopbarLocation.Y = CreateFloatFrom10Dot6( RequestPacket.Payload.Data, 4, 2 );
                lane.StopbarLocation = stopbarLocation;
		        return lane;
            }
            set
            {
                int i=0;
                // Allocates 7 header bytes plus 8 per node; three nodes give 31 bytes. The value
                // and its Nodes array must be non-null.
                RequestPacket.Payload.Data = new byte[7+value.Nodes.Length*8];

                RequestPacket.Payload.Data[i++] = (byte)value.State;
                RequestPacket.Payload.Data[i++] = (byte)value.StopbarStatus;
                // StoreAs10Dot6 writes two bytes at position i. Its returned array is assigned
                // back to Data before the next write.
                RequestPacket.Payload.Data = StoreAs10Dot6( RequestPacket.Payload.Data, i, 2, (float)value.StopbarLocation.X );
                i+=2;
                RequestPacket.Payload.Data = StoreAs10Dot6( RequestPacket.Payload.Data, i, 2, (float)value.StopbarLocation.Y );
                i+=2;
                // The cast keeps only the low eight bits of the node count, so 256 nodes would be
                // sent as a count of 0 while the buffer still holds all of them.
                RequestPacket.Payload.Data[i++] = (byte)value.Nodes.Length;   
			    for( int j=0; j<value.Nodes.Length; j++)
			    {
                    RequestPacket.Payload.Data = StoreAs10Dot6( RequestPacket.Payload.Data, i, 2, 
                        (float)value.Nodes[j].Location.X );
                    i+=2;
                    RequestPacket.Payload.Data = StoreAs10Dot6( RequestPacket.Payload.Data, i, 2, 
                        (float)value.Nodes[j].Location.Y );
                    i+=2;
                    RequestPacket.Payload.Data = StoreAs10Dot6( RequestPacket.Payload.Data, i, 2, value.Nodes[j].Width );
                    i+=2;
                    RequestPacket.Payload.Data[i++] = (byte)value.Nodes[j].AttachedPaths[0];
                    RequestPacket.Payload.Data[i++] = (byte)value.Nodes[j].AttachedPaths[1];
			    }
            }
        }
    }
}
