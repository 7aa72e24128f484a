namespace RenveDex.Managers.Juggernaut
{
    /// <summary>
    /// WebSocket-style codes handed to the disconnection handlers as int: a server-initiated
    /// disconnect is 0, an abnormal closure 1.
    /// </summary>
    public static class DisconnectionReason
    {
        public const int ServerDisconnected = 0;
        public const int NetworkFailure = 1;
    }
}
