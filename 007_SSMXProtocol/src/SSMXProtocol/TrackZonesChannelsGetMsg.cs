/*
 * Parses a Z3 message 102 reply that packs channel and zone bit masks, a constrained tracker
 * block, an unconstrained tracker block and a ghost-track count into one payload. It also turns
 * constrained tracks, given as a center and length along a lane, into point lists. Each block's
 * position depends on the counts before it, so every getter recomputes offsets from byte 8 onward.
 * TransformCenter uses the lane list passed to the constructor and calls DistAlongPathToCartesian
 * to map path distances to coordinates.
 */
namespace SSMXProtocol
{
    using LorvoRa;
    using System.Collections.Generic;

    public class TrackZonesChannelsGetMsg : SSXPacket
    {
        /// <summary>
        /// Read by TransformCenter and DistAlongPathToCartesian; TransformCenter reads its Count
        /// directly, so decoding constrained tracks needs a non-null list.
        /// </summary>
        private List<Lane>	_lanes;
		/// <summary>
		/// Record sizes in bytes for each tracker block; every later block's offset is computed
		/// from them, so they must match the reply layout.
		/// </summary>
		const int numBytesConstrainedTrack = 18;
		const int numBytesUnconstrainedTrack = 13;
		const int numChannels = 16;
		const int numZones = 16;
		const int maxNumConstrainedTracks = 35;
		const int maxNumUnconstrainedTracks = 40;
		const int maxNumGhostTracks = 10;

        public TrackZonesChannelsGetMsg( List<Lane> lanes ) : base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 102;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = AccessType.read;
            _lanes = lanes;
        }

