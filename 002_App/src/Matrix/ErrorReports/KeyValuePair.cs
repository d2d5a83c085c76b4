namespace Matrix.ErrorReports
{
    /// <summary>
    /// A key and its value kept in an error report (the environment variables and the file versions
    /// ExceptionDetails lists). Within Matrix.ErrorReports it is taken before
    /// System.Collections.Generic.KeyValuePair, whose read-only Key and Value the XmlSerializer
    /// cannot write: the report's lists came out as empty elements.
    /// </summary>
    [System.Serializable]
    public struct KeyValuePair<TKey, TValue>
    {
        public KeyValuePair(TKey key, TValue value) : this()
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; set; }

        public TValue Value { get; set; }
    }
}
