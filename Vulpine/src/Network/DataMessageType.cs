namespace Vulpine.Network
{
    /// <summary>
    /// Message ID for select messages.
    /// </summary>
    public enum DataMessageType : byte
    {
        Notification,
        LobbyMessage,
        WelcomePacket,
        MatchRules,
        ClientSettings,
        HostPlayerList,
        DataPacketFromServer,
        ControlPacketFromClient
    }
}
