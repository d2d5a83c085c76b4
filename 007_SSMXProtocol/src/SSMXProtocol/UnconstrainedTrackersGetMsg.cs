/*
 * Builds a Z3 read request (message 96) for unconstrained trackers and converts its reply between
 * bytes and tracker objects. After the packet-count byte 0 and the tracker-count byte 1, each
 * tracker takes 7 bytes: X and Y as two bytes each, a two-byte ID and a lane byte.
 */
namespace SSMXProtocol
{
    using LorvoRa;
    using System.Collections;
    using System;

	public class UnconstrainedTrackersGetMsg : SSXMsg
	{
		bool _supportsUnconstrainedTracks;
		public UnconstrainedTrackersGetMsg( DateTime dspVersion ) : base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 096;
			RequestPacket.Payload.MsgSubID = 0xFF;
			RequestPacket.Payload.Access = AccessType.read;
			_supportsUnconstrainedTracks = false;
		}

		public int NumPackets
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 2)
				{
					return 0;
				}
				return ResponsePacket.Payload.Data[0];
			}
		}
 
		public Tracker[] Trackers
		{
			get
			{
				const int numBytesPerTracker = 7;
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				{
					return new Tracker[0];
				}
				Tracker[] trackerList = new Tracker[ResponsePacket.Payload.Data[1]];

				for (int i = 0; i < trackerList.Length; i++)
				{
					// Record i starts at 2 + 7i; this check requires 8 + 7i bytes, enough for X, Y
					// and ID, and this getter leaves Lane unset. Example: tracker 1 has X at 9, Y
					// at 11 and ID at 13.
					if (ResponsePacket.Payload.Data.Length < 8 + i * numBytesPerTracker)
					{
						return new Tracker[0];
					}
					trackerList[i] = new Tracker();

					// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
					FPoint location = new FPoint();
					location.X = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 2+i*numBytesPerTracker ,2);
					location.Y = CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 4+i*numBytesPerTracker ,2);
					trackerList[i].Location = location;
					trackerList[i].ID = CreateInt(ResponsePacket.Payload.Data, 6+i*numBytesPerTracker ,2);
				}
				return trackerList;
			}
			set
			{
				const int numBytesPerTracker=7;
				// The lane of record i goes to 8 + 7i, the last byte of that record, so n trackers
				// need 7n + 2 bytes; byte 0 stays zero.
				ResponsePacket.Payload.Data = new byte[ value.Length*numBytesPerTracker+2 ];
				ResponsePacket.Payload.Data[1] = (byte)value.Length;
				for (int i = 0; i < value.Length; i++)
				{
					// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
					StoreAs10Dot6(ResponsePacket.Payload.Data, 2+i*numBytesPerTracker, 2, (float)value[i].Location.X);
					StoreAs10Dot6(ResponsePacket.Payload.Data, 4+i*numBytesPerTracker, 2, (float)value[i].Location.Y);
					StoreBytesToBuffer(ResponsePacket.Payload.Data, 6 + i * numBytesPerTracker, 2, value[i].ID);
					StoreBytesToBuffer(ResponsePacket.Payload.Data, 8 + i * numBytesPerTracker, 1, value[i].Lane);
				}
			}
		}
    
        public ArrayList TrackerList
		{
			get
			{
				const int numBytesPerTracker = 7;
				if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null) || (ResponsePacket.Payload.Data.Length < 2))
				{
					return new ArrayList();
				}
				ArrayList trackerList = new ArrayList();

				int numTrackers = ResponsePacket.Payload.Data[1];

				for (int i = 0; i < numTrackers; i++)
				{
					// Unlike Trackers, this also requires and reads the lane byte, and it casts
					// each coordinate to int, dropping the fractional part; for example, 12.75
					// becomes 12.
					if (ResponsePacket.Payload.Data.Length < 9 + i * numBytesPerTracker)
					{
						return new ArrayList();
					}
					Tracker t = new Tracker();

					// Note: Z3 passes the X and Y values as 16-bit unsigned integers with 6 bits to the right of the decimal point
					FPoint location = new FPoint();
					location.X = (int)CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 2 + i * numBytesPerTracker, 2);
					location.Y = (int)CreateFloatFrom10Dot6(ResponsePacket.Payload.Data, 4 + i * numBytesPerTracker, 2);
					t.Location = location;
					t.ID = CreateInt(ResponsePacket.Payload.Data, 6 + i * numBytesPerTracker, 2);
					t.Lane = ResponsePacket.Payload.Data[8 + i * numBytesPerTracker];
					trackerList.Add(t);

				}
				return trackerList;
			}
		}
	}
}
