namespace SSMXProtocol
{
    /// <summary>
    /// The Smartsensor Protocol versions more supported by SmartSMX
    /// </summary>
    public enum Protocol
    {
        /// <summary>
        /// Z0 through Z4 are 0 through 4; BroadcastAddress defines only Z3 and Z4.
        /// </summary>
        Z0,
        Z1,
        Z2,
        Z3,
        Z4
    }
}
