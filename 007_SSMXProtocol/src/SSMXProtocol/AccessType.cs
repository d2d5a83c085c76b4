namespace SSMXProtocol
{
    /// <summary>
    /// Read or write to flash or index space
    /// </summary>
    public enum AccessType
    {
        /// <summary>
        /// Implicit values follow declaration order: read 0, write 1, errorResult 2.
        /// </summary>
        read,
        write,
        errorResult
    }
}
