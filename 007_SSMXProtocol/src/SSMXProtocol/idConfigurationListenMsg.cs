namespace SSMXProtocol
{
    /// <summary>
    /// Represents the new ID configuration listen messages.
    /// These are used to set a new sensor ID to a device.
    /// </summary>
    public class IDConfigurationListenMsg : SSXMsg
    {
        /// <summary>
        /// Default constructor for a new ID configuration message.
        /// </summary>
        public IDConfigurationListenMsg()
            :base( Protocol.Z3 )
        {
            // MsgID 1 with sub ID 0 is sent in receive mode. The reply's sub ID carries the
            // selected slot.
            this.RequestPacket.Payload.MsgID = 1;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.Mode = SSXMsg.MsgMode.recv;

			// Multicast messages take 5 seconds by default.
			if( this.RequestPacket.Header.DestID == 65535 )
			{
				// DestID is read only at construction. Changing the destination to or from 65535
				// later does not add or remove this extra wait.
				this.AddedTimeout = 5000;
			}
		}

        /// <summary>
        /// On a response, this method will get the slot selected by the sensor.
        /// The return value will be the slot on success, or 0 on failure.
        /// </summary>
        public int SlotSelect
        {
            get
            {
                if ((this.ResponsePacket.Payload == null) ||
                     (this.ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                // The slot comes from the reply's MsgSubID, not its data, yet data must still be
                // non-null.
                return this.ResponsePacket.Payload.MsgSubID;
            }
        }

        /// <summary>
        /// On a response, this method will get the sensor's new subnet.
        /// The return value will be a non -negative integer (subnet) on
        /// success, or 0 on failure.
        /// </summary>
        public int SubnetID
        {
            get
            {
                if ((this.ResponsePacket.Payload == null) ||
                     (this.ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                // The data layout is byte 0 subnet, bytes 1-2 sensor ID. Length is not checked, so
                // SensorID needs at least 3 bytes.
                return this.ResponsePacket.Payload.Data[0];
            }
        }

        /// <summary>
        /// On a response, this method will get the sensor's new ID.
        /// The return value will be a non -negative integer (sensorID) on
        /// success, or 0 on failure.
        /// </summary>
        public int SensorID
        {
            get
            {
                if ((this.ResponsePacket.Payload == null) ||
                      (this.ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return CreateInt(this.ResponsePacket.Payload.Data, 1, 2);
            }
        }

    }
}
