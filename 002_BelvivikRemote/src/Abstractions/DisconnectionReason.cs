namespace Belvivik.Remote.Abstractions {
    /// <summary>
    /// Why the connection to the remote hub closed.
    /// </summary>
    public enum DisconnectionReason {
        UserDisconneted,
        NoInternet,
        ServerNotResponding
    }
}
