/*
 * Tests online play in two ways. One test starts a host and a client as two full games with input
 * scripts and checks the screen text each one shows. The other tests write packets with
 * GameNetworkData or the rule types, read them back through ReaderOf and ReadPacket, and check the
 * static game state they change: the lobby rules, the menus, the turn queue and a gamer's
 * PlayerInfo. Sender gives ReadPacket a remote gamer whose Tag holds the PlayerInfo that client
 * packets update. Setting Collection("Network") keeps xUnit from running these tests in parallel
 * with other classes in that collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Input;
using Xunit;
using Character = Vulpine.Character.Character;

namespace MelveTro.Tests
{
    /// <summary>
    /// Online play: two full games on this machine, a host and a client, through
    /// the full-game test program.
    /// </summary>
    [Collection("Network")]
    public class OnlineJobTests
    {
        /// <summary>From the first frame to "Xbox Live" on the full game's main menu.</summary>
        const string ToXboxLive = "60\nDown\n10\nDown\n10\nDown\n10\n";

        /// <summary>The text that follows "- Winner -" on the line that shows it.</summary>
        static string Winner(GameRun run)
        {
            // Find returns a line index and a negative value when the text is missing. The screen
            // is passed as the failure message.
            int line = run.Find("- Winner -");
            Assert.True(line >= 0, run.Screen);
            // For a line like "- Winner - | Player1 |" the group is "Player1 ", with the space
            // before the closing bar kept. Both games go through this same match, so the space
            // does not change the comparison.
            return Regex.Match(run.Lines[line], @"- Winner - \| ([^|]+) \|").Groups[1].Value;
        }

        [Fact]
        public async Task HostAndClientPlayABattleRoyalToTheSameWinner_ThenTheHostLeaves()
        {
            // Host: Xbox Live, Create Match, Participants 8 -> 2 (the player limit follows), Start
            // accepts the rules, character and level, the match (2:00 online), skip the awards,
            // then Back from character select leaves the room.
            string host = ToXboxLive + "Enter\n40\nUp\n10\nEnter\n20\nDown\n10\nDown\n10\nRight\n10\nEnter\n20\nEnter\n20\nEnter\n"
                + "8300\nEnter\n700\nEscape\n120\n";
            // Client: looks for matches once the host has made its room, joins it, character and
            // level, runs left once the fight has begun, skips the awards, sees the host leave.
            string client = ToXboxLive + "300\nEnter\n60\nSpace\n30\nEnter\n20\nEnter\n400\nLeft 60\n"
                + "7900\nEnter\n700\n";
            // The host runs on a pool thread while the client starts on the test thread, so both
            // games run at the same time. Run one after the other, the client's search would find
            // no room.
            Task<GameRun> hosting = Task.Run(() => GameRun.Start(host, fullGame: true));
            GameRun c = GameRun.Start(client, fullGame: true);
            GameRun h = await hosting;

            // The client's match list must show the host's room with one of two players in it.
            Assert.True(c.Find("001 | BattleRoyal | Normal | 1/2 (2) | Waiting") > 0, c.Screen);
            // Each tag is an empty string when its pattern finds nothing, which the next assertion
            // rejects.
            string hostTag = Regex.Match(c.Screen, @"Joined (Player\d+)").Groups[1].Value;
            string clientTag = Regex.Match(h.Screen, @"(Player\d+) has Joined the Session").Groups[1].Value;
            Assert.True(hostTag != "" && clientTag != "", h.Screen + "\n----\n" + c.Screen);
            foreach (GameRun run in new[] { h, c })
            {
                // FindIndex gives -1 when no line names both players, so room > 0 fails.
                int room = run.Lines.FindIndex(l => l.Contains("Online Match") && l.Contains(hostTag) && l.Contains(clientTag));
                // The second argument makes Find search from that line on. This checks the order:
                // room, start, Battle Royal, winner.
                int start = run.Find("Match is now Starting", room);
                int winner = run.Find("- Winner -", start);
                Assert.True(room > 0 && start > room && run.Find("- Battle Royal -", start) > start && winner > start, run.Screen);
                // After the winner, both games must return to online character select.
                Assert.True(run.Find("Online Character", winner) > winner, run.Screen);
            }
            Assert.Equal(Winner(h), Winner(c));
            // The leave message is searched only after the winner line, so it must come after the
            // match.
            Assert.True(c.Find("The host has left the session.", c.Find("- Winner -")) > 0, c.Screen);
        }

        /// <summary>The bytes a writer holds, loaded into a reader from its start.</summary>
        static PacketReader ReaderOf(PacketWriter writer)
        {
            // Flush runs before copying so that all written bytes are in the stream.
            writer.Flush();
            var reader = new PacketReader();
            ((MemoryStream)writer.BaseStream).WriteTo(reader.BaseStream);
            // Copying leaves the reader's stream at its end, so it is rewound before reading.
            reader.BaseStream.Position = 0;
            return reader;
        }

        /// <summary>A remote gamer as the host knows it: only its Tag is read by the packets.</summary>
        static NetworkGamer Sender(GameNetwork.PlayerInfo info)
        {
            // No constructor runs, so every member except Tag keeps its default value.
            var gamer = (NetworkGamer)RuntimeHelpers.GetUninitializedObject(typeof(NetworkGamer));
            gamer.Tag = info;
            return gamer;
        }

        [Fact]
        public void RoomRules_RoundTripWithTheStoredLimit_WhichReadsCappedAtParticipants()
        {
            // The limit of 8 is above the 4 participants, so the capped read can be seen.
            var rules = new GameRoomRules { PlayerLimit = 8, Participants = 4, Difficulty = (byte)GameDifficulty.Hard, MatchType = (byte)GameNetwork.LobbyMatchType.Conquest };
            var writer = new PacketWriter();
            rules.Write(writer);

            GameRoomRules read = GameRoomRules.Read(ReaderOf(writer));

            // The four rule values take four bytes in all.
            Assert.Equal(4, writer.Length);
            // The limit reads as 4, capped at Participants. Raising Participants to 8 then shows
            // the stored 8, so the write kept the full limit.
            Assert.Equal(4, read.PlayerLimit);
            read.Participants = 8;
            Assert.Equal(8, read.PlayerLimit);
            Assert.Equal((byte)GameDifficulty.Hard, read.Difficulty);
            Assert.Equal((byte)GameNetwork.LobbyMatchType.Conquest, read.MatchType);
        }

        [Fact]
        public void WelcomeAndClientSettings_ReachTheirFieldsOnTheOtherSide()
        {
            // The welcome packet as GameNetwork.SendWelcomePacket writes it: ID, time left, rules.
            var rules = new GameRoomRules { PlayerLimit = 2, Participants = 3, Difficulty = (byte)GameDifficulty.Hard, MatchType = 0 };
            var writer = new PacketWriter();
            // Field order: message type, slot byte 3, 45000 ms of time left, then the rules.
            GameNetworkData.WriteMessageType(writer, DataMessageType.WelcomePacket);
            writer.Write((byte)3);
            writer.Write(45000);
            rules.Write(writer);
            if (GameManager.Players.Count == 0)
                GameManager.Players.Add(new Player(new Character(), PlayerIndex.One));
            // The flag is cleared so that the check below proves this packet set it.
            GameMenu.OnlineJoinScreen.IsWelcomePacketReceived = false;

            GameNetworkData.ReadPacket(ReaderOf(writer), null);

            // The slot (3) is kept for a client; offline counts as host, which always reads 0.
            Assert.InRange(GameMenu.OnlineMatchMenu.CountdownEndTime - Data.GetRealTime(), 44000, 45000);
            // The limit of 2 is under the 3 participants, so the cap leaves it at 2.
            Assert.Equal(rules.PlayerLimit, GameNetwork.LobbyRules.PlayerLimit);
            Assert.Equal(GameDifficulty.Hard, GameNetwork.LobbyRules.BotDifficulty);
            Assert.True(GameMenu.OnlineJoinScreen.IsWelcomePacketReceived);

            // Client settings as GameNetwork.SendClientSettings writes them; -1 is "Random".
            var info = new GameNetwork.PlayerInfo(1);
            writer = new PacketWriter();
            GameNetworkData.WriteMessageType(writer, DataMessageType.ClientSettings);
            // The character is 2 and the level is -1, each a signed byte.
            writer.Write((sbyte)2);
            writer.Write((sbyte)-1);

            // Sender puts info in the gamer's Tag, which is where the read settings land.
            GameNetworkData.ReadPacket(ReaderOf(writer), Sender(info));

            Assert.Equal(2, info.MatchSettings.SelectedCharacterID);
            Assert.Equal(-1, info.MatchSettings.SelectedLevelID);
            Assert.True(info.InWaiting);
        }

        [Fact]
        public void MatchRules_RoundTripEveryEntrantAndTheStartTime_AndMakeTheMatchReady()
        {
            var rules = new MatchRules { Mode = MatchMode.Survival, IsTeamBattle = true, Difficulty = GameDifficulty.Easy, LevelId = -1 };
            // Example: entrant 1 is enabled, human, with character -1 and team 1. Entrant 5 is
            // disabled, a bot, with character 1 and team 1.
            for (int i = 0; i < rules.Entrants.Count; i++)
            {
                rules.Entrants[i].IsDisabled = i >= 4;
                rules.Entrants[i].IsBot = i >= 2;
                rules.Entrants[i].CharacterID = i == 1 ? -1 : i % 4;
                rules.Entrants[i].TeamID = i % 2;
            }
            // The start time is set before the write and zeroed before the read, so 123456
            // afterwards can only come from the packet.
            GameMenu.OnlineMatchMenu.StartTime = 123456;
            var writer = new PacketWriter();
            GameNetworkData.WriteMatchRules(writer, rules);
            // The menu state is reset so each assertion proves the read restored it.
            GameMenu.OnlineMatchMenu.MatchRules = new MatchRules();
            GameMenu.OnlineMatchMenu.StartTime = 0;
            GameMenu.OnlineMatchMenu.IsMatchReady = false;

            GameNetworkData.ReadPacket(ReaderOf(writer), null);

            MatchRules read = GameMenu.OnlineMatchMenu.MatchRules;
            Assert.Equal((MatchMode.Survival, true, GameDifficulty.Easy, -1), (read.Mode, read.IsTeamBattle, read.Difficulty, read.LevelId));
            Assert.Equal(rules.Entrants.Select(e => (e.IsDisabled, e.IsBot, e.CharacterID, e.TeamID)), read.Entrants.Select(e => (e.IsDisabled, e.IsBot, e.CharacterID, e.TeamID)));
            Assert.Equal(123456, GameMenu.OnlineMatchMenu.StartTime);
            Assert.True(GameMenu.OnlineMatchMenu.IsMatchReady);
        }

        [Fact]
        public void Turns_CarryChangedControlsAndEverySixtiethFrameTheFullState_AndClientControlsReachTheHost()
        {
            // One scene with two fighters makes turns that hold two character entries. The shared
            // statics are cleared here and again in finally.
            var scene = new Scene();
            Character host = GameRuleTests.MakeFighter(StatSet.Felix), guest = GameRuleTests.MakeFighter(StatSet.Felix);
            scene.Characters.Add(host);
            scene.Characters.Add(guest);
            GameScene.Scenes.Clear();
            GameScene.Scenes.Add(scene);
            GameNetwork.TurnQueue.Clear();
            GameNetwork.LastSentTurn = null;
            try
            {
                host.Position = new Vector3(-450, 80.5f, 12);
                guest.Status.Hp = 61;
                var writer = new PacketWriter();
                // The full turn is stored as LastSentTurn before the partial turn is built.
                GameNetwork.LastSentTurn = GameNetworkData.GetNewGameTurn(true);
                GameNetworkData.WriteDataPacketFromServer(writer, GameNetwork.LastSentTurn);
                // Only the guest's controls change before the next, partial turn.
                guest.Control.State.Axis = new Vector2(-1, 0);
                guest.Control.State.IsBDown = true;
                NetGameTurn partial = GameNetworkData.GetNewGameTurn(false);
                GameNetworkData.WriteDataPacketFromServer(writer, partial);
                // The scene is changed after writing, so the values checked below must come from
                // the packet bytes.
                host.Position = Vector3.Zero;
                guest.Status.Hp = 100;

                PacketReader reader = ReaderOf(writer);
                // Both packets share one stream. Each read takes one packet and queues its turn in
                // order.
                GameNetworkData.ReadPacket(reader, null);
                GameNetworkData.ReadPacket(reader, null);

                NetGameTurn full = GameNetwork.TurnQueue.Dequeue(), second = GameNetwork.TurnQueue.Dequeue();
                Assert.True(full.IsFull && full.CharacterData.All(d => d.HasChanged));
                Assert.Equal(new Vector3(-450, 80.5f, 12), full.CharacterData[0].FullData.Position);
                Assert.Equal(61, full.CharacterData[1].FullData.Hp);
                Assert.False(second.IsFull);
                Assert.False(second.CharacterData[0].HasChanged);
                Assert.True(second.CharacterData[1].HasChanged);
                Assert.Equal(guest.Control.State, second.CharacterData[1].ControllerState);
                // Position equal to Length means the two reads used every byte.
                Assert.Equal(reader.Length, reader.Position);

                // A client's controls, read on the host into that gamer's info.
                var info = new GameNetwork.PlayerInfo(1);
                var state = new ControllerState { Axis = new Vector2(0.5f, -1), IsADown = true, IsLDown = true };
                writer = new PacketWriter();
                GameNetworkData.WriteControlPacketFromClient(writer, state);
                GameNetworkData.ReadPacket(ReaderOf(writer), Sender(info));
                // The axis is checked against GetNetworkAxis of the sent value, not the raw
                // vector.
                Assert.Equal(GameNetworkData.GetNetworkAxis(state.Axis), info.GameInfo.ControlState.Axis);
                Assert.True(info.GameInfo.ControlState.IsADown && info.GameInfo.ControlState.IsLDown && !info.GameInfo.ControlState.IsBDown);
            }
            finally
            {
                // The global scene, queue and last turn are restored even if an assertion fails.
                GameScene.Scenes.Clear();
                GameNetwork.TurnQueue.Clear();
                GameNetwork.LastSentTurn = null;
            }
        }
    }
}
