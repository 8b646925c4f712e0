// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): the session enums, event arguments and exceptions, written from the game's calls.
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>Who can find and join a session.</summary>
    public enum NetworkSessionType
    {
        /// <summary>Only gamers on this machine.</summary>
        Local,
        /// <summary>Machines on the local network.</summary>
        SystemLink,
        /// <summary>Online, unranked.</summary>
        PlayerMatch,
        /// <summary>Online, ranked.</summary>
        Ranked,
    }

    /// <summary>Where a session is in its life.</summary>
    public enum NetworkSessionState
    {
        /// <summary>Gamers are gathering; no game is running.</summary>
        Lobby,
        /// <summary>A game is running.</summary>
        Playing,
        /// <summary>The session is over.</summary>
        Ended,
    }

    /// <summary>Why a session ended.</summary>
    public enum NetworkSessionEndReason
    {
        /// <summary>The local profile signed out.</summary>
        ClientSignedOut,
        /// <summary>The host left.</summary>
        HostEndedSession,
        /// <summary>The host removed this machine.</summary>
        RemovedByHost,
        /// <summary>The connection was lost.</summary>
        Disconnected,
    }

    /// <summary>How a packet is delivered.</summary>
    [Flags]
    public enum SendDataOptions
    {
        /// <summary>May be lost or arrive out of order.</summary>
        None = 0,
        /// <summary>Always arrives.</summary>
        Reliable = 1,
        /// <summary>Never arrives before a packet sent earlier.</summary>
        InOrder = 2,
    }

    /// <summary>Tells which gamer joined.</summary>
    public class GamerJoinedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The gamer who joined.</summary>
        public NetworkGamer Gamer { get; }
    }

    /// <summary>Tells which gamer left.</summary>
    public class GamerLeftEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        /// <summary>The gamer who left.</summary>
        public NetworkGamer Gamer { get; }
    }

    /// <summary>Tells that the game ended and the session is back in its lobby.</summary>
    public class GameEndedEventArgs : EventArgs
    {
    }

    /// <summary>Tells why the session ended.</summary>
    public class NetworkSessionEndedEventArgs : EventArgs
    {
        /// <summary>Creates the arguments.</summary>
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        /// <summary>Why the session ended.</summary>
        public NetworkSessionEndReason EndReason { get; }
    }

    /// <summary>A network operation failed.</summary>
    public class NetworkException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public NetworkException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The network cannot be used.</summary>
    public class NetworkNotAvailableException : NetworkException
    {
        /// <summary>Creates the exception with a message.</summary>
        public NetworkNotAvailableException(string message)
            : base(message)
        {
        }
    }

    /// <summary>A session could not be joined: it is full, in progress or gone.</summary>
    public class NetworkSessionJoinException : NetworkException
    {
        /// <summary>Creates the exception with a message.</summary>
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }
}
