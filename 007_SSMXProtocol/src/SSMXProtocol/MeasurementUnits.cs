namespace SSMXProtocol
{
    /// <summary>
    /// Whether the range is displayed using meters of feet
    /// </summary>
    public enum MeasurementUnits
    {
        Standard,
        Metric,
        /// <summary>
        /// US is an alias with the same value as Standard, so both compare equal.
        /// </summary>
        US = Standard
    }
}
