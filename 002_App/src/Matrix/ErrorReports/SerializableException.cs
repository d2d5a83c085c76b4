namespace Matrix.ErrorReports
{
    /// <summary>
    /// The parts of an exception that are kept in an error report
    /// (System.Exception itself cannot be written by the XmlSerializer)
    /// </summary>
    [System.Serializable]
    public class SerializableException
    {
        public SerializableException()
        {
        }

        public SerializableException(System.Exception exception)
        {
            Message = exception.Message;
            StackTrace = exception.StackTrace;
        }

        public string Message { get; set; }

        public string StackTrace { get; set; }
    }
}