        public int NumPackets
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 2)
                {
                    return 0;
                }
                // Here the packet count comes from the response sub-ID rather than from a data
                // byte.
                return ResponsePacket.Payload.MsgSubID;
            }
        }

		public Tracker[] ConstrainedTrackers
		{
			get
			{
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 9))
				{
					return new Tracker[0];
				}
				// Byte 8 is the constrained count. More than 35, or too little data for count × 18
				// bytes, yields an empty list.
				int offset = 8;
				int numConstrainedTrackers = ResponsePacket.Payload.Data[offset];
				
				if ( numConstrainedTrackers > maxNumConstrainedTracks ||
					 ResponsePacket.Payload.Data.Length < ( offset + 1 + numConstrainedTrackers * numBytesConstrainedTrack ))
				{
                        return new Tracker[0];
				}
				Tracker[] trackerList = new Tracker[ResponsePacket.Payload.Data[offset]];
				offset++;
				// Each 18-byte record is center (2), length (2), a byte whose low nibble is the
				// lane, ID (2), then 11 skipped bytes. Center and length are distances along the
				// lane, not coordinates.
				for (int i = 0; i < trackerList.Length; i++)
				{
					// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
					double center = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, offset, 2);
					offset += 2;
					double length = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, offset, 2);
					offset += 2;
					const int hexF = 0xF;
					int laneId = (int)( ResponsePacket.Payload.Data[offset] & hexF );
					offset++;
					int id = CreateInt( ResponsePacket.Payload.Data, offset ,2);
					offset += 2;

					// Expands the along-lane span into the points that cover it.
					FPoint[] centerPoints = TransformCenter( center, length, laneId );

					trackerList[i] = new Tracker( centerPoints.Length );
           			trackerList[i].Points = centerPoints;
					trackerList[i].Lane = laneId;
					trackerList[i].ID = id;

					offset += 11; // Unused bytes
				}
				return trackerList;
			}
		}

		public Tracker[] UnconstrainedTrackers
		{
			get
			{
				if ( ( ResponsePacket.Payload == null) 
					|| ( ResponsePacket.Payload.Data == null) 
					|| ( ResponsePacket.Payload.Data.Length < 9 ) )
				{
					return new Tracker[0];
				}
				int offset = 8;
				// The unconstrained block starts after the count byte and 18 bytes per constrained
				// record; for example, 2 constrained tracks put the unconstrained count at 8 + 1 +
				// 36 = 45.
				int numConstrainedTrackers = ResponsePacket.Payload.Data[offset];
				offset += 1 + numBytesConstrainedTrack * numConstrainedTrackers;
				if ( ResponsePacket.Payload.Data.Length < ( offset + 1 ) )
				{
                        return new Tracker[0];
				}
				Tracker[] trackerList = new Tracker[ResponsePacket.Payload.Data[offset]];
				offset++;
				
				if ( ResponsePacket.Payload.Data.Length < ( offset + trackerList.Length * numBytesUnconstrainedTrack ))
				{
                        return new Tracker[0];
				}

				// Each 13-byte record is X (2), Y (2), ID (2), a lane byte masked to its low
				// nibble, then 6 skipped bytes.
				for (int i = 0; i < trackerList.Length; i++)
				{
                    trackerList[i] = new Tracker();
                    FPoint location = new FPoint();
                    location.X = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, offset ,2);
					offset += 2;
                    location.Y = CreateFloatFrom10Dot6( ResponsePacket.Payload.Data, offset ,2);
					offset += 2;
                    trackerList[i].Location = location;
                    trackerList[i].ID = CreateInt( ResponsePacket.Payload.Data, offset,2);
					offset += 2;
					const int hexF = 0xF;
                    trackerList[i].Lane = ResponsePacket.Payload.Data[offset] & hexF;
					offset ++;

					offset += 6;  // Unused bytes
				}
                return trackerList;
			}
		}

		public int NumGhostTracks
		{
			get
			{
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 9))
                {
                    return 0;
                }
                int offset = 8;
                int trackersize = ResponsePacket.Payload.Data[offset];
                // Skips both tracker blocks to reach the ghost count; for example, 2 constrained
                // and 3 unconstrained tracks place it at 45 + 1 + 39 = 85.
                offset += 1 + numBytesConstrainedTrack * trackersize;
                if (ResponsePacket.Payload.Data.Length < offset + 1)
                {
                    return 0;
                }
                trackersize = ResponsePacket.Payload.Data[offset];
                offset += 1 + numBytesUnconstrainedTrack * trackersize;
                if (ResponsePacket.Payload.Data.Length < offset + 1)
                {
                    return 0;
                }
                return ResponsePacket.Payload.Data[offset];
			}
		}

        public bool[] ChannelState
        {
            get
            {
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 6))
				{
					return null;
				}
				// Bytes 4 and 5 form a 16-bit mask read high bit first: bit 7 of byte 4 is channel
				// 15 and bit 0 of byte 5 is channel 0. Example: 0x80, 0x01 set channels 15 and 0.
				bool[] retList = new bool[numChannels];
				int offset = 1;
				int currBytePos = 4;
				int i = numChannels - 1;
				while (i >= 0)
				{
					for (int j = 7; j >= 0; j--)
					{
						if ((ResponsePacket.Payload.Data[currBytePos] & (offset << j)) != 0)
						{
							retList[i] = true;
						}
						i--;
					}
					currBytePos++;
				}
				return retList;
            }		
		}

        public bool[] ZoneState
        {
			get
			{
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 8))
				{
					return null;
				}
				// Same bit order as ChannelState, using bytes 6 and 7 for zones 15 down to 0.
				bool[] retList = new bool[numZones];
				int offset = 1;
				int currBytePos = 6;
				int i = numZones - 1;
				while (i >= 0)
				{
					for (int j = 7; j >= 0; j--)
					{
						if ((ResponsePacket.Payload.Data[currBytePos] & (offset << j)) != 0)
						{
							retList[i] = true;
						}
						i--;
					}
					currBytePos++;
				}
				return retList;
			}
        }

        /// <summary>
        /// Returns the start point, every lane node lying between start and stop, and the stop
        /// point. Example: with segments of 10 each, the span 5..25 gives P(5), node 1 (at 10),
        /// node 2 (at 20), P(25).
        /// </summary>
        public FPoint[] TransformCenter(double center, double length, int laneId)
        {
            int k;
            int laneIdx;
            List<FPoint> points = new List<FPoint>();
            double startLocation = center - length*0.5;
            double stopLocation = center + length*0.5;

			// See if the zone input can be found in the lane list (fixed lane id's starting at 1)
			for ( k = 0; k < _lanes.Count; k++)
			{
				// The first lane with a matching ID wins; otherwise the value is treated as a list
				// index.
				if (_lanes[k].ID == laneId)
				{
					break;
				}
			}
			// The id matched one of the lane numbers
			if ( k < _lanes.Count )
			{
				laneIdx = k;
			}
			// Perhaps they used an index (0..numLanes-1)
			else
			{
				laneIdx = laneId;
			}
			points.Add ( DistAlongPathToCartesian( startLocation, laneIdx ) );
			// For an index outside the lane list, only the two end points are returned, both
			// default points from DistAlongPathToCartesian.
			if ( laneIdx < 0 || laneIdx >= _lanes.Count )
			{
				points.Add( DistAlongPathToCartesian( stopLocation, laneIdx ) );
				return points.ToArray();
			}
			// A start at or below zero is moved to 0.01 for the node walk only; the start point
			// was already added above.
			if ( startLocation*0.5 <= 0 )
			{
				startLocation = 0.001 * 10;
			}
			double totalLen = 0.0;
            int i = 0;
			// Advances to the first node whose cumulative distance reaches the start, so nodes
			// before the span are skipped.
			for (; totalLen < startLocation && i < _lanes[laneIdx].NodeCount-1 ; i++)
			{
				totalLen += _lanes[laneIdx].SegmentLength[i];
				
			}
			// Adds nodes while their cumulative distance stays within the stop, advancing the
			// distance after each added node.
			for (; totalLen <= stopLocation && i < _lanes[laneIdx].NodeCount-1; totalLen += _lanes[laneIdx].SegmentLength[i++])
			{
				points.Add(_lanes[laneIdx].Nodes[i].Location);				
			}
			points.Add( DistAlongPathToCartesian( stopLocation, laneIdx ) );

			return points.ToArray();
        }

		/// <summary>
		/// Maps a distance along a lane to coordinates by linear interpolation on the segment that
		/// contains it. Example: for nodes (0,0), (10,0), (10,10) with segments of 10 and 10 and
		/// distance 15, the walk stops at total 20 with node index 2. The segment begins at 10 and
		/// the fraction is 0.5, giving (10, 5).
		/// </summary>
		public FPoint DistAlongPathToCartesian( double distAlongPath, int laneIdx )
		{
			FPoint pt = new FPoint();
			
			// No lanes, an index past the list, or a lane without nodes gives a default FPoint.
			if ( _lanes == null 
			     || laneIdx >= _lanes.Count 
			     || _lanes[laneIdx].NodeCount == 0 )
			{
				return pt;
			}
			
			if ( distAlongPath <= 0 )
			{
				pt = _lanes[laneIdx].Nodes[0].Location;
				return pt;
			}

            double totalDist;
            int nodeIdx = 0;
		    for (totalDist = 0.0;
		         totalDist < distAlongPath && nodeIdx < _lanes[laneIdx].NodeCount-1;
		         totalDist += _lanes[laneIdx].SegmentLength[nodeIdx++])
		    {
			    // Do nothing here
		    }
			// Distances beyond the lane's total length clamp to the last node.
			if ( totalDist < distAlongPath )
			{
				pt = _lanes[laneIdx].Nodes[_lanes[laneIdx].NodeCount-1].Location;
				return pt;
			}
			
			double distBetweenNodes = totalDist - _lanes[laneIdx].SegmentLength[nodeIdx-1];
			distBetweenNodes = distAlongPath - distBetweenNodes;
			distBetweenNodes /= _lanes[laneIdx].SegmentLength[nodeIdx-1];
			
			FPoint delta = new FPoint();
			
			delta.X = _lanes[laneIdx].Nodes[nodeIdx].Location.X - _lanes[laneIdx].Nodes[nodeIdx-1].Location.X;
			delta.Y = _lanes[laneIdx].Nodes[nodeIdx].Location.Y - _lanes[laneIdx].Nodes[nodeIdx-1].Location.Y;
			
			pt.X = _lanes[laneIdx].Nodes[nodeIdx-1].Location.X + distBetweenNodes * (delta.X);
			pt.Y = _lanes[laneIdx].Nodes[nodeIdx-1].Location.Y + distBetweenNodes * (delta.Y);

			return pt;
		}


    }

}
