/*
 * Holds a room's rules as four bytes that travel in lobby messages, and describes a found session
 * for the lobby list.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using Vulpine;


using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace MelveTro
{
    /// <summary>
    /// Different game options
    /// </summary>
    public struct GameRoomRules
    {
        public const int MaxPlayers = 8;
        public const int MaxParticipants = 8;
        const int DifficultyCount = 7;

        private byte playerLimit;
        public byte PlayerLimit
        {
            get
            {
                // The limit read back never exceeds Participants: a stored 6 with 4 participants
                // reads as 4.
                if (playerLimit <= Participants) return playerLimit;
                else return Participants;
            }
            set { playerLimit = value; }
        }
        public byte Participants;

        public byte MatchType;
        public byte Difficulty;

        /// <summary>
        /// Writes the stored limit unclamped, in the order player limit, participants, difficulty,
        /// match type. Read must use the same order.
        /// </summary>
        public void Write(PacketWriter writer)
        {
            writer.Write(playerLimit);
            writer.Write(Participants);
            writer.Write(Difficulty);
            writer.Write(MatchType);
        }
        public static GameRoomRules Read(PacketReader reader)
        {
            return new GameRoomRules()
            {
                playerLimit = reader.ReadByte(),
                Participants = reader.ReadByte(),
                Difficulty = reader.ReadByte(),
                MatchType = reader.ReadByte()
            };
        }
    }
    /// <summary>
    /// The passed data to online rooms
    /// </summary>
    public class GameRoom
    {
        public const int MaxParticipants = 8;
        public const int MaxPlayers = 8;

        public GameRoomRules Rules;

        public AvailableNetworkSession Host;

        public bool InSession = false;

        // Display Info

        public string Title;


        /// <summary>
        /// Gamer count at the time of the search; it is not refreshed afterwards.
        /// </summary>
        public byte PlayerCount;
    }
}
