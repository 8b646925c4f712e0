namespace Vulpine.Network
{
    /// <summary>
    /// Lobby message type used with lobby messages serialized under message id "Lobby Message".
    /// </summary>
    public enum LobbyMessageType : byte
    {
        CreateRoom,
        JoinRoom,
        LeaveRoom,
        JoinRequest,
        SessionStatus,
        RoomList,
        RoomMemberList
    }
}
