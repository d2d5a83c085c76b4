/*
 * Lists communication states. The mixed-case names from CONNECTED on are aliases with the same
 * values as the lowercase members, so comparisons treat them as one state.
 */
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
        undefined,
        SEARCHING,
        ConnectionCancelError,
        /// <summary>
        /// Equal values make ToString return an unspecified one of the matching names.
        /// </summary>
        CONNECTED = connected,
        Connected = connected,
        CONNECTING = connecting,
        Connecting = connecting,
        Opening = connecting,
        DISCONNECTED = disconnected,
        Disconnected = disconnected,
        Closed = disconnected,
        NoResponse = noresponse,
        HEARTBEAT_FAILURE = noresponse,
        ConnectionCanceling = canceling
    }
}
