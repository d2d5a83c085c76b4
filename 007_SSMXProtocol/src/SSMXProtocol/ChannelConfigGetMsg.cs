/*
 * Reads and writes the configuration of one detector channel through message ID 0x0D, with the
 * channel number as the sub ID. The payload layout depends on flags derived from the sensor
 * firmware date. The one-argument constructors assume every feature, while the date constructors
 * compare the date against SensorSupport thresholds. Fields come in this order: state, then extend
 * and delay in tenths, then phase. When _isV1_1 holds, detector input follows, then the inverted
 * flag if _supportsInvertChan holds, then logic. A zone count and that many zone indexes end the
 * payload. The set message's encoder and both decoders must keep this same order.
 */
using System;

namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for ChannelConfigGetMsg.
	/// </summary>
	public class ChannelConfigGetMsg : SSXMsg
	{
        /// <summary>
        /// Each flag adds fields to the payload or widens them. _supportsLongExtendDelay is false
        /// in every constructor, so extend and delay are always single bytes here.
        /// </summary>
        private bool _isV1_1, _supportsInvertChan, _supportsCountingPulse, _supportsLongExtendDelay;

		public ChannelConfigGetMsg( int channel)  : 
			base( Protocol.Z3 )
		{
			RequestPacket.Payload.MsgID = 0x0D;
			RequestPacket.Payload.MsgSubID = (byte)channel;
			RequestPacket.Payload.Access = AccessType.read;
			AddedTimeout = 200;
			this._supportsInvertChan = true;
			this._isV1_1 = true;
			this._supportsCountingPulse = true;
            _supportsLongExtendDelay = false;
        }

        public ChannelConfigGetMsg( int channel, DateTime sensorVersion )  : 
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x0D;
            RequestPacket.Payload.MsgSubID = (byte)channel;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
            // A firmware date on or after a threshold turns that feature on. Example: a date
            // between v120 and v140 gives counting pulse and the _isV1_1 layout but no inverted
            // byte.
            this._supportsInvertChan = sensorVersion >= SensorSupport.v140;
            this._isV1_1 = sensorVersion >= SensorSupport.v110;
            this._supportsCountingPulse = sensorVersion >= SensorSupport.v120;
            _supportsLongExtendDelay = false;
		}
        public Channel Channel 
        { 
            get
            {
                // Four bytes cover state, extend, delay and phase, the smallest layout.
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null)
                    || (ResponsePacket.Payload.Data.Length < 4))
                    return null;

                uint index = 0;
                Channel channel = new Channel();
                channel.ID = ResponsePacket.Payload.MsgSubID;
                // With counting-pulse support, the state byte is taken directly as a ChannelState
                // value. Older firmware sends only zero for disabled or nonzero for enabled, which
                // map to DISABLED_NORMAL and ENABLED_NORMAL.
                if( _supportsCountingPulse )
                {
                    try
                    {
                        channel.State = (Channel.ChannelState)ResponsePacket.Payload.Data[index++];
                    }
                    catch
                    {
                        channel.State = Channel.ChannelState.DISABLED_NORMAL;
                    }
                }
                else
                {
                    if( ResponsePacket.Payload.Data[index++] == 0 )
                        channel.State = Channel.ChannelState.DISABLED_NORMAL;
                    else
                        channel.State = Channel.ChannelState.ENABLED_NORMAL;
                }
                if( _supportsLongExtendDelay )
                {
                    // The long form reads big-endian tenths. Bytes 0x01 0x2C give 300, which
                    // becomes 30.0.
                    channel.Extend = (ResponsePacket.Payload.Data[index]<< 8) + ResponsePacket.Payload.Data[index+1];
                    channel.Extend /= 10.0f;
                    index += 2;
                    channel.Delay = (ResponsePacket.Payload.Data[index]<< 8) + ResponsePacket.Payload.Data[index + 1];
                    channel.Delay /= 10.0f;
                    index += 2;
                }
                else
                {
                    // The short form keeps single-byte tenths: a byte of 25 gives 2.5, so values
                    // run from 0 to 25.5.
                    channel.Extend = ResponsePacket.Payload.Data[index++] / (float)10;
                    channel.Delay = ResponsePacket.Payload.Data[index++] / (float)10;
                }
                channel.Phase = ResponsePacket.Payload.Data[index++];
	            if( _isV1_1 )
	            {
                    channel.DetectorInput = ResponsePacket.Payload.Data[index++];
                    if( _supportsInvertChan )
                    {
                        channel.Inverted = ResponsePacket.Payload.Data[index++] > 0 ? true : false;
                    }
	                // Logic is read only if a byte remains, so a response that ends right after
	                // the inverted flag still decodes.
	                if( ResponsePacket.Payload.Data.Length > index )
		                channel.Logic = ResponsePacket.Payload.Data[index++];
	            }
                if (ResponsePacket.Payload.Data.Length > index)// need to support older sensor firmwares that don't have Count in the response message
                {
                    // Zones are applied only when all mapCount index bytes are present. With a
                    // count of 3 and only 2 bytes left, no zone is mapped. Indexes outside
                    // channel.MappedZones are ignored.
                    uint mapCount = ResponsePacket.Payload.Data[index++];
                    if (ResponsePacket.Payload.Data.Length >= (index + mapCount))
                    {
                        for (int i = 0; i < mapCount; i++)
                        {
                            byte zone = ResponsePacket.Payload.Data[index++];
                            if (zone < channel.MappedZones.Length)
                                channel.MappedZones[zone] = true;
                        }
                    }
                }
          		return channel;
            }
        }
    }

    public class ChannelConfigSetMsg : SSXMsg
    {
        private bool _isV1_1, _supportsInvertChan, _supportsCountingPulse, _supportsLongExtendDelay;
        public ChannelConfigSetMsg( int channel ) :
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x0D;
            RequestPacket.Payload.MsgSubID = (byte)channel;
            RequestPacket.Payload.Access = AccessType.write;
            this._supportsInvertChan = true;
            this._isV1_1 = true;
            this._supportsCountingPulse = true;
            _supportsLongExtendDelay = false;
        }
        public ChannelConfigSetMsg( int channel, DateTime sensorVersion ) :
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x0D;
            RequestPacket.Payload.MsgSubID = (byte)channel;
            RequestPacket.Payload.Access = AccessType.write;
            this._supportsInvertChan = sensorVersion >= SensorSupport.v140;
            this._isV1_1 = sensorVersion >= SensorSupport.v110;
            this._supportsCountingPulse = sensorVersion >= SensorSupport.v120;
            _supportsLongExtendDelay = false;
        }
        public Channel Channel 
		{ 
			get
			{
                // The _isV1_1 layout needs at least six bytes and the older one needs four;
                // anything shorter returns null.
                if( this._isV1_1 )
                {
				    if( (RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
					    || ( RequestPacket.Payload.Data.Length < 6 ) )
					    return null;
                }
                else
                {
                    if ((RequestPacket.Payload == null) || (RequestPacket.Payload.Data == null)
                        || (RequestPacket.Payload.Data.Length < 4))
                        return null;
                }
				Channel channel = new Channel();
                uint index = 0;
				channel.ID = RequestPacket.Payload.MsgSubID;
                if( _supportsCountingPulse )
                {
                    try
                    {
                        channel.State = (Channel.ChannelState)RequestPacket.Payload.Data[index++];
                    }
                    catch
                    {
                        channel.State = Channel.ChannelState.DISABLED_NORMAL;
                    }
                }
                else
                {
                    if( RequestPacket.Payload.Data[index++] == 0 )
                        channel.State = Channel.ChannelState.DISABLED_NORMAL;
                    else
                        channel.State = Channel.ChannelState.ENABLED_NORMAL;
                }
                if( _supportsLongExtendDelay )
                {
                    channel.Extend = (RequestPacket.Payload.Data[index] << 8) + RequestPacket.Payload.Data[index + 1];
                    channel.Extend /= 10.0f;
                    index += 2;
                    channel.Delay = (RequestPacket.Payload.Data[index] << 8) + RequestPacket.Payload.Data[index + 1];
                    channel.Delay /= 10.0f;
                    index += 2;
                }
                else
                {
                    channel.Extend = RequestPacket.Payload.Data[index++] / (float)10;
                    channel.Delay = RequestPacket.Payload.Data[index++] / (float)10;
                }
				channel.Phase = RequestPacket.Payload.Data[index++];
	            if( _isV1_1 )
	            {
		            channel.DetectorInput = RequestPacket.Payload.Data[index++];
                    if( _supportsInvertChan )
                    {
                        channel.Inverted = RequestPacket.Payload.Data[index++] > 0 ?true : false;
                    }
		            channel.Logic = RequestPacket.Payload.Data[index++];
	            }
                // The count byte and each zone index are read in the same order that the setter
                // writes them.
                uint mapCount = RequestPacket.Payload.Data[index++];
				for (int i = 0; i < mapCount; i++)
				{
					byte zone = RequestPacket.Payload.Data[index++];
					if (zone < channel.MappedZones.Length)
						channel.MappedZones[zone] = true;
				}
            	return channel;
			}
			set
			{
                // The buffer size relies on MappedZoneCount matching the number of true entries in
                // MappedZones, because the loop at the end writes one byte per true entry. With
                // _isV1_1 and inverted support there are 8 fixed bytes, or 10 with the long extend
                // and delay. With _isV1_1 alone there are 7, and otherwise 5, plus one byte per
                // zone. Example: a channel with inverted support and zones 0 and 3 mapped gets 10
                // bytes.
                int zoneCount = value.MappedZoneCount;
                uint index = 0;
                if( this._isV1_1 )
                {
                    if( this._supportsInvertChan )
                    {
                        if( this._supportsLongExtendDelay )
                            RequestPacket.Payload.Data = new byte[10+zoneCount];
                        else
                        RequestPacket.Payload.Data = new byte[8+zoneCount];
                    }
                    else
                    {
                        RequestPacket.Payload.Data = new byte[7+zoneCount];
                    }
                }
                else
                    RequestPacket.Payload.Data = new byte[5+zoneCount];
                // The sub ID is overwritten with value.ID, so the Channel's own ID replaces the
                // channel number given to the constructor.
                RequestPacket.Payload.MsgSubID = (byte)value.ID;
                if( _supportsLongExtendDelay )
                {
                    // The top bit of the sub ID goes with the two-byte extend and delay form.
                    // Because that flag is always false, this line does not run.
                    RequestPacket.Payload.MsgSubID |= 0x80;
                }

                // Without counting-pulse support, DISABLED_COUNTING, state zero and
                // DISABLED_PULSED are sent as 0, and any other state is sent as 1.
                if( _supportsCountingPulse )
                    RequestPacket.Payload.Data[index++] = (byte)value.State;
                else if( (value.State == Channel.ChannelState.DISABLED_COUNTING) ||
                    (value.State == 0) ||
                    (value.State == Channel.ChannelState.DISABLED_PULSED) )
                    RequestPacket.Payload.Data[index++] = 0;
                else
                    RequestPacket.Payload.Data[index++] = 1;
                if( _supportsLongExtendDelay )
                {
                    int value10_6;
                    value10_6 = (int)(value.Extend*10);
                    RequestPacket.Payload.Data[index++] = (byte)((value10_6 & 0xFF00)>>8);
                    RequestPacket.Payload.Data[index++] = (byte)(value10_6 & 0xFF);
                    value10_6 = (int)(value.Delay*10);
                    RequestPacket.Payload.Data[index++] = (byte)((value10_6 & 0xFF00)>>8);
                    RequestPacket.Payload.Data[index++] = (byte)(value10_6 & 0xFF);
                }
                else
                {
                    // Stores one byte of tenths, so 2.5 becomes 25. The cast drops the remainder,
                    // so 2.57 also becomes 25. Values above 25.5 do not fit in the byte.
                    RequestPacket.Payload.Data[index++] = (byte)(value.Extend * 10);
                    RequestPacket.Payload.Data[index++] = (byte)(value.Delay * 10);
                }
                RequestPacket.Payload.Data[index++] = (byte)value.Phase;
                if( this._isV1_1 )
                {
                    RequestPacket.Payload.Data[index++] = (byte)value.DetectorInput;
                    if( this._supportsInvertChan )
                    {
                        RequestPacket.Payload.Data[index++] = (byte)(value.Inverted ? 1 : 0);
                    }
                    RequestPacket.Payload.Data[index++] = (byte)value.Logic;
                }
                RequestPacket.Payload.Data[index++] = (byte)value.MappedZoneCount;
                // Writes the index of each mapped zone in ascending order; flags set at 1 and 4
                // give the bytes 1 and 4.
                for (int i = 0; i < value.MappedZones.Length; i++)
                {
                    if (value.MappedZones[i])
                        RequestPacket.Payload.Data[index++] = (byte)i;
                }
			}
        }
	}
}
