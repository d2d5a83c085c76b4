namespace SSMXProtocol
{
    /// <summary>
    /// Whether the search should be QUICK at a BAUD that reduces environmental noise access.
    /// Or FULL with the entire range of available bauds, this last feature should be used when connecting 
    /// to a known network.
    /// </summary>
    public enum SearchType
    {
        quick,
        full,
        /// <summary>
        /// The capitalised names are aliases with the same values, so Quick == quick.
        /// </summary>
        Quick = quick,
        Full = full
    }
}
