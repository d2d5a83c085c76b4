namespace SSMXProtocol
{
    /// <summary>
    /// Operations to perform on the detector flash memory: dsp, fpga, fpaa, or fpaanew
    /// </summary>
    public enum UploadType
    {
        /// <summary>
        /// Values are explicit, so reordering members keeps them; fpaanew is 149, not 147.
        /// </summary>
        dsp = 144,
        fpga = 145,
        fpaa = 146,
        fpaanew = 149
    }
}
