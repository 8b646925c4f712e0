// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): NetworkSession, written from the game's calls.
// Sessions meet between game processes on this machine over 127.0.0.1 only. The host is the hub:
// it listens on a port it advertises (see SessionAdvert), clients connect to it, and it relays what
// clients send each other. Reading threads only queue messages; Update handles them and raises events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A multiplayer session. Its events are raised from <see cref="Update"/>.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        private static readonly TimeSpan PingInterval = TimeSpan.FromMilliseconds(250);

        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly Queue<Action> pendingEvents = new Queue<Action>();
        private readonly Queue<LinkIncoming> incoming = new Queue<LinkIncoming>();
        // On the host, one link per joined client; on a client, the link to the host.
        private readonly List<NetworkLink> links = new List<NetworkLink>();
        private readonly int privateGamerSlots;
        private TcpListener listener;
        private string advertText;
        private byte nextId;
        private long lastPing;
        private bool disposed;

        private NetworkSession(NetworkSessionType sessionType, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            SessionType = sessionType;
            MaxGamers = maxGamers;
            this.privateGamerSlots = privateGamerSlots;
            SessionProperties = sessionProperties ?? new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>(allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);
        }

        /// <summary>True while a BeginJoin callback runs, so that no event is raised before it has subscribed.</summary>
        internal volatile bool HoldEvents;

        /// <summary>
        /// Hosts a new session with the given local profiles; the first is the host. Unless the
        /// session is Local, it is advertised to the other processes of this machine.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            NetworkSession session = new NetworkSession(sessionType, maxGamers, privateGamerSlots, sessionProperties);
            foreach (SignedInGamer signedInGamer in localGamers)
            {
                session.AddGamer(new LocalNetworkGamer(session, session.nextId++, signedInGamer, session.allGamers.Count == 0));
            }
            session.Host = session.allGamers[0];
            if (sessionType != NetworkSessionType.Local)
            {
                session.listener = new TcpListener(IPAddress.Loopback, 0);
                session.listener.Start();
                Thread thread = new Thread(session.AcceptClients);
                thread.IsBackground = true;
                thread.Start();
                session.Advertise();
            }
            return session;
        }

        /// <summary>Finishes a BeginCreate.</summary>
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((NetworkAsyncResult)result).End();
        }

        /// <summary>
        /// Searches this machine for hosted sessions of the type, waiting for the result. Each value
        /// set in searchProperties must match the session's.
        /// </summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            foreach (SessionAdvert advert in SessionAdvert.ReadAll())
            {
                bool matches = advert.SessionType == sessionType && advert.Joinable;
                for (int i = 0; matches && searchProperties != null && i < advert.Properties.Length; i++)
                {
                    matches = searchProperties[i] == null || searchProperties[i] == advert.Properties[i];
                }
                if (matches)
                {
                    found.Add(new AvailableNetworkSession(advert));
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>Starts a search for sessions; the callback runs when it is done.</summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return NetworkAsyncResult.Start(() => Find(sessionType, 1, searchProperties), callback, asyncState);
        }

        /// <summary>Finishes a BeginFind: the sessions found.</summary>
        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((NetworkAsyncResult)result).End();
        }

        /// <summary>
        /// Joins a found session with the signed-in profile, waiting for the result. Throws
        /// NetworkSessionJoinException when the session is full, in progress or gone.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            SignedInGamer signedInGamer = Gamer.SignedInGamers[0];
            NetworkLink link = null;
            LinkIncoming answer;
            try
            {
                link = NetworkLink.Connect(availableSession.Port);
                link.Write(LinkMessage.Hello, NetworkLink.Body(w => w.Write(signedInGamer.Gamertag)));
                link.SetReadTimeout(10000);
                answer = link.Read();
                link.SetReadTimeout(0);
            }
            catch (Exception)
            {
                link?.Close();
                throw new NetworkSessionJoinException("The session is no longer available.");
            }
            BinaryReader reader = new BinaryReader(new MemoryStream(answer.Body));
            if (answer.Kind != LinkMessage.Welcome)
            {
                link.Close();
                throw new NetworkSessionJoinException(reader.ReadString());
            }
            byte ownId = reader.ReadByte();
            NetworkSessionType sessionType = (NetworkSessionType)reader.ReadByte();
            NetworkSessionState state = (NetworkSessionState)reader.ReadByte();
            int maxGamers = reader.ReadInt32();
            NetworkSessionProperties properties = new NetworkSessionProperties();
            for (int i = 0; i < 8; i++)
            {
                properties[i] = reader.ReadBoolean() ? reader.ReadInt32() : null;
            }
            NetworkSession session = new NetworkSession(sessionType, maxGamers, 0, properties);
            session.SessionState = state;
            for (int count = reader.ReadByte(); count > 0; count--)
            {
                byte id = reader.ReadByte();
                string gamertag = reader.ReadString();
                bool isReady = reader.ReadBoolean();
                bool isHost = reader.ReadBoolean();
                NetworkGamer gamer = id == ownId ? new LocalNetworkGamer(session, id, signedInGamer, false) : new NetworkGamer(session, id, gamertag, isHost);
                gamer.SetReady(isReady);
                session.AddGamer(gamer);
                if (isHost)
                {
                    session.Host = gamer;
                }
            }
            session.links.Add(link);
            link.StartReading(session.incoming);
            return session;
        }

        /// <summary>Starts joining a found session; the callback runs when it is done.</summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return NetworkAsyncResult.Start(() =>
            {
                NetworkSession session = Join(availableSession);
                session.HoldEvents = true;
                return session;
            }, callback, asyncState);
        }

        /// <summary>Finishes a BeginJoin: the joined session. Throws when the join failed.</summary>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)((NetworkAsyncResult)result).End();
        }

        /// <summary>The kind of session.</summary>
        public NetworkSessionType SessionType { get; }

        /// <summary>Most gamers the session takes.</summary>
        public int MaxGamers { get; }

        /// <summary>The values the host advertises.</summary>
        public NetworkSessionProperties SessionProperties { get; }

        /// <summary>Every gamer in the session.</summary>
        public GamerCollection<NetworkGamer> AllGamers { get; }

        /// <summary>The gamers of this machine.</summary>
        public GamerCollection<LocalNetworkGamer> LocalGamers { get; }

        /// <summary>The gamers of other machines.</summary>
        public GamerCollection<NetworkGamer> RemoteGamers { get; }

        /// <summary>The hosting gamer.</summary>
        public NetworkGamer Host { get; private set; }

        /// <summary>True when this machine hosts the session.</summary>
        public bool IsHost
        {
            get { return Host != null && Host.IsLocal; }
        }

        /// <summary>True when every gamer is ready.</summary>
        public bool IsEveryoneReady
        {
            get
            {
                foreach (NetworkGamer gamer in allGamers)
                {
                    if (!gamer.IsReady)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>Lobby, Playing or Ended.</summary>
        public NetworkSessionState SessionState { get; private set; }

        /// <summary>Whether gamers may join while a game is running.</summary>
        public bool AllowJoinInProgress { get; set; }

        /// <summary>Whether another machine takes over when the host leaves: none does here.</summary>
        public bool AllowHostMigration { get; set; }

        /// <summary>Bytes sent per second: not counted.</summary>
        public int BytesPerSecondSent { get; private set; }

        /// <summary>Bytes received per second: not counted.</summary>
        public int BytesPerSecondReceived { get; private set; }

        /// <summary>Raised from Update when a gamer joins: the host's own gamers after Create, every gamer already there and itself on a joining client.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary>Raised from Update when a gamer leaves or its machine is lost.</summary>
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>Raised from Update on a client when the host ends the session or is lost.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        /// <summary>Raised from Update when the game ends and the session returns to its lobby.</summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>The host starts the game: the session goes from Lobby to Playing on every machine.</summary>
        public void StartGame()
        {
            ChangeState(NetworkSessionState.Playing);
        }

        /// <summary>The host ends the game: the session returns to Lobby on every machine.</summary>
        public void EndGame()
        {
            ChangeState(NetworkSessionState.Lobby);
        }

        /// <summary>Marks every gamer not ready.</summary>
        public void ResetReady()
        {
            foreach (NetworkGamer gamer in allGamers)
            {
                gamer.IsReady = false;
            }
        }

        /// <summary>
        /// Handles what came from the other machines, measures round trips, keeps the advert up to
        /// date and raises the events.
        /// </summary>
        public void Update()
        {
            if (HoldEvents || disposed)
            {
                return;
            }
            while (true)
            {
                LinkIncoming message;
                lock (incoming)
                {
                    if (incoming.Count == 0)
                    {
                        break;
                    }
                    message = incoming.Dequeue();
                }
                if (IsHost)
                {
                    HandleOnHost(message, new BinaryReader(new MemoryStream(message.Body)));
                }
                else
                {
                    HandleOnClient(message, new BinaryReader(new MemoryStream(message.Body)));
                }
            }
            if (Stopwatch.GetElapsedTime(lastPing) >= PingInterval)
            {
                lastPing = Stopwatch.GetTimestamp();
                Broadcast(LinkMessage.Ping, NetworkLink.Body(w => w.Write(lastPing)), null);
            }
            Advertise();
            while (pendingEvents.Count > 0 && !disposed)
            {
                pendingEvents.Dequeue()();
            }
        }

        /// <summary>Leaves the session: a host ends it for everyone and withdraws its advert.</summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            if (IsHost)
            {
                Broadcast(LinkMessage.End, new byte[0], null);
            }
            disposed = true;
            SessionState = NetworkSessionState.Ended;
            pendingEvents.Clear();
            foreach (NetworkLink link in links)
            {
                link.Close();
            }
            links.Clear();
            if (listener != null)
            {
                listener.Stop();
                SessionAdvert.Remove();
            }
        }

        /// <summary>
        /// Delivers a packet from a local gamer: to one gamer, or to everyone (the sender included)
        /// when recipient is null. TCP keeps every packet, in order.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, byte[] packet, SendDataOptions options, NetworkGamer recipient)
        {
            Route(sender, recipient == null ? (short)-1 : recipient.Id, packet, null);
        }

        /// <summary>Tells the other machines a gamer's ready flag: a client for its own gamers, the host for any.</summary>
        internal void SendReady(NetworkGamer gamer)
        {
            if (gamer.IsLocal || IsHost)
            {
                Broadcast(LinkMessage.Ready, NetworkLink.Body(w => { w.Write(gamer.Id); w.Write(gamer.IsReady); }), null);
            }
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    new NetworkLink(listener.AcceptTcpClient()).StartReading(incoming);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Advertise()
        {
            if (listener != null)
            {
                advertText = SessionAdvert.Write(new SessionAdvert
                {
                    ProcessId = Environment.ProcessId,
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port,
                    SessionType = SessionType,
                    HostGamertag = Host.Gamertag,
                    CurrentGamerCount = allGamers.Count,
                    MaxGamers = MaxGamers,
                    PrivateGamerSlots = privateGamerSlots,
                    Joinable = SessionState == NetworkSessionState.Lobby || AllowJoinInProgress,
                    Properties = SessionProperties.ToArray(),
                }, advertText);
            }
        }

        private void HandleOnHost(LinkIncoming message, BinaryReader reader)
        {
            NetworkLink link = message.Link;
            NetworkGamer from = link.Gamer;
            switch (message.Kind)
            {
                case LinkMessage.Hello:
                    string refusal = allGamers.Count >= MaxGamers ? "The session is full."
                        : SessionState != NetworkSessionState.Lobby && !AllowJoinInProgress ? "The game has already started." : null;
                    if (refusal != null)
                    {
                        link.Write(LinkMessage.Reject, NetworkLink.Body(w => w.Write(refusal)));
                        link.Close();
                        break;
                    }
                    NetworkGamer gamer = new NetworkGamer(this, nextId++, reader.ReadString(), false);
                    link.Gamer = gamer;
                    Broadcast(LinkMessage.Joined, NetworkLink.Body(w => { w.Write(gamer.Id); w.Write(gamer.Gamertag); }), null);
                    AddGamer(gamer);
                    link.Write(LinkMessage.Welcome, NetworkLink.Body(w =>
                    {
                        w.Write(gamer.Id);
                        w.Write((byte)SessionType);
                        w.Write((byte)SessionState);
                        w.Write(MaxGamers);
                        for (int i = 0; i < 8; i++)
                        {
                            w.Write(SessionProperties[i].HasValue);
                            if (SessionProperties[i].HasValue)
                            {
                                w.Write(SessionProperties[i].Value);
                            }
                        }
                        w.Write((byte)allGamers.Count);
                        foreach (NetworkGamer each in allGamers)
                        {
                            w.Write(each.Id);
                            w.Write(each.Gamertag);
                            w.Write(each.IsReady);
                            w.Write(each.IsHost);
                        }
                    }));
                    links.Add(link);
                    break;
                case LinkMessage.Ready:
                    reader.ReadByte();
                    from.SetReady(reader.ReadBoolean());
                    Broadcast(LinkMessage.Ready, NetworkLink.Body(w => { w.Write(from.Id); w.Write(from.IsReady); }), link);
                    break;
                case LinkMessage.Data:
                    reader.ReadByte();
                    short to = reader.ReadInt16();
                    Route(from, to, reader.ReadBytes(message.Body.Length - 3), link);
                    break;
                case LinkMessage.Ping:
                    link.Write(LinkMessage.Pong, message.Body);
                    break;
                case LinkMessage.Pong:
                    from.RoundtripTime = Stopwatch.GetElapsedTime(reader.ReadInt64());
                    break;
                case LinkMessage.Closed:
                    if (links.Remove(link))
                    {
                        RemoveGamer(from);
                        Broadcast(LinkMessage.Left, new byte[] { from.Id }, null);
                    }
                    break;
            }
        }

        private void HandleOnClient(LinkIncoming message, BinaryReader reader)
        {
            switch (message.Kind)
            {
                case LinkMessage.Joined:
                    AddGamer(new NetworkGamer(this, reader.ReadByte(), reader.ReadString(), false));
                    break;
                case LinkMessage.Left:
                    NetworkGamer left = FindGamer(reader.ReadByte());
                    if (left != null)
                    {
                        RemoveGamer(left);
                    }
                    break;
                case LinkMessage.Ready:
                    FindGamer(reader.ReadByte())?.SetReady(reader.ReadBoolean());
                    break;
                case LinkMessage.State:
                    ChangeState((NetworkSessionState)reader.ReadByte());
                    break;
                case LinkMessage.Data:
                    NetworkGamer sender = FindGamer(reader.ReadByte());
                    short to = reader.ReadInt16();
                    if (sender != null)
                    {
                        Route(sender, to, reader.ReadBytes(message.Body.Length - 3), message.Link);
                    }
                    break;
                case LinkMessage.Ping:
                    message.Link.Write(LinkMessage.Pong, message.Body);
                    break;
                case LinkMessage.Pong:
                    Host.RoundtripTime = Stopwatch.GetElapsedTime(reader.ReadInt64());
                    break;
                case LinkMessage.End:
                    EndOnClient(NetworkSessionEndReason.HostEndedSession);
                    break;
                case LinkMessage.Closed:
                    if (SessionState != NetworkSessionState.Ended)
                    {
                        EndOnClient(NetworkSessionEndReason.Disconnected);
                    }
                    break;
            }
        }

        /// <summary>The host is gone: every remote gamer leaves, then the session ends.</summary>
        private void EndOnClient(NetworkSessionEndReason reason)
        {
            foreach (NetworkGamer gamer in remoteGamers.ToArray())
            {
                RemoveGamer(gamer);
            }
            SessionState = NetworkSessionState.Ended;
            foreach (NetworkLink link in links)
            {
                link.Close();
            }
            links.Clear();
            pendingEvents.Enqueue(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(reason)));
        }

        /// <summary>Sets the state (the host tells every client) and raises GameEnded when play ends.</summary>
        private void ChangeState(NetworkSessionState state)
        {
            bool ended = SessionState == NetworkSessionState.Playing && state == NetworkSessionState.Lobby;
            SessionState = state;
            if (IsHost)
            {
                Broadcast(LinkMessage.State, new byte[] { (byte)state }, null);
            }
            if (ended)
            {
                pendingEvents.Enqueue(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
            }
        }

        /// <summary>
        /// Delivers a packet to this machine's gamers it is for (to is a gamer's id, or -1 for
        /// everyone) and sends it on towards the others: a client through the host, the host to the
        /// clients whose gamers it is for, never back where it came from.
        /// </summary>
        private void Route(NetworkGamer sender, short to, byte[] packet, NetworkLink source)
        {
            bool elsewhere = to == -1;
            foreach (NetworkGamer gamer in allGamers)
            {
                if (to == -1 || to == gamer.Id)
                {
                    if (gamer is LocalNetworkGamer local)
                    {
                        local.Deliver(sender, packet);
                    }
                    else
                    {
                        elsewhere = true;
                    }
                }
            }
            if (elsewhere)
            {
                byte[] body = NetworkLink.Body(w => { w.Write(sender.Id); w.Write(to); w.Write(packet); });
                foreach (NetworkLink link in links)
                {
                    if (link != source && (!IsHost || to == -1 || link.Gamer.Id == to))
                    {
                        link.Write(LinkMessage.Data, body);
                    }
                }
            }
        }

        private void Broadcast(LinkMessage kind, byte[] body, NetworkLink except)
        {
            foreach (NetworkLink link in links)
            {
                if (link != except)
                {
                    link.Write(kind, body);
                }
            }
        }

        private NetworkGamer FindGamer(byte id)
        {
            return allGamers.Find(gamer => gamer.Id == id);
        }

        private void AddGamer(NetworkGamer gamer)
        {
            allGamers.Add(gamer);
            if (gamer is LocalNetworkGamer local)
            {
                localGamers.Add(local);
            }
            else
            {
                remoteGamers.Add(gamer);
            }
            pendingEvents.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }

        private void RemoveGamer(NetworkGamer gamer)
        {
            allGamers.Remove(gamer);
            remoteGamers.Remove(gamer);
            pendingEvents.Enqueue(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer)));
        }
    }

    internal sealed class NetworkAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent workDone = new ManualResetEvent(false);
        private object result;
        private Exception error;
        private volatile bool isCompleted;

        private NetworkAsyncResult(object asyncState)
        {
            AsyncState = asyncState;
        }

        public object AsyncState { get; }

        public WaitHandle AsyncWaitHandle
        {
            get { return workDone; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        internal static NetworkAsyncResult Start(Func<object> work, AsyncCallback callback, object asyncState)
        {
            NetworkAsyncResult asyncResult = new NetworkAsyncResult(asyncState);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    asyncResult.result = work();
                }
                catch (Exception e)
                {
                    asyncResult.error = e;
                }
                asyncResult.workDone.Set();
                try
                {
                    callback?.Invoke(asyncResult);
                }
                finally
                {
                    if (asyncResult.result is NetworkSession session)
                    {
                        session.HoldEvents = false;
                    }
                    asyncResult.isCompleted = true;
                }
            });
            return asyncResult;
        }

        /// <summary>Waits for the work and gives its result, or throws its error.</summary>
        internal object End()
        {
            workDone.WaitOne();
            if (error != null)
            {
                throw error;
            }
            return result;
        }
    }
}
