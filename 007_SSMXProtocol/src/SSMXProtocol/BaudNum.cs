namespace SSMXProtocol
{
    /// <summary>
    /// Specifies the communication baud rate.
    /// </summary>
    public enum BaudNum
    {
        /// <summary>
        /// Listed fastest first, so BAUD_921K6 is 0 and BAUD_1K2 is 10.
        /// </summary>
        BAUD_921K6,
        BAUD_460K8,
        BAUD_230K4,
        BAUD_115K2,
        BAUD_57K6,
        BAUD_38K4,
        BAUD_19K2,
        BAUD_9K6,
        BAUD_4K8,
        BAUD_2K4,
        BAUD_1K2
    }
}
