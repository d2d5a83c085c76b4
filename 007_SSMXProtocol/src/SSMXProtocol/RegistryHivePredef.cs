namespace SSMXProtocol
{
    /// <summary>
    /// The predefined registry root keys (the values of LorvoRa.BaseRegistry's HKEY_ constants).
    /// </summary>
    public enum RegistryHivePredef : uint
    {
        /// <summary>
        /// Stored as uint because the value has the top bit set.
        /// </summary>
        HKEY_CURRENT_USER = 0x80000001
    }
}
