namespace SSMXProtocol
{
    /// <summary>
    /// Defines an address value used to indicate a broadcast packet, where
    /// all detectors receive the command and only the 
    /// highest address detector responds.
    /// </summary>
    public enum BroadcastAddress
    {
        //protocol Z3 requires a uint sent that is different from 0xFFFFFFFF. So we use a less signifficant byte.
        Z3=0x00FFFFFF,
        /// <summary>
        /// Z4 has the same value as Z3, so the two compare equal and either name may print.
        /// </summary>
        Z4 = 0x00FFFFFF
    };
}
