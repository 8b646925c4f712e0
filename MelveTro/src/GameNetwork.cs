/*
 * Runs the online side of a match and its lobby on top of the XNA networking session, kept in one
 * set of static fields. The game calls UpdateNetworkData to drain incoming packets into
 * GameNetworkData.ReadPacket, and UpdateNetGame once per frame to run the turn exchange. In that
 * exchange the host gathers inputs, simulates, and every UpdateInputFrameSpeed frames broadcasts a
 * NetGameTurn. Clients send their controller state and apply queued turns at the same cadence.
 * Session lifetime runs through CreateSession or JoinSession, the
 * GamerJoined/GamerLeft/GameEnded/SessionEnded handlers and EndNetworkSession. Every outgoing
 * message is built in one shared PacketWriter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Vulpine;
using Vulpine.Input;
using Vulpine.Character;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

using System.IO;
using System.Net.Sockets;

namespace MelveTro
{
    public static class GameNetwork
    {
        /// <summary>
        /// Character and level picks that SendClientSettings reports to the host.
        /// </summary>
        public static int LobbyCharacterID = 0;
        public static int LobbyLevelID = 0;
        public static LobbyHostRules LobbyRules = new LobbyHostRules();
        public static bool IsSignedInOnline = false;
        /// <summary>
        /// Passed to NetworkSession.Create as the private slot count by both CreateNetworkSession
        /// and CreateSession; maxPlayers is used only by CreateNetworkSession.
        /// </summary>
        private static int privateGamerSlots = 0;
        private static int maxPlayers = 8;
        /// <summary>
        /// Cleared at the start of every UpdateNetGame and set by UpdateNetworkTurns when the turn
        /// exchange must wait for data, which suspends turn counting and enemy updates for that
        /// frame.
        /// </summary>
        public static bool IsStalled = false;


        /// <summary>
        /// Frames between two network turns: the host sends one turn and the client applies one
        /// turn each time turnUpdateCounter reaches this value.
        /// </summary>
        public const int UpdateInputFrameSpeed = 3;
        public static int SessionStartStamp = 0;
        public static int DebugNetLatency = 0;
        public static int RecieveGap = 0;
        public static int SendGap = 0;

        /// <summary>
        /// Time at which the client last sent its controls, used with lastClientControlState to
        /// send again only on a change or after a fixed gap.
        /// </summary>
        public static double clientControlSendStamp;
        /// <summary>
        /// Counts unstalled frames since the last turn was sent (host) or applied (client);
        /// fullSendCounter counts host frames toward the next full-state turn.
        /// </summary>
        public static int turnUpdateCounter;
        public static int fullSendCounter;

        private static ControllerState lastClientControlState;



        /// <summary>
        /// Host's own controller states, delayed by a number of turns that grows with AveragePing
        /// before they reach the host's character.
        /// </summary>
        public static Queue<ControllerState> ServerControlQueue = new Queue<ControllerState>();
        /// <summary>
        /// Turns received by a client that are waiting to be applied, one per UpdateInputFrameSpeed
        /// frames.
        /// </summary>
        public static Queue<NetGameTurn> TurnQueue = new Queue<NetGameTurn>();

        public static NetGameTurn LastSentTurn = null;
        public static string NetStatus = "";

        /// <summary>
        /// Shared by every send method, so each message must be written completely and sent before
        /// the next one is started.
        /// </summary>
        private static PacketWriter packetWriter = new PacketWriter();
        private static PacketReader packetReader = new PacketReader();

        public static NetworkSessionType SessionType = NetworkSessionType.PlayerMatch;
        private static System.IO.TextWriter netlog;



        /// <summary>
        /// Links a player to the character they control in the current scene and the controller
        /// state last received for them.
        /// </summary>
        public class PlayerGameInfo
        {
            // This is the player character in scene.
            public Character Character;
            public ControllerState ControlState;
        }
        /// <summary>
        /// Stored in each NetworkGamer.Tag. The host creates one in GamerJoined, and other code
        /// reads it back with an "as" cast.
        /// </summary>
        public class PlayerInfo
        {
            public int ID;
            // This is for displaying outside of a match.
            public PlayerMatchSettings MatchSettings;
            // This is for displaying in a match, and keeping track of the player.
            public PlayerGameInfo GameInfo;
            // Lobby Rooms may have more players than maximum participants, so we need to keep track
            // those who just spectating.
            public bool InWaiting;

            public PlayerInfo(int id)
            {
                ID = id;
                GameInfo = new PlayerGameInfo();
            }
        }
        /// <summary>
        /// Per-frame entry point. It does nothing without a session, checks for a lost connection,
        /// picks the frame rate, and runs the turn exchange only while a game is being played.
        /// </summary>
        public static void UpdateNetGame()
        {
            IsStalled = false;
            bool connected = NetSession != null;
            if (!connected) return;

            // Determine if the client should be updated
            bool updateMatch = connected && GameManager.InGame && NetSession.SessionState == NetworkSessionState.Playing;
            CheckDisconnect();
            // Speed up the client so it can catch up
            if (connected && !IsHost && TurnQueue.Count > 1)
            {
                Program.Game.TargetElapsedTime = TimeSpan.FromMilliseconds(14.2857142857142857142857142857);
            }
            else
            {
                Program.Game.TargetElapsedTime = TimeSpan.FromMilliseconds(16.6666666666666666666666666666);
            }

            if (updateMatch) UpdateNetworkTurns(connected, ref IsStalled);
            else IsStalled = false;
            // Only the host runs enemy AI, and not on a stalled frame, so clients see enemies only
            // through received turns.
            if (updateMatch && IsHost && !IsStalled) GameIntelligence.UpdateEnemies(GameScene.Scenes[0]);
        }
        /// <summary>
        /// Runs one frame of the turn exchange. Ping is measured before UpdateSends because the
        /// host input delay depends on it. The client then applies the next turn when one is due,
        /// or stalls if none has arrived. The host stalls when no data has come from clients for
        /// more than 100 GetRealTime units. Once the session has ended, nothing stalls.
        /// </summary>
        private static void UpdateNetworkTurns(bool connected, ref bool gameStalled)
        {

            if (Debug.IsNetworkHalted) gameStalled = true;


            UpdatePing();
            UpdateSends();
            // A client applies at most one turn per call, and only after UpdateInputFrameSpeed
            // unstalled frames. With a value of 3 and a steady stream, that is one turn every
            // third frame.
            if (!IsHost && turnUpdateCounter >= UpdateInputFrameSpeed)
            {
                if (TurnQueue.Count > 0) // Pull data from queue at the same rate it is being received
                {
                    UpdateTurn(TurnQueue.Dequeue());

                    turnUpdateCounter = 0;
                    Debug.GameTurnsPerTurn = Debug.GameTurnCounter;
                    Debug.GameTurnCounter = 0;
                }
                else gameStalled = true;
            }
            if (IsHost && NetSession.RemoteGamers.Count > 0)
            {
                if (connected && Data.GetRealTime() - lastRecieveTimeStamp > 100) gameStalled = true;
            }
            if (GameSession.State == SessionState.Ended) gameStalled = false;



            if (IsHost)
            {
                // Counted on every host frame, stalled or not, so a stall brings the next
                // full-state turn closer.
                fullSendCounter++;
            }

            // Stalled frames do not advance the counter, so a turn is never sent or applied for a
            // frame the game did not simulate.
            if (!gameStalled)
            {
                // Update the counters
                turnUpdateCounter++;
                LogTurns();
            }
        }
        /// <summary>
        /// Sets AveragePing to the host's mean round-trip time over all remote gamers, cast to int
        /// (or 0 with none), or on a client to its round-trip time to the host.
        /// </summary>
        private static void UpdatePing()
        {
            // Update ping for the Host
            AveragePing = 0;
            if (IsHost)
            {
                int count = 0;
                foreach (var p in session.RemoteGamers)
                {
                    count++;
                    AveragePing += p.RoundtripTime.Milliseconds;
                }
                if (count > 0)
                {
                    AveragePing = (int)(AveragePing / (float)count);
                }
            }
            // Update ping for a client
            else AveragePing = session.Host.RoundtripTime.Milliseconds;
        }
        /// <summary>
        /// Host side: every UpdateInputFrameSpeed frames it applies delayed host input and each
        /// remote player's last received controls, runs automation, and broadcasts a turn. Client
        /// side: it sends controls only when no more than 20 turns are waiting.
        /// </summary>
        private static void UpdateSends()
        {
            if (IsHost)
            {
                if (turnUpdateCounter >= UpdateInputFrameSpeed)
                {
                    Character serverChar = GameScene.Scenes[0].Characters[0];
                    Character clientChar = GameScene.Scenes[0].Characters[1];

                    // Update Server Control
                    ServerControlQueue.Enqueue(GameManager.MainGameController.State);
                    // Each queued entry stands for one send, about 50 (3 frames at 16.67). States
                    // are released only once the queue holds more than AveragePing / 50 entries
                    // after the first. With ping 120: counts 1 to 3 give 0, 50 and 100 (none reach
                    // 120), so nothing is released. At 4, 150 ≥ 120 releases one, leaving 3
                    // queued, so the host's own input lags by about three sends. With ping 0 each
                    // state is released at once.
                    while ((ServerControlQueue.Count - 1) * 50d >= AveragePing)
                    {
                        serverChar.Control.State = ServerControlQueue.Dequeue();
                    }

                    // Update Client Control
                    foreach (NetworkGamer g in session.RemoteGamers)
                    {
                        var info = g.Tag as PlayerInfo;
                        // In debug builds a gamer with no character is given the one from
                        // Debug.GetOtherCharacter before its controls are applied.
                        if (Debug.IsDebugEnabled && info.GameInfo.Character == null)
                        {
                            info.GameInfo.Character = Debug.GetOtherCharacter();
                        }
                        info.GameInfo.Character.Control.State = info.GameInfo.ControlState;
                    }
                    GameIntelligence.UpdateAutomation(GameScene.Scenes[0].Characters);

                    // Send data across the network
                    bool send_all = fullSendCounter >= 60;
                    SendDataToClients(send_all);

                    Debug.GameTurnsPerTurn = Debug.GameTurnCounter;
                    Debug.GameTurnCounter = 0;
                    turnUpdateCounter = 0;
                    if (send_all) fullSendCounter = 0;
                }
            }
            else
            {
                // Sending is paused when more than 20 turns are waiting, so a client that has
                // fallen behind stops adding input until it catches up.
                if (TurnQueue.Count <= 20)
                {
                    double realtime = Data.GetRealTime();
                    // Sends when at least 66.67 units (four 60 Hz frames) have passed since the
                    // last send, or when the controller state differs from the last one sent by
                    // the != operator.
                    if (realtime - clientControlSendStamp >= 66.66666666666667 || GameManager.MainGameController.State != lastClientControlState)
                    {
                        SendControlsToServer(GameManager.MainGameController.State);
                        clientControlSendStamp = realtime;
                        lastClientControlState = GameManager.MainGameController.State;
                    }
                }
            }
        }
        /// <summary>
        /// Applies one received turn. Changed entries set that character's controls, and set its
        /// dead flag only when the entry says dead. Full turns overwrite each character through
        /// FullData.Unload. Characters 0 and 1 are the host's and the other player's, so the scene
        /// must hold at least two.
        /// </summary>
        private static void UpdateTurn(NetGameTurn turn)
        {

            Character serverChar = GameScene.Scenes[0].Characters[0];
            Character clientChar = GameScene.Scenes[0].Characters[1];
            Vector3 oldserverpos = serverChar.Position;
            Vector3 oldclientpos = clientChar.Position;
            Vector3 oldServerVel = serverChar.Velocity;

            // Update all character data
            foreach (NetTurnCharacterData d in turn.CharacterData)
            {
                if (d.HasChanged)
                {
                    d.Character.Control.State = d.ControllerState;
                    if (d.IsDead) d.Character.IsDead = d.IsDead;
                }
                if (turn.IsFull)
                {
                    d.FullData.Unload(d.Character);
                }
            }
            // After a full turn, the debug fields record how far the host's and other player's
            // characters were moved and how much the host character's velocity changed.
            if (turn.IsFull)
            {
                Debug.FloatTestA = oldserverpos;
                Debug.FloatTestB = serverChar.Position;
                Debug.ClientPositionDif = Vector3.Distance(serverChar.Position, oldserverpos);
                Debug.ClientPositionDif2 = Vector3.Distance(clientChar.Position, oldclientpos);
                Debug.ClientVelocityDif = Vector3.Distance(serverChar.Velocity, oldServerVel);
            }
        }

        /// <summary>
        /// A session that vanished during a game or the pause menu is treated as a disconnect.
        /// </summary>
        private static void CheckDisconnect()
        {
            if (GameManager.InGame || GameMenu.IsPaused)
            {
                if (!IsOnline)
                {
                    Disconnect(null, null);
                }
            }
        }
        /// <summary>
        /// Also a sign-out event handler. A null argument forces the disconnect, while a real event
        /// acts only when the main player signed out. The disconnection screen is shown only if the
        /// player was marked as signed in online, and the flag is then cleared.
        /// </summary>
        public static void Disconnect(object sender, SignedOutEventArgs e)
        {
            if (e == null || e.Gamer.PlayerIndex == GameManager.Player.PlayerIndex)
            {
                EndNetworkSession();

                if (IsSignedInOnline) GameMenu.StartMenu(MenuType.OnlineDisconnectionScreen, FadeSpeed.Instant);

                IsSignedInOnline = false;
            }
        }

        public enum PeerEvent
        {
            Join, Leave
        }
        public enum SessionProperty
        {
            MatchType, BotDifficulty, Participants, GamerLimit
        }

        /// <summary>
        /// Character and level picks shown for a player outside a match.
        /// </summary>
        public struct PlayerMatchSettings
        {
            public int SelectedCharacterID;
            public int SelectedLevelID;
        }
        private static void LogTurns()
        {
        }
        //Lobby rules (MatchType, Participants, PlayerLimit)
        public enum LobbyMatchType
        {
            Survival,
            BattleRoyal,
            TeamSurvival,
            TeamBattleRoyal,
            Conquest
        }
        /// <summary>
        /// Maps a match mode and team flag to a description. Any mode not listed keeps the
        /// BattleRoyal default, and Conquest ignores the team flag.
        /// </summary>
        public static string GetLobbyMatchDescription(MatchMode mode, bool isTeamBattle)
        {
            LobbyMatchType type = LobbyMatchType.BattleRoyal;
            switch (mode)
            {
                case MatchMode.Survival:
                    type = isTeamBattle ? LobbyMatchType.TeamSurvival : LobbyMatchType.Survival;
                    break;
                case MatchMode.BattleRoyal:
                    type = isTeamBattle ? LobbyMatchType.TeamBattleRoyal : LobbyMatchType.BattleRoyal;
                    break;
                case MatchMode.Conquest:
                    type = LobbyMatchType.Conquest;
                    break;

            }
            
            return GetLobbyMatchDescription(type);
        }
        /// <summary>
        /// Returns null for any value outside the five named match types.
        /// </summary>
        public static string GetLobbyMatchDescription(LobbyMatchType type)
        {
            switch (type)
            {
                case LobbyMatchType.Survival: return "Last one standing wins";
                case LobbyMatchType.TeamSurvival: return "Last team standing wins";
                case LobbyMatchType.BattleRoyal: return "Player with the best score wins";
                case LobbyMatchType.TeamBattleRoyal: return "Team with the best score wins";
                case LobbyMatchType.Conquest: return "Convert all other players to win (3 Players Required)";
                default: return null;
            }
        }

        /// <summary>
        /// Wraps a GameRoomRules value held in a field, so each property reads or changes that
        /// stored copy in place, with enums cast to and from byte.
        /// </summary>
        public class LobbyHostRules
        {
            public GameRoomRules Rules;
            public LobbyMatchType MatchType { get { return (LobbyMatchType)Rules.MatchType; } set { Rules.MatchType = (byte)value; } }
            public GameDifficulty BotDifficulty { get { return (GameDifficulty)Rules.Difficulty; } set { Rules.Difficulty = (byte)value; } }
            public byte Participants { get { return Rules.Participants; } set { Rules.Participants = value; } }
            public byte PlayerLimit { get { return Rules.PlayerLimit; } set { Rules.PlayerLimit = value; } }

            /// <summary>
            /// Starts as battle royale on normal difficulty with 8 participants and a player limit
            /// of 4. Because the PlayerLimit getter caps it at Participants, the effective limit is
            /// 4.
            /// </summary>
            public LobbyHostRules()
            {
                MatchType = LobbyMatchType.BattleRoyal;
                BotDifficulty = GameDifficulty.Normal;
                Rules.Participants = 8;
                Rules.PlayerLimit = 4;
            }
        }
        #region Old Network Desugnated
        /// <summary>
        /// True from the moment FindSessions starts an asynchronous search until that search
        /// completes.
        /// </summary>
        public static bool IsSearchingForSession
        {
            get
            {
                // If they wont give me actual OnSearchComplete then atleast respect the check
                return findSessionResult != null && !findSessionResult.IsCompleted;
            }
        }
        #endregion
        #region QoL

        public static int AveragePing = 0;
        public static float lastRecieveTimeStamp;
        public static float lastSendTimeStamp;

        /// <summary>
        /// Moves a timestamp forward by one period of sendtarget per second (1000 / sendtarget),
        /// kept within one period after now. With sendtarget 20 the period is 50: a timestamp left
        /// in the past becomes now + 50. If it is more than 50 ahead, it is pulled back to now +
        /// 50. A target of zero or less leaves it unchanged.
        /// </summary>
        private static void UpdateTimer(ref int time, int sendtarget)
        {
            if (sendtarget <= 0) return;

            int mstarget = (int)(1000d / sendtarget);
            time += mstarget;
            if (time < Data.GetRealTime())
            {
                time = Data.GetRealTime() + mstarget;
            }
            if (time > Data.GetRealTime() + mstarget)
            {
                time = Data.GetRealTime() + mstarget;
            }
        }
        #endregion
        #region Old Network Code

        private static IAsyncResult findSessionResult=null;
        private static AvailableNetworkSessionCollection availableSessions;

        /// <summary>
        /// Leaves the current session, disposes of old search results, then starts an unfiltered
        /// asynchronous search whose results arrive in FindSessionEnd.
        /// </summary>
        public static void FindSessions()
        {
            // Leave whatever session we were previously in (if any).
            EndNetworkSession();

            // If we already  had some search results, get rid of them.
            if (availableSessions != null)
            {
                availableSessions.Dispose();
                availableSessions = null;
            }

            NetStatus = "Searching for Sessions";
            // Start asynchronously searching for sessions.
            findSessionResult = NetworkSession.BeginFind(
                                            SessionType,
                                            GetLocalNetworkGamers(),
                                            null, // no filters
                                            FindSessionEnd, null);
        }
        /// <summary>
        /// Turns each found session into a GameRoom for the lobby menu, reading the rules from the
        /// same SessionProperty slots that CreateSession fills. Only a network-unavailable failure
        /// is caught, and it shows an error screen that returns to the main menu.
        /// </summary>
        private static void FindSessionEnd(IAsyncResult asyncResult)
        {
            try
            {
                // Search for sessions.
                availableSessions = NetworkSession.EndFind(asyncResult);
                NetStatus = "Found " + availableSessions.Count + " Sessions";
                GameMenu.OnlineLobbyMenu.Rooms = new List<GameRoom>();
                foreach (AvailableNetworkSession session in availableSessions)
                {
                    GameRoom room = new GameRoom();
                    room.Host = session;
                    room.Title = session.HostGamertag;
                    room.Rules.MatchType = (byte)session.SessionProperties[(int)SessionProperty.MatchType];
                    room.Rules.Participants = (byte)session.SessionProperties[(int)SessionProperty.Participants];
                    room.Rules.PlayerLimit = (byte)session.SessionProperties[(int)SessionProperty.GamerLimit];
                    room.Rules.Difficulty = (byte)session.SessionProperties[(int)SessionProperty.BotDifficulty];
                    room.PlayerCount = (byte)session.CurrentGamerCount;
                    GameMenu.OnlineLobbyMenu.Rooms.Add(room);
                }
            }
            catch (NetworkNotAvailableException ex)
            {
                GameMenu.StartErrorScreen(ex.Message, MenuType.MainMenu);
            }
        }
        /// <summary>
        /// Callback for an asynchronous create; stores the new session and reports whether one was
        /// returned.
        /// </summary>
        public static void ServerCreated(IAsyncResult result)
        {
            session = NetworkSession.EndCreate(result);
            if (session != null)
            {
                NetStatus = "Network Session Created";
            }
            else NetStatus = "Could not create Session";
        }

        /// <summary>
        /// Only a connected client sends. Its state goes to the host in order but without the
        /// Reliable flag, so a lost packet is not resent. The timed resend in UpdateSends sends the
        /// state again later.
        /// </summary>
        public static void SendControlsToServer(ControllerState state)
        {

            if (session == null) return;
            if (session.IsHost) return;



            PacketWriter writer = packetWriter;
            GameNetworkData.WriteControlPacketFromClient(writer, state);
            SendData(writer, SendDataOptions.InOrder, session.Host);
        }
        /// <summary>
        /// Builds a new turn (full or not), serialises it and sends it reliably and in order to all
        /// gamers. The turn is kept in LastSentTurn.
        /// </summary>
        public static void SendDataToClients(bool full)
        {
            PacketWriter writer = packetWriter;
            NetGameTurn turn = GameNetworkData.GetNewGameTurn(full);
            GameNetworkData.WriteDataPacketFromServer(writer, turn);
            SendData(writer, SendDataOptions.InOrder | SendDataOptions.Reliable);
            LastSentTurn = turn;
        }

        /// <summary>
        /// Sends through the first local gamer who is the main player and is signed in to Live, or
        /// any such gamer on system link. If none qualifies, nothing is sent.
        /// </summary>
        public static void SendData(PacketWriter writer, SendDataOptions options, NetworkGamer recipient)
        {
            // Send data.

            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                // Send the data to every remote player.
                bool signed_in = SessionType == NetworkSessionType.SystemLink || gamer.SignedInGamer.IsSignedInToLive;
                if (signed_in && gamer.SignedInGamer.PlayerIndex == GameManager.MainPlayerIndex)
                {
                    gamer.SendData(writer, options, recipient);
                    break;
                }
            }
        }
        private static void SendData(PacketWriter writer, SendDataOptions options)
        {
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                bool signed_in = SessionType == NetworkSessionType.SystemLink || gamer.SignedInGamer.IsSignedInToLive;
                if (signed_in && gamer.SignedInGamer.PlayerIndex == GameManager.MainPlayerIndex)
                {
                    gamer.SendData(writer, options);
                    break;
                }
            }

        }


        #endregion
        #region Network Session Code
        public static NetworkSession NetSession { get { return session; } }
        /// <summary>
        /// Only the main player is ever registered with a session, so every session has one local
        /// gamer.
        /// </summary>
        public static List<SignedInGamer> GetLocalNetworkGamers()
        {
            List<SignedInGamer> builder = new List<SignedInGamer>();
            builder.Add(SignedInGamer.SignedInGamers[GameManager.MainPlayerIndex]);
            return builder;
        }
        /// <summary>
        /// Hosting path that does nothing if a session already exists. It uses the maxPlayers limit
        /// and no session properties, and turns off join-in-progress and host migration before
        /// hooking the session events.
        /// </summary>
        public static void CreateNetworkSession(NetworkSessionType sessionType)
        {
            if (session != null) return;

            NetStatus = "Now Hosting";
            session = NetworkSession.Create(
                                            sessionType,
                                            GetLocalNetworkGamers(),
                                            maxPlayers,
                                            privateGamerSlots,
                                            null);
            
            
            session.AllowJoinInProgress = false;
            session.AllowHostMigration = false;
            HandleSession();
            
        }
        /// <summary>
        /// Hooks the four session event handlers. Every new or joined session needs this, or joins,
        /// leaves and endings go unhandled.
        /// </summary>
        public static void HandleSession()
        {
            session.GamerJoined += GamerJoined;
            session.GamerLeft += GamerLeft;
            session.GameEnded += GameEnded;
            session.SessionEnded += SessionEnded;
        }
        /// <summary>
        /// Scans every gamer's PlayerInfo tag for the given ID; gamers with no tag are skipped.
        /// </summary>
        public static bool IsTakenID(int id)
        {
            for (int i = 0; i < session.AllGamers.Count; i++)
            {
                var gamer = session.AllGamers[i];
                var info = gamer.Tag as PlayerInfo;
                if (info != null && info.ID == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on every peer for each gamer who joins. Each local gamer stops sending voice to the
        /// newcomer, and the newcomer is announced unless it is local or the host.
        /// </summary>
        public static void GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            string str = e.Gamer.Gamertag + " has Joined the Session";
            NetStatus = (str);

            // Mute the player
            foreach (LocalNetworkGamer local in session.LocalGamers)
            {
                local.EnableSendVoice(e.Gamer, false);
            }

            if (!e.Gamer.IsLocal && !e.Gamer.IsHost)
            {
                AddNotificationMessage(str);
            }
            


            if (IsHost)
            {
                // Begin counting the match
                if (NetSession.RemoteGamers.Count == 1) GameMenu.OnlineMatchMenu.CountdownEndTime = Data.GetRealTime() + GameMenu.OnlineMatchMenu.DefaultWaitTime;


                // Give a new ID to the player
                int newID = 0;
                while (IsTakenID(newID))
                {
                    newID++;
                }

                e.Gamer.Tag = new PlayerInfo(newID);

                SendWelcomePacket(e.Gamer, newID);
            }

        }
        /// <summary>
        /// Announces remote non-host departures and hands a departing player's character to
        /// automatic control, so it stays in the match.
        /// </summary>
        public static void GamerLeft(object sender, GamerLeftEventArgs e)
        {
            string str = e.Gamer.Gamertag + " has Left the Session";
            NetStatus = (str);

            if (!e.Gamer.IsLocal && !e.Gamer.IsHost)
            {
                AddNotificationMessage(str);
            }


            PlayerInfo info = e.Gamer.Tag as PlayerInfo;
            // Hand the character over to automatic control when they leave
            if (info != null && info.GameInfo.Character != null)
            {
                info.GameInfo.Character.ControlType = ControlType.Automatic;
            }
        }

        /// <summary>
        /// The host clears every gamer's ready state when a game ends.
        /// </summary>
        public static void GameEnded(object sender, GameEndedEventArgs e)
        {
            if (IsHost) NetSession.ResetReady();
        }
        /// <summary>
        /// When the host ends the session outside a game, the player goes back to the lobby
        /// connection screen. Every other ending, including the host leaving mid-game, goes through
        /// Disconnect.
        /// </summary>
        public static void SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            switch (e.EndReason)
            {
                case NetworkSessionEndReason.HostEndedSession:
                    AddNotificationMessage("The host has left the session.");
                    break;
            }

            if (!GameManager.InGame && e.EndReason == NetworkSessionEndReason.HostEndedSession)
            {
                ReturnToLobby();
                return;
            }

            Disconnect(null, null);
        }
        /// <summary>
        /// Synchronous system-link search for one local gamer that joins the first session found
        /// and reports the outcome in NetStatus.
        /// </summary>
        public static void JoinNetworkSession()
        {
            // Leave whatever session we were previously in (if any).
            EndNetworkSession();

            AvailableNetworkSessionCollection sessions = NetworkSession.Find(NetworkSessionType.SystemLink, 1, null);

            if (sessions.Count > 0)
            {
                var availableSession = sessions[0];

                session = NetworkSession.Join(availableSession);
                if (session == null)
                {
                    NetStatus = "Debug Failed to Join Session " + availableSession.HostGamertag;
                }
                else NetStatus = "Debug Succesfully Joined " + availableSession.HostGamertag;
            }
            else NetStatus = "Debug Found no Sessions" + sessions.Count;
        }

        /// <summary>
        /// Can be called with no session. It also restores the normal frame time that UpdateNetGame
        /// may have shortened and resets the random state through Data.RandomReset.
        /// </summary>
        public static void EndNetworkSession()
        {
            NetStatus = "Session has Ended";
            if (session != null)
            {
                session.Dispose();
                session = null;
            }
            GameManager.ResetTargetElapsedTime();

            Data.RandomReset();
        }

        /// <summary>
        /// Writes only the analog axis with no message type, and sends it reliably from every local
        /// gamer.
        /// </summary>
        public static void SendControls()
        {
            packetWriter.Write(GameManager.MainGameController.Analog.Axis);
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                gamer.SendData(packetWriter, SendDataOptions.InOrder | SendDataOptions.Reliable);
            }
        }

        /// <summary>
        /// Reads back the single Vector2 that SendControls writes and applies it to the debug
        /// opponent.
        /// </summary>
        public static void ReadControls(PacketReader reader)
        {
            Debug.GetOtherCharacter().Control.State.Axis = reader.ReadVector2();
        }

        /// <summary>
        /// Drains every waiting packet for each local gamer before returning. Packets from local
        /// senders are dropped, and the rest go to GameNetworkData.ReadPacket.
        /// </summary>
        public static void UpdateNetworkData()
        {
            // read messages from the session
            NetworkGamer sender;
            if (NetSession == null) return;
            foreach (LocalNetworkGamer gamer in session.LocalGamers)
            {
                while (gamer.IsDataAvailable)
                {
                    gamer.ReceiveData(packetReader, out sender);

                    if (!sender.IsLocal)
                    {
                        GameNetworkData.ReadPacket(packetReader, sender);
                    }
                }
            }
        }
        #endregion
        public static bool IsJoiningSession { get { return joinResult != null && !joinResult.IsCompleted; } }
        public static bool IsOnline { get { return NetSession != null; } }
        /// <summary>
        /// With no session this is true, so offline play follows the host's paths.
        /// </summary>
        public static bool IsHost { get { return !IsOnline || NetSession.IsHost; } }



        private static   NetworkSession session;
        /// <summary>
        /// Ends any current session, then creates one with the lobby rules published as session
        /// properties. Finders read these in FindSessionEnd. The gamer limit passed to the network
        /// is the rules' PlayerLimit, which is capped at Participants.
        /// </summary>
        public static void CreateSession()
        {
            EndNetworkSession();
            NetStatus = "Creating Session";
            int owngamerlimit = LobbyRules.PlayerLimit;

            NetworkSessionProperties properties = new NetworkSessionProperties();

            properties[(int)SessionProperty.MatchType] = (int)LobbyRules.MatchType;
            properties[(int)SessionProperty.BotDifficulty] = (int)LobbyRules.BotDifficulty;
            properties[(int)SessionProperty.Participants] = LobbyRules.Participants;
            properties[(int)SessionProperty.GamerLimit] = owngamerlimit;

            session = NetworkSession.Create(SessionType, GetLocalNetworkGamers(), owngamerlimit, privateGamerSlots, properties);

            session.GamerJoined += GamerJoined;
            session.GamerLeft += GamerLeft;
            session.GameEnded += GameEnded;
            session.SessionEnded += SessionEnded;
            NetStatus = session != null ? "Created Session Succesfully" : "Failed to Create Session";
        }
        private static IAsyncResult joinResult;
        /// <summary>
        /// Starts an asynchronous join that finishes in EndJoin; IsJoiningSession stays true until
        /// it completes. An exception thrown while starting is swallowed, leaving only the "Joining
        /// Session" status.
        /// </summary>
        public static void JoinSession(AvailableNetworkSession host)
        {
            NetStatus = "Joining Session";
            try
            {
                joinResult = NetworkSession.BeginJoin(host, EndJoin, null);
            }
            catch { }
        }
        /// <summary>
        /// On success it hooks the session events, clears on-screen messages and announces the
        /// host. Any failure only sets NetStatus.
        /// </summary>
        public static void EndJoin(IAsyncResult result)
        {
            try
            {
                session = NetworkSession.EndJoin(result);
                HandleSession();
                NetStatus = "Joined Session: " + session.Host.Gamertag;
                GamePresentation.MessageTextItems.Clear();
                AddNotificationMessage("Joined " + session.Host.Gamertag);

            }
            catch
            {
                NetStatus = "Failed to Join Session";
            }
        }


        /// <summary>
        /// Shifts every shown message down by 20 and adds the new one centred at height 80 with a
        /// lifetime of 2500, so the newest message is always on top.
        /// </summary>
        public static void AddNotificationMessage(string str)
        {
            for (int i = 0; i < GamePresentation.MessageTextItems.Count; i++)
            {
                GamePresentation.MessageTextItems[i].Text.Y += 20;
            }
            SpecialText item = new SpecialText(new Vulpine.Text(TextFont.FelixFont, str, 0.8f, new Vector2(GameManager.GetScreenWidth() / 2f, 80f), new Vector2(0.5f, 1f), ColorSet.White), 2500);
            GamePresentation.MessageTextItems.Add(item);
        }
        /// <summary>
        /// The host's first message to a new gamer, sent reliably to that gamer alone. It holds the
        /// message type, the assigned ID cast to a byte, the time left on the countdown, and the
        /// room rules. A reader must take them in that order.
        /// </summary>
        public static void SendWelcomePacket(NetworkGamer newGamer, int clientID)
        {
            PacketWriter pw = packetWriter;
            
            GameNetworkData.WriteMessageType(pw, DataMessageType.WelcomePacket);
            pw.Write((byte)clientID);
            pw.Write(GameMenu.OnlineMatchMenu.CountdownEndTime - Data.GetRealTime());


            GameNetwork.LobbyRules.Rules.Write(pw);


            SendData(pw, SendDataOptions.Reliable, newGamer);
        }
        /// <summary>
        /// Sends the client's character and level choices to the host as signed bytes, after a
        /// ClientSettings message type.
        /// </summary>
        public static void SendClientSettings()
        {
            
            GameNetworkData.WriteMessageType(packetWriter, DataMessageType.ClientSettings);
            packetWriter.Write((sbyte)LobbyCharacterID);
            packetWriter.Write((sbyte)LobbyLevelID);
            SendData(packetWriter, SendDataOptions.Reliable, NetSession.Host);
        }
        public static void SendMatchRules(MatchRules rules)
        {
            GameNetworkData.WriteMatchRules(packetWriter, rules);
            SendData(packetWriter, SendDataOptions.Reliable);
        }
        public static void ReturnToLobby()
        {
            GameMenu.StartMenu(MenuType.OnlineLobbyConnectionScreen, FadeSpeed.Instant);
        }

        /// <summary>
        /// Restarts the room countdown, extended by the awards wait when awards are shown. The host
        /// also marks every gamer as no longer waiting and ends the network game. Every gamer must
        /// carry a PlayerInfo tag at this point.
        /// </summary>
        public static void ReturnToRoom(bool awards)
        {
            GameMenu.OnlineMatchMenu.CountdownEndTime = Data.GetRealTime() + GameMenu.OnlineMatchMenu.DefaultWaitTime;
            if (awards)
            {
                GameMenu.OnlineMatchMenu.CountdownEndTime += GameMenu.AwardsMenu.DefaultAwardWait;
            }

            if (IsHost)
            {
                foreach (var gamer in NetSession.AllGamers)
                {
                    var info = gamer.Tag as PlayerInfo;
                    info.InWaiting = false;
                }
                NetSession.EndGame();
            }
            if (awards)
                GameMenu.StartMenu(MenuType.AwardsMenu, FadeSpeed.Instant, MenuStyle.InGame);
            else GameMenu.StartMenu(MenuType.OnlineCharacterSelect, FadeSpeed.Normal);
        }


        /// <summary>
        /// Unlike Disconnect, always ends the session and shows the disconnection screen.
        /// </summary>
        public static void Disconnection()
        {
            EndNetworkSession();

            GameMenu.StartMenu(MenuType.OnlineDisconnectionScreen, FadeSpeed.Instant);
        }
    }
}
