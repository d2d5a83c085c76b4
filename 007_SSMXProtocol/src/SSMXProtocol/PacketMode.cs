namespace SSMXProtocol
{
    /// <summary>
    /// Defines the types of network information sent with a packet. In send mode, only send is done. In listen mode, only
    /// recv happens. In sendrecv, both happen, send first.
    /// </summary>
    public enum PacketMode
    {
        /// <summary>
        /// Declaration order fixes the values: send 0, recv 1, sendrecv 2, listen 3.
        /// </summary>
        send, 	// specifies that we want to send to the target detector.
        recv, 	// specifies that we do not want to write to the target detector.
        sendrecv,  // specifies that we want to send a command and receive a response.
        listen // used when we want to receive a general broadcast, sent by someone else.
    }
}
