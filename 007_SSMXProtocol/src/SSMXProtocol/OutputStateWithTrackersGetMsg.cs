/*
 * Builds a Z3 read request (message 98) and decodes its reply into per-channel and per-zone output
 * flags plus a tracker list; it can also fill that same reply buffer from local data. Every member
 * reads or writes ResponsePacket.Payload.Data directly, so the byte layout shared by getters,
 * setters and builders is the real contract: byte 0 is a packet count and byte 1 a channel or
 * tracker count. The constructor flag picks which of two tracker layouts Trackers parses.
 * SetOutput writes the channel/zone packet, while SetTrackers writes only the trackers that fit in
 * the first 244-byte buffer and returns how many it took.
 */
namespace SSMXProtocol
{
	using LorvoRa;
	using System.Collections;

	public class OutputStateWithTrackersGetMsg : SSXMsg
	{
		/// <summary>
		/// Fixed at construction: true makes Trackers parse variable-length records with point
		/// lists, false makes it parse fixed 15-byte location records.
		/// </summary>
		bool _useConstrainedTracks;
		public OutputStateWithTrackersGetMsg( bool useConstrainedTracks ) : base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 098;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.read;
      
            _useConstrainedTracks = useConstrainedTracks;
		}

		public int NumPackets
		{
			get
			{
				// Byte 0 holds the packet count; an absent or empty payload reads as zero packets.
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 1)
				{
					return 0;
				}
				return ResponsePacket.Payload.Data[0];
			}
		}
        
		public bool[] ChannelState
		{
			get
			{
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 3))
				{
					return null;
				}
				// Byte 1 gives the channel count, and bytes from 2 on hold one flag byte per
				// channel. Only a byte equal to 1 counts as on, and flags past the end of the data
				// stay false. Example: data {x, 3, 1, 0, 2} yields {true, false, false}.
				bool[] retList = new bool[ResponsePacket.Payload.Data[1]];
				int offset = 2;
				for (int i = 0; i < retList.Length; i++)
				{
					if (ResponsePacket.Payload.Data.Length > (i + offset) && ResponsePacket.Payload.Data[i + offset] == 1)
					{
						retList[i] = true;
					}
				}
				return retList;
			}
		}
        
		public bool[] ZoneState
		{
			get
			{
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 3))
				{
					return null;
				}
				// The zone block follows the channel block. With n = Data[1] channels, the zone
				// count sits at n + 2 and the zone flags start at n + 3, so for n = 16 the count
				// is byte 18 and flags begin at 19, matching what SetOutput writes.
				if (ResponsePacket.Payload.Data.Length < ResponsePacket.Payload.Data[1] + 3)
				{
					return null;
				}
				bool[] retList = new bool[ResponsePacket.Payload.Data[ResponsePacket.Payload.Data[1] + 2]];
				int offset = ResponsePacket.Payload.Data[1] + 3;
				for (int i = 0; i < retList.Length; i++)
				{
					if (ResponsePacket.Payload.Data.Length > (i + offset) && ResponsePacket.Payload.Data[i + offset] == 1)
					{
						retList[i] = true;
					}
				}
				return retList;
			}
		}
        
		public Tracker[] Trackers
		{
			get
			{
                int numTrackers = 0;
                if ((ResponsePacket.Payload != null) && (ResponsePacket.Payload.Data != null) && (ResponsePacket.Payload.Data.Length >= 2))
                {
				    numTrackers = ResponsePacket.Payload.Data[1];
                }
                // Both layouts take the tracker count from byte 1; with no usable payload it stays
                // 0.
                Tracker[] trackerList = new Tracker[numTrackers];
                
                if (_useConstrainedTracks)
                {
				    // Constrained mode reports short data as null, whereas the other mode reports
				    // it as an empty array.
				    if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				    {
					    return null;
				    }
				    int offset = 0;
				    for (int k = 0; k < numTrackers; k++)
				    {
						// Each record is a point-count byte, four bytes per point (X then Y), a
						// two-byte ID and a lane byte, so it spans 4p + 4 bytes; the check needs
						// the lane byte at 5 + offset + 4p to exist. Example: p = 2 at offset 0
						// puts points at 3..10, the ID at 11..12, the lane at 13, and the next
						// count at 14.
						if (ResponsePacket.Payload.Data.Length < 3 + offset ||
							ResponsePacket.Payload.Data.Length < 6 + offset + ResponsePacket.Payload.Data[2 + offset] * 4)
						{
							return null;
						}
						FPoint[] centerPoints = new FPoint[ResponsePacket.Payload.Data[2 + offset]];
						for (int i = 0; i < centerPoints.Length; i++)
						{
                            double X = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 3 + offset + (i * 4), 2);
							double Y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 5 + offset + (i * 4), 2);
							centerPoints[i] = new FPoint(X, Y);
						}
                        Tracker t = new Tracker(centerPoints.Length);
						t.ID = CreateInt(ResponsePacket.Payload.Data, 3 + offset + (centerPoints.Length*4), 2);
						t.Lane = ResponsePacket.Payload.Data[5 + offset + (centerPoints.Length*4)];
                        t.Points = centerPoints;

						offset += (centerPoints.Length*4+4);
                        trackerList[k] = t;
				    }
                }
                else
                {
				    if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				    {
					    return new Tracker[0];
				    }

                    // Unconstrained records have a fixed 15-byte stride starting at byte 2: X at
                    // +0, Y at +2, ID at +4 and lane at +6. A truncated record discards the whole
                    // list.
                    for (int i=0; i<trackerList.Length; i++)
                    {
                        if (ResponsePacket.Payload.Data.Length < 9 + i * 15)
                        {
                            return new Tracker[0];
                        }
                        trackerList[i] = new Tracker();
                        FPoint location = new FPoint();
                        location.X = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data,2+i*15,2);
                        location.Y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data,4+i*15,2);
                        trackerList[i].Location = location;
                        trackerList[i].ID = CreateInt(ResponsePacket.Payload.Data,6+i*15,2);
                        trackerList[i].Lane = ResponsePacket.Payload.Data[8+i*15];
				    }
                }
                return trackerList;

			}
			set
			{
                // Writes the fixed 15-byte layout that the unconstrained getter reads, with byte 1
                // as the count; byte 0 is left at zero, and the response payload must already
                // exist.
                ResponsePacket.Payload.Data = new byte[value.Length * 15 + 2];
                ResponsePacket.Payload.Data[1] = (byte)value.Length;
                for (int i = 0; i < value.Length; i++)
                {
                    StoreAs10Dot6(ResponsePacket.Payload.Data, 2 + (i * 15), 2, (float)value[i].Location.X);
                    StoreAs10Dot6(ResponsePacket.Payload.Data, 4 + (i * 15), 2, (float)value[i].Location.Y);
                    StoreBytesToBuffer(ResponsePacket.Payload.Data, 6 + (i * 15), 2, value[i].ID);
                    StoreBytesToBuffer(ResponsePacket.Payload.Data, 8 + (i * 15), 1, value[i].Lane);
                }
			}
		}
    
		/// <summary>
		/// Sets the output.
		/// </summary>
		/// <param name="channelZoneOutput">An array of booleans that contains 16 channel and 16 zone outputs.</param>
        /// <param name="trackers"></param>
		public void SetOutput(bool[] channelZoneOutput, ArrayList trackers)
		{
			// Builds the 35-byte channel/zone packet: byte 0 packet count, byte 1 channel count
			// 16, bytes 2..17 channel flags, byte 18 zone count 16, bytes 19..34 zone flags.
			ResponsePacket.Payload.Data = new byte[35];
			int centerPointBytes = 0;
			int bufferSize = 0;
			// Counts how many 244-byte buffers the trackers need by packing records of 4 bytes per
			// point plus 4 greedily in list order; each element must be a FileTracker. Example:
			// records of 100, 100 and 100 bytes fill 200 bytes, then overflow into a second
			// buffer, so bufferSize ends at 2.
			for (int i = 0; i < trackers.Count; i++)
			{
				int numBytes = ((FileTracker)trackers[i]).Points.Length*4;
				numBytes += 4;  // For ID
				if (centerPointBytes+numBytes > 244)
				{
					bufferSize++;
					centerPointBytes = numBytes;
				}
				else
				{
					centerPointBytes += numBytes;
				}
			}
			if (centerPointBytes > 0) bufferSize++;
			// The total includes this packet itself, so the three trackers above give 3.
			ResponsePacket.Payload.Data[0] = (byte)(1+bufferSize);    // bufferSize will be 0 if no centerpoint buffers
			int aciveStateOffset = 2;
			ResponsePacket.Payload.Data[1] = (byte)16;
			ResponsePacket.Payload.Data[18] = (byte)16;
			// Indices 0..15 land at bytes 2..17. From index 16 the extra offset skips the zone
			// count at byte 18, so zone flags land at 19..34 and the array can hold at most 32
			// entries.
			for (int i = 0; i < channelZoneOutput.Length; i++)
			{
				if (i == 16)
				{
					aciveStateOffset++;
				}
				if (channelZoneOutput[i]) ResponsePacket.Payload.Data[i + aciveStateOffset] = 1;
			}
		}
        /// <summary>
        /// Uses the same greedy 244-byte packing as SetOutput, but writes only the first buffer's
        /// trackers into the response and returns how many that is, so the caller can pass the rest
        /// in a later call. Example: records of 100, 100 and 100 bytes give two buffers, with 2
        /// trackers in a first buffer of 200 bytes. Data is then 202 bytes long, byte 0 = 2, byte 1
        /// = 2, and the call returns 2.
        /// </summary>
        public int SetTrackers(ArrayList trackers)
		{
			int centerPointBytes = 0;
			int numTrackers = 0;
			int numBuffersNeeded = 0;
			int bufferSize = 0;  // bytes used due to these trackers only, not ncessarily total
			for (int i = 0; i < trackers.Count; i++)
			{
				int numBytes = ((FileTracker)trackers[i]).Points.Length * 4;
				numBytes += 4;  // For ID

				if (centerPointBytes + numBytes > 244)
				{
					numBuffersNeeded++;
					// Only the first overflow records where the first buffer ends; later overflows
					// just add to the buffer count.
					if (bufferSize == 0) bufferSize = centerPointBytes;
					centerPointBytes = numBytes;
					if (numTrackers == 0) numTrackers = i;
				}
				else
				{
					centerPointBytes += numBytes;
				}
			}
			if (centerPointBytes > 0)
			{
				numBuffersNeeded++;
				if (numTrackers == 0) numTrackers = trackers.Count;
				if (bufferSize == 0) bufferSize = centerPointBytes;
			}
			// An empty list leaves a two-byte payload with zero buffers and zero trackers.
			ResponsePacket.Payload.Data = new byte[bufferSize + 2];
			ResponsePacket.Payload.Data[0] = (byte)numBuffersNeeded; //This is overwritten on final buffer push
			int offset = 0;
			ResponsePacket.Payload.Data[1] = (byte)numTrackers;
			for (int i = 0; i < numTrackers; i++)
			{
				FPoint[] centerPoints = ((FileTracker)trackers[i]).Points;
				// Records use the layout the constrained Trackers getter parses: count byte, 4
				// bytes per point, 2-byte ID, lane byte.
				ResponsePacket.Payload.Data[2 + offset] = (byte)centerPoints.Length;
				for (int j = 0; j < centerPoints.Length; j++)
				{
					StoreAs10Dot6(ResponsePacket.Payload.Data, 3 + offset + (j * 4), 2, centerPoints[j].FX);
					StoreAs10Dot6(ResponsePacket.Payload.Data, 5 + offset + (j * 4), 2, centerPoints[j].FY);

				}
				StoreBytesToBuffer(ResponsePacket.Payload.Data, 3 + offset + centerPoints.Length * 4, 2, ((FileTracker)trackers[i]).ID);
				ResponsePacket.Payload.Data[5 + offset + centerPoints.Length * 4] = (byte)(((FileTracker)trackers[i]).Lane);
				offset += (centerPoints.Length*4+4);
			}
			return numTrackers;
		}
	}
}
