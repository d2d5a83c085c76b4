namespace SSMXProtocol
{
    /// <summary>
    /// Specifies where the detector should get traffic data from.
    /// </summary>
    public enum DataSource
    {
        antenna,  //use the real antenna data (default mode)
        replay,   //use recorded data
        diagnostic,  //this mode generates strong detection for diagnostics of the detector board
        undefined,   //this value is NOT a valid data source, use only for error conditions
        /// <summary>
        /// These aliases have the same values as the lowercase members and compare equal to them.
        /// </summary>
        Antenna = antenna,
        ReplayLog = replay,
        Diagnostic = diagnostic
    }
}
