// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): NetworkSession, written from the game's calls.
// For now a session holds only this machine's gamers: searches find nothing and joins fail.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A multiplayer session. Its events are raised from <see cref="Update"/>.
    /// </summary>
    public sealed class NetworkSession : IDisposable
    {
        private readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly List<NetworkGamer> remoteGamers = new List<NetworkGamer>();
        private readonly Queue<Action> pendingEvents = new Queue<Action>();

        private NetworkSession(NetworkSessionType sessionType, IEnumerable<SignedInGamer> gamers, int maxGamers, NetworkSessionProperties sessionProperties)
        {
            SessionType = sessionType;
            MaxGamers = maxGamers;
            SessionProperties = sessionProperties ?? new NetworkSessionProperties();
            AllGamers = new GamerCollection<NetworkGamer>(allGamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            RemoteGamers = new GamerCollection<NetworkGamer>(remoteGamers);
            foreach (SignedInGamer signedInGamer in gamers)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer(this, signedInGamer, allGamers.Count == 0);
                allGamers.Add(gamer);
                localGamers.Add(gamer);
                if (Host == null)
                {
                    Host = gamer;
                }
                pendingEvents.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
            }
        }

        /// <summary>Hosts a new session with the given local profiles; the first is the host.</summary>
        public static NetworkSession Create(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties)
        {
            return new NetworkSession(sessionType, localGamers, maxGamers, sessionProperties);
        }

        /// <summary>Finishes a BeginCreate.</summary>
        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((NetworkAsyncResult)result).End();
        }

        /// <summary>Searches for sessions to join, waiting for the result.</summary>
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            return new AvailableNetworkSessionCollection(new List<AvailableNetworkSession>());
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

        /// <summary>Joins a found session, waiting for the result. Throws when it cannot.</summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            throw new NetworkException("The session is no longer available.");
        }

        /// <summary>Starts joining a found session; the callback runs when it is done.</summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return NetworkAsyncResult.Start(() => Join(availableSession), callback, asyncState);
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

        /// <summary>Whether another machine takes over when the host leaves.</summary>
        public bool AllowHostMigration { get; set; }

        /// <summary>Bytes sent per second.</summary>
        public int BytesPerSecondSent { get; private set; }

        /// <summary>Bytes received per second.</summary>
        public int BytesPerSecondReceived { get; private set; }

        /// <summary>Raised from Update when a gamer joins, local gamers included after Create.</summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary>Raised from Update when a gamer leaves.</summary>
#pragma warning disable CS0067
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        /// <summary>Raised from Update when the session ends.</summary>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
#pragma warning restore CS0067

        /// <summary>Raised from Update when the game ends and the session returns to its lobby.</summary>
        public event EventHandler<GameEndedEventArgs> GameEnded;

        /// <summary>The host starts the game: the session goes from Lobby to Playing.</summary>
        public void StartGame()
        {
            SessionState = NetworkSessionState.Playing;
        }

        /// <summary>The host ends the game: the session returns to Lobby.</summary>
        public void EndGame()
        {
            SessionState = NetworkSessionState.Lobby;
            pendingEvents.Enqueue(() => GameEnded?.Invoke(this, new GameEndedEventArgs()));
        }

        /// <summary>Marks every gamer not ready.</summary>
        public void ResetReady()
        {
            foreach (NetworkGamer gamer in allGamers)
            {
                gamer.IsReady = false;
            }
        }

        /// <summary>Moves the session on and raises its events.</summary>
        public void Update()
        {
            while (pendingEvents.Count > 0)
            {
                pendingEvents.Dequeue()();
            }
        }

        /// <summary>Leaves the session.</summary>
        public void Dispose()
        {
            SessionState = NetworkSessionState.Ended;
            pendingEvents.Clear();
        }

        /// <summary>
        /// Delivers a packet from a local gamer: to one gamer, or to everyone (the sender included)
        /// when recipient is null.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, byte[] packet, SendDataOptions options, NetworkGamer recipient)
        {
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                if (recipient == null || recipient == gamer)
                {
                    gamer.Deliver(sender, packet);
                }
            }
        }
    }

    /// <summary>
    /// A network operation run on the thread pool. Its callback runs when the work is done, and
    /// IsCompleted turns true only after the callback has returned.
    /// </summary>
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
