/*
 * Builds a Z3 read request (message 97) for constrained trackers and converts its reply between
 * bytes and tracker objects in both directions. Every tracker record is a point-count byte, four
 * bytes per point, a two-byte ID and a lane byte, laid end to end after a packet-count byte 0 and
 * a tracker-count byte 1. Trackers and TrackerList decode the same bytes into an array or an
 * ArrayList. The Trackers setter encodes a whole array, and SetTrackers encodes only as many
 * FileTracker records as fit in the first 244-byte buffer.
 */
namespace SSMXProtocol
{
	using LorvoRa;
    using System.Collections;

	public class TrackersGetMsg : SSXMsg
	{
		public TrackersGetMsg(): base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 097;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.read;
		}

		public int NumPackets
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 2)
				{
					return 0;
				}
				// Byte 0 is the packet count; payloads shorter than two bytes count as zero.
				return ResponsePacket.Payload.Data[0];
			}
		}


		public Tracker[] Trackers
		{
			get
			{
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				{
					return new Tracker[0];
				}
				Tracker[] trackerList = new Tracker[ResponsePacket.Payload.Data[1]];
				int offset = 0;
				for (int i = 0; i < trackerList.Length; i++)
				{
					// Needs the lane byte at 5 + offset + 4p; any truncated record discards the
					// whole list rather than returning the trackers already read. Example: with p
					// = 1 at offset 0, the point is bytes 3..6, the ID 7..8, the lane 9, and the
					// next record starts at offset 8.
					if (ResponsePacket.Payload.Data.Length < 3 + offset ||
						ResponsePacket.Payload.Data.Length < 6 + offset + ResponsePacket.Payload.Data[2 + offset] * 4)
					{
						return new Tracker[0];
					}
					FPoint[] centerPoints = new FPoint[ResponsePacket.Payload.Data[2 + offset]];
					for (int j = 0; j < centerPoints.Length; j++)
					{
						// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
						double xVal = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 3 + offset + (j * 4), 2);
						double yVal = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 5 + offset + (j * 4), 2);
						centerPoints[j] = new FPoint(xVal, yVal);
					}
					trackerList[i] = new Tracker(centerPoints.Length);
					trackerList[i].ID = CreateInt(ResponsePacket.Payload.Data, 3 + offset + (centerPoints.Length * 4), 2);
					trackerList[i].Lane = ResponsePacket.Payload.Data[5 + offset + (centerPoints.Length * 4)];
					trackerList[i].Points = centerPoints;

					offset += (centerPoints.Length * 4 + 4);
				}
				return trackerList;

			}
			set
			{
				// Each record needs 1 count byte, 4 bytes per point and 3 for ID and lane, so two
				// trackers with 1 and 3 points need 8 + 16 = 24 bytes plus 2 header bytes.
				int lengthEst = 0;
				for (int i = 0; i < value.Length; i++)
				{
					lengthEst++;    // For number of points
					lengthEst += (value[i].Points.Length * 4); // Two bytes for each X and Y of each point
					lengthEst += 3;   // For lane and ID
				}
				ResponsePacket.Payload.Data = new byte[lengthEst + 2];
				// Byte 0 stays zero here; only SetTrackers writes a buffer count.
				ResponsePacket.Payload.Data[1] = (byte)value.Length;
				int offset = 0;
				for (int i = 0; i < value.Length; i++)
				{
					ResponsePacket.Payload.Data[2 + offset] = (byte)value[i].Points.Length;
					FPoint[] centerPoints = value[i].Points;
					for (int j = 0; j < centerPoints.Length; j++)
					{
						StoreAs10Dot6(ResponsePacket.Payload.Data, 3 + offset + (j * 4), 2, centerPoints[j].FX);
						StoreAs10Dot6(ResponsePacket.Payload.Data, 5 + offset + (j * 4), 2, centerPoints[j].FY);

					}

					StoreBytesToBuffer(ResponsePacket.Payload.Data, 3 + offset + centerPoints.Length * 4, 2, value[i].ID);
					StoreBytesToBuffer(ResponsePacket.Payload.Data, 5 + offset + centerPoints.Length * 4, 1, value[i].Lane);
					offset += (centerPoints.Length * 4 + 4);
				}
			}
		}
		
		public ArrayList TrackerList
		{
			get
			{
				// Same decoding as Trackers, returned as an ArrayList; a truncated record yields
				// an empty list.
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				{
					return new ArrayList();
				}
				ArrayList trackerArrayList = new ArrayList();

				int numTrackers = ResponsePacket.Payload.Data[1];
				int offset = 0;
				for (int i = 0; i < numTrackers; i++)
				{
					if (ResponsePacket.Payload.Data.Length < 3 + offset ||
						ResponsePacket.Payload.Data.Length < 6 + offset + ResponsePacket.Payload.Data[2 + offset] * 4)
					{
						return new ArrayList();
					}
					FPoint[] centerPoints = new FPoint[ResponsePacket.Payload.Data[2 + offset]];
					for (int j = 0; j < centerPoints.Length; j++)
					{
						// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
						float xVal = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 3 + offset + (j * 4), 2);
						float yVal = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 5 + offset + (j * 4), 2);
						centerPoints[j] = new FPoint((double)xVal, (double)yVal);
					}
					Tracker t = new Tracker(centerPoints.Length);
					t.ID = CreateInt(ResponsePacket.Payload.Data, 3 + offset + (centerPoints.Length * 4), 2);
					t.Lane = ResponsePacket.Payload.Data[5 + offset + (centerPoints.Length * 4)];
					t.Points = centerPoints;

					trackerArrayList.Add(t);

					offset += (centerPoints.Length * 4 + 4);
				}
				return trackerArrayList;

			}
		}
		/// <summary>
		/// Puts a list of trackers into the buffer, the list MUST already be in order,
		/// the method only returns the number of trackers placed in the buffer.
		/// </summary>
		/// <param name="trackers"></param>
		public int SetTrackers(ArrayList trackers)
		{
			// Greedily packs records of 4 bytes per point plus 4 into 244-byte buffers to count
			// them, then writes only the first buffer's trackers. Example: records of 150 and 120
			// bytes overflow at the second, so two buffers are counted, Data is 152 bytes, byte 1
			// is 1, and 1 is returned.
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
					// Only the first overflow sets bufferSize and numTrackers; later overflows
					// leave them unchanged.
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
				// If nothing overflowed, every tracker fits in one buffer.
				if (numTrackers == 0) numTrackers = trackers.Count;
				if (bufferSize == 0) bufferSize = centerPointBytes;
			}
			ResponsePacket.Payload.Data = new byte[bufferSize + 2];
			ResponsePacket.Payload.Data[0] = (byte)numBuffersNeeded; //This is overwritten on final buffer push
			int offset = 0;
			ResponsePacket.Payload.Data[1] = (byte)numTrackers;
			for (int i = 0; i < numTrackers; i++)
			{
				FPoint[] centerPoints = ((FileTracker)trackers[i]).Points;
				ResponsePacket.Payload.Data[2 + offset] = (byte)centerPoints.Length;
				for (int j = 0; j < centerPoints.Length; j++)
				{
					// Coordinates come from the point's Point member, narrowed to float.
					StoreAs10Dot6(ResponsePacket.Payload.Data, 3 + offset + (j * 4), 2, (float)centerPoints[j].Point.X);
					StoreAs10Dot6(ResponsePacket.Payload.Data, 5 + offset + (j * 4), 2, (float)centerPoints[j].Point.Y);

				}
				StoreBytesToBuffer(ResponsePacket.Payload.Data, 3 + offset + centerPoints.Length * 4, 2, ((FileTracker)trackers[i]).ID);
				ResponsePacket.Payload.Data[5 + offset + centerPoints.Length * 4] = (byte)((FileTracker)trackers[i]).Lane;
				offset += (centerPoints.Length * 4 + 4);
			}
			return numTrackers;
		}
	}
}
