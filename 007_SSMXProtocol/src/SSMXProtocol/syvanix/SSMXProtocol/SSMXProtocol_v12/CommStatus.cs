namespace SSMXProtocol
{
    /// <summary>
    /// Defines the possible states of communication.
    /// </summary>
    public enum CommStatus
    {
        disconnected,
        connecting,
        connected,
        disconnecting,
        noresponse,
        canceling,
        undefined
    }
}
