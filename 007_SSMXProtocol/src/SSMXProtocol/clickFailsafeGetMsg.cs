namespace SSMXProtocol
{
    /// <summary>
    /// Use this message to find the state of the sensor.
    /// </summary>
    public class ClickFailsafeGetMsg : SSXMsg
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ClickFailsafeGetMsg()
            : base(Protocol.Z4)
        {
            this.RequestPacket.Payload.MsgID = 4;
        }

        /// <summary>
        /// Gets the current state of the sensor.
        /// </summary>
        public string Failsafe
        {
            get
            {
                byte[] data = this.ResponsePacket.Payload.Data;
                // Only the first data byte is used. Data must be non-null and non-empty here.
                return GetFailsafeString(data[0]);
            }
        }

        /// <summary>
        /// Return the human-readable string that describes this failsafe state
        /// </summary>
        /// <param name="status">failsafe condition</param>
        /// <returns></returns>
        public string GetFailsafeString(byte status)
        {
            string retVal = "";
            switch (status)
            {
                // Only "OK" and "Initializing" pass through SSMMatrixStrings.STR; the other texts
                // are returned as written. Any code above 4 maps to "Invalid State".
                case 0: retVal = SSMCommon.SSMMatrixStrings.STR("OK"); break;
                case 1: retVal = SSMCommon.SSMMatrixStrings.STR("Initializing"); break;
                case 2: retVal = "Timeout (No data)"; break;
                case 3: retVal = "No source data"; break;
                case 4: retVal = "Hardware failure"; break;
                default: retVal = "Invalid State"; break;
            }

            return retVal;
        }
    }
}
