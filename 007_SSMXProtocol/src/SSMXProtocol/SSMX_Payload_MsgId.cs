namespace SSMXProtocol
{
    /// <summary>
    /// Payload message IDs of the SSMX protocol.
    /// </summary>
    public enum SSMX_Payload_MsgId
    {
        zone = 0x0A     // zone configuration (ZoneConfigGetMsg/ZoneConfigSetMsg)
    }
}
