/*
 * Serialises game state and lobby messages for a network session. The host builds a NetGameTurn
 * from the characters of the first scene, marking each one as changed when its controller state or
 * death flag differs from the last sent turn; a full turn also carries position, velocity and
 * status values. WriteDataPacketFromServer puts the turn on the wire, and ReadDataPacketFromServer
 * rebuilds it on the receiver and queues it in GameNetwork.TurnQueue. Every packet begins with a
 * message-type byte that ReadPacket dispatches on. Each writer and its reader must keep the same
 * field order and the same character or entrant counts, because no lengths are sent.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Vulpine;
using Vulpine.Input;
using Vulpine.Entity;
using Microsoft.Xna.Framework;

namespace MelveTro
{
    public static class GameNetworkData
    {
        public static NetGameTurn GetNewGameTurn(bool full)
        {
            // Without a previous turn, a character counts as changed only when the turn is full.
            bool hasRecord = GameNetwork.LastSentTurn != null;

            List<NetTurnCharacterData> data = new List<NetTurnCharacterData>();

            for (int i = 0; i < GameScene.Scenes[0].Characters.Count; i++)
            {
                NetTurnCharacterData charData = new NetTurnCharacterData();
                charData.Character = GameScene.Scenes[0].Characters[i];

                Vulpine.Character.Character character = charData.Character;

                // Writes the axis back after the same packing the wire uses, so the value compared
                // below and the value sent both equal what receivers decode.
                character.Control.State.Axis = GetNetworkAxis(character.Control.State.Axis);

                // Compares against the same index in the last sent turn, which relies on the
                // scene's characters keeping their count and order between turns.
                charData.HasChanged =
                    full ||
                    (hasRecord && character.Control.State != GameNetwork.LastSentTurn.CharacterData[i].ControllerState) ||
                    (hasRecord ? GameNetwork.LastSentTurn.CharacterData[i].IsDead != character.IsDead :
                    false);
                charData.ControllerState = character.Control.State;
                charData.IsDead = character.IsDead;

                // Only full turns carry position, velocity, Hp, RecoveryHp, Sp, RecoverySp and Gp.
                if (full)
                    charData.FullData = new NetFullCharacterData(character.Position, character.Velocity, character.Status.Hp, character.Status.RecoveryHp,
                        character.Status.Sp, character.Status.RecoverySp, character.Status.Gp);
                
                data.Add(charData);
            }

            NetGameTurn turn = new NetGameTurn(data, full);

            return turn;
        }

        private static void WriteAnalogAxis(PacketWriter writer, Vector2 axis)
        {
            // NormalizedByte2 packs both components into one 16-bit value, one signed byte each,
            // clamped to [-1, 1].
            writer.Write(new NormalizedByte2(axis).PackedValue);
        }

        private static void ReadAnalogAxis(PacketReader reader, ref ControllerState state)
        {
            state.Axis = ReadNormalizedByte2(reader);
        }

        private static void WriteController(PacketWriter writer, ControllerState control)
        {
            WriteAnalogAxis(writer, control.Axis);
            WriteButtons(writer, control);
        }

        private static void ReadController(PacketReader reader, ref ControllerState state)
        {
            ReadAnalogAxis(reader, ref state);
            ReadButtons(reader, ref state);
        }

        /// <summary>
        /// Overload that fills a fresh state for callers that need a return value.
        /// </summary>
        private static ControllerState ReadController(PacketReader reader)
        {
            ControllerState state = new ControllerState();
            ReadController(reader, ref state);
            return state;
        }

        /// <summary>
        /// Reads the 16-bit value written by WriteAnalogAxis and unpacks it back to a Vector2.
        /// </summary>
        private static Vector2 ReadNormalizedByte2(PacketReader reader)
        {
            NormalizedByte2 a = new NormalizedByte2();
            a.PackedValue = reader.ReadUInt16();
            return a.ToVector2();
        }

        private static float ReadHalfSingle(PacketReader reader)
        {
            var half = new HalfSingle();
            half.PackedValue = reader.ReadUInt16();
            return half.ToSingle();
        }

        private static void WriteHalfVector3(PacketWriter writer, Vector3 vector)
        {
            // Each component is clamped to [-32768, 32767] before conversion to a 16-bit half
            // float; ReadHalfVector3 reads the three values back in the same X, Y, Z order.
            writer.Write(new HalfSingle(MathHelper.Clamp(vector.X, -32768, 32767)).PackedValue);
            writer.Write(new HalfSingle(MathHelper.Clamp(vector.Y, -32768, 32767)).PackedValue);
            writer.Write(new HalfSingle(MathHelper.Clamp(vector.Z, -32768, 32767)).PackedValue);
        }

        private static Vector3 ReadHalfVector3(PacketReader reader)
        {
            Vector3 v = new Vector3();
            v.X = ReadHalfSingle(reader);
            v.Y = ReadHalfSingle(reader);
            v.Z = ReadHalfSingle(reader);

            return v;
        }

        /// <summary>
        /// The four button flags go out in A, B, X, L order, which ReadButtons must mirror.
        /// </summary>
        private static void WriteButtons(PacketWriter writer, ControllerState control)
        {
            writer.Write(control.IsADown);
            writer.Write(control.IsBDown);
            writer.Write(control.IsXDown);
            writer.Write(control.IsLDown);
        }

        public static void ReadButtons(PacketReader reader, ref ControllerState control)
        {
            control.IsADown = reader.ReadBoolean();
            control.IsBDown = reader.ReadBoolean();
            control.IsXDown = reader.ReadBoolean();
            control.IsLDown = reader.ReadBoolean();
        }

        public static void WriteMessageType(PacketWriter writer, DataMessageType type)
        {
            // The type is sent as one byte ahead of every packet body, and ReadPacket reads it
            // first.
            writer.Write((byte)type);
        }

        public static DataMessageType ReadMessageType(PacketReader reader)
        {
            return (DataMessageType)(reader.ReadByte());
        }

        public static void WriteControlPacketFromClient(PacketWriter writer, ControllerState state)
        {
            WriteMessageType(writer, DataMessageType.ControlPacketFromClient);
            WriteController(writer, state);
        }

        public static void ReadControlPacketFromClient(NetworkGamer sender, PacketReader reader)
        {
            // The sender's Tag is expected to hold its PlayerInfo; the decoded controller state is
            // stored there for the host.
            GameNetwork.PlayerInfo info = sender.Tag as GameNetwork.PlayerInfo;

            info.GameInfo.ControlState = ReadController(reader);

            // Keeps a running average in which each new interval counts for half: an old gap of 40
            // and a new interval of 60 give 50.
            GameNetwork.RecieveGap = (GameNetwork.RecieveGap + (int)(Data.GetRealTime() - GameNetwork.lastRecieveTimeStamp)) / 2;
            GameNetwork.lastRecieveTimeStamp = Data.GetRealTime();
        }

        public static void WriteDataPacketFromServer(PacketWriter writer, NetGameTurn turn)
        {
            // Layout: the type byte, then IsFull, then for each character its HasChanged flag, its
            // controller and IsDead only when changed, and its full data only when the turn is
            // full.
            WriteMessageType(writer, DataMessageType.DataPacketFromServer);
            writer.Write(turn.IsFull);
            foreach (NetTurnCharacterData data in turn.CharacterData)
            {
                writer.Write(data.HasChanged);
                // ChangeCount tallies changed entries; each full turn copies the tally to
                // ChangesPerSec and resets it, so that figure counts the changes between full
                // turns.
                if (data.HasChanged)
                    Debug.ChangeCount++;
                if (data.HasChanged)
                {
                    WriteController(writer, data.ControllerState);
                    writer.Write(data.IsDead);
                }

                if (turn.IsFull)
                    WriteNetFullCharacterData(writer, data.Character);
            }

            if (turn.IsFull)
            {
                Debug.ChangesPerSec = Debug.ChangeCount;
                Debug.ChangeCount = 0;
            }

            // Same halving average as the receive gap, but with the elapsed time multiplied by
            // 1000 before truncation.
            GameNetwork.SendGap = (GameNetwork.SendGap + (int)((Data.GetRealTime() - GameNetwork.lastSendTimeStamp) * 1000)) / 2;

            GameNetwork.lastSendTimeStamp = Data.GetRealTime();
        }

        public static Vector2 GetNetworkAxis(Vector2 axis)
        {

            // Round-trips the axis through NormalizedByte2: components are clamped to [-1, 1] and
            // snapped to steps of 1/127.
            return new NormalizedByte2(axis).ToVector2();

        }

        public static void WriteNetFullCharacterData(PacketWriter writer, Vulpine.Character.Character ent)
        {
            // Two Vector3 values followed by five floats; ReadNetFullCharacterData reads them in
            // this order.
            writer.Write(ent.Position);
            writer.Write(ent.Velocity);
            writer.Write(ent.Status.Hp);
            writer.Write(ent.Status.RecoveryHp);
            writer.Write(ent.Status.Sp);
            writer.Write(ent.Status.RecoverySp);
            writer.Write(ent.Status.Gp);
        }

        public static NetFullCharacterData ReadNetFullCharacterData(PacketReader reader)
        {
            // C# evaluates arguments left to right, so the reads land in constructor order:
            // position, velocity, then the five status floats.
            return new NetFullCharacterData(reader.ReadVector3(), reader.ReadVector3(), reader.ReadSingle(), reader.ReadSingle(),
                reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public static void ReadDataPacketFromServer(PacketReader reader)
        {
            List<NetTurnCharacterData> data = new List<NetTurnCharacterData>();

            bool isFull = reader.ReadBoolean();

            // The loop count comes from the receiver's own first scene, so sender and receiver
            // must hold the same characters in the same order, or later fields are misread.
            for (int i = 0; i < GameScene.Scenes[0].Characters.Count; i++)
            {
                NetTurnCharacterData charData = new NetTurnCharacterData();
                charData.Character = GameScene.Scenes[0].Characters[i];
                charData.HasChanged = reader.ReadBoolean();
                if (charData.HasChanged)
                {
                    charData.ControllerState = ReadController(reader);
                    charData.IsDead = reader.ReadBoolean();
                }

                if (isFull)
                    charData.FullData = ReadNetFullCharacterData(reader);
                
                data.Add(charData);
            }

            NetGameTurn turn = new NetGameTurn(data, isFull);

            // The rebuilt turn is queued rather than applied here.
            GameNetwork.TurnQueue.Enqueue(turn);

            GameNetwork.RecieveGap = (GameNetwork.RecieveGap + (int)(Data.GetRealTime() - GameNetwork.lastRecieveTimeStamp)) / 2;
            GameNetwork.lastRecieveTimeStamp = Data.GetRealTime();
        }

        public static void ReadPacket(PacketReader reader, NetworkGamer sender)
        {
            DataMessageType type = ReadMessageType(reader);

            // HostPlayerList is accepted without reading anything further; a type with no case is
            // ignored with only its type byte consumed.
            switch (type)
            {
                case DataMessageType.DataPacketFromServer:
                    ReadDataPacketFromServer(reader);
                    break;
                case DataMessageType.ControlPacketFromClient:
                    ReadControlPacketFromClient(sender, reader);
                    break;
                case DataMessageType.WelcomePacket:
                    ReadWelcomePacket(reader);
                    break;
                case DataMessageType.Notification:
                    ReadNotificationString(reader);
                    break;
                case DataMessageType.ClientSettings:
                    ReadClientSettings(reader, sender);
                    break;
                case DataMessageType.MatchRules:
                    ReadMatchRules(reader);
                    break;
                case DataMessageType.HostPlayerList:
                    break;
            }
        }

        private static void ReadNotificationString(PacketReader reader)
        {
            GameNetwork.AddNotificationMessage(reader.ReadString());
        }

        private static void ReadWelcomePacket(PacketReader reader)
        {
            // Layout: the assigned character ID byte, the countdown length as an Int32 added to
            // the local real time, then the room rules. The received flag is set only after all of
            // these are read.
            GameManager.Player.CharacterID = reader.ReadByte();
            GameMenu.OnlineMatchMenu.CountdownEndTime = Data.GetRealTime() + reader.ReadInt32();

            GameNetwork.LobbyRules.Rules = GameRoomRules.Read(reader);

            GameMenu.OnlineJoinScreen.IsWelcomePacketReceived = true;
        }

        private static void ReadClientSettings(PacketReader reader, NetworkGamer sender)
        {
            GameNetwork.PlayerInfo info = sender.Tag as GameNetwork.PlayerInfo;

            // Both IDs are read as signed bytes, and the sender is then marked as waiting.
            info.MatchSettings.SelectedCharacterID = reader.ReadSByte();
            info.MatchSettings.SelectedLevelID = reader.ReadSByte();
            info.InWaiting = true;
        }

        public static void WriteMatchRules(PacketWriter writer, MatchRules rules)
        {
            WriteMessageType(writer, DataMessageType.MatchRules);
            writer.Write((byte)rules.Mode);
            writer.Write(rules.IsTeamBattle);
            writer.Write((byte)rules.Difficulty);
            // Level and character IDs are written as signed bytes, and mode, difficulty and team
            // as unsigned bytes.
            writer.Write((sbyte)rules.LevelId);

            // The entrant count is not sent; ReadMatchRules loops over its own Entrants list, so
            // both lists must have the same length.
            for (int i = 0; i < rules.Entrants.Count; i++)
            {
                writer.Write(rules.Entrants[i].IsDisabled);
                writer.Write(rules.Entrants[i].IsBot);
                writer.Write((sbyte)rules.Entrants[i].CharacterID);
                writer.Write((byte)rules.Entrants[i].TeamID);
            }

            writer.Write(GameMenu.OnlineMatchMenu.StartTime);
        }

        /// <summary>
        /// Overwrites the shared OnlineMatchMenu.MatchRules in place, in the field order of
        /// WriteMatchRules.
        /// </summary>
        private static void ReadMatchRules(PacketReader reader)
        {
            MatchRules rules = GameMenu.OnlineMatchMenu.MatchRules;

            rules.Mode = (MatchMode)reader.ReadByte();
            rules.IsTeamBattle = reader.ReadBoolean();
            rules.Difficulty = (GameDifficulty)reader.ReadByte();
            rules.LevelId = reader.ReadSByte();

            for (int i = 0; i < rules.Entrants.Count; i++)
            {
                rules.Entrants[i].IsDisabled = reader.ReadBoolean();
                rules.Entrants[i].IsBot = reader.ReadBoolean();
                rules.Entrants[i].CharacterID = reader.ReadSByte();
                rules.Entrants[i].TeamID = reader.ReadByte();
            }

            GameMenu.OnlineMatchMenu.StartTime = reader.ReadInt32();
            // IsMatchReady is set only after the start time, the last field, has been read.
            GameMenu.OnlineMatchMenu.IsMatchReady = true;
        }
    }
}
