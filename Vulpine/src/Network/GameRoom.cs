/*
 * Holds network room rules, a GameRoom type, and per-client information in which lobby or room
 * membership is derived only from whether CurrentRoom is set.
 */
namespace Vulpine.Network
{
    public struct GameRoomRules
    {
        public const int MaxPlayers = 8, MaxParticipants = 12;
        const int DifficultyCount = 7;

        byte playerLimit;
        public byte PlayerLimit {
            // The getter clamps to Participants while the stored value stays unchanged; for
            // example limit 8 with 4 participants reads 4.
            get { return playerLimit > Participants ? Participants : playerLimit; }
            set { playerLimit = value; }
        }
        public byte Participants, MatchType, Difficulty;
    }

    public class GameRoom
    {

    }

    public class ClientInformation
    {
        public string LocalIP;
        public string Name;
        public GameRoom CurrentRoom;

        /// <summary>
        /// A null CurrentRoom means the client is in the lobby, and InRoom is its exact negation.
        /// </summary>
        public bool InLobby { get { return CurrentRoom == null; } }
        public bool InRoom { get { return !InLobby; } }
    }
}
