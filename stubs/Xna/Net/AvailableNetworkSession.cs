// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): found sessions and session properties, written from the game's calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Eight values a host advertises with its session; each may be unset (null).
    /// </summary>
    public class NetworkSessionProperties
    {
        private readonly int?[] values = new int?[8];

        /// <summary>Creates a set with every value unset.</summary>
        public NetworkSessionProperties()
        {
        }

        /// <summary>The value at the index, or null when unset.</summary>
        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        /// <summary>The eight values, for the wire and the advert.</summary>
        internal int?[] ToArray()
        {
            return (int?[])values.Clone();
        }

        /// <summary>A set holding the eight values given.</summary>
        internal static NetworkSessionProperties FromArray(int?[] array)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            Array.Copy(array, properties.values, properties.values.Length);
            return properties;
        }
    }

    /// <summary>
    /// A session found by a search, which can be joined.
    /// </summary>
    public class AvailableNetworkSession
    {
        internal AvailableNetworkSession(SessionAdvert advert)
        {
            Port = advert.Port;
            HostGamertag = advert.HostGamertag;
            CurrentGamerCount = advert.CurrentGamerCount;
            OpenPublicGamerSlots = Math.Max(0, advert.MaxGamers - advert.PrivateGamerSlots - advert.CurrentGamerCount);
            SessionProperties = NetworkSessionProperties.FromArray(advert.Properties);
        }

        /// <summary>The host's port on 127.0.0.1.</summary>
        internal int Port { get; }

        /// <summary>The host's gamertag.</summary>
        public string HostGamertag { get; }

        /// <summary>How many gamers were in the session when it was found.</summary>
        public int CurrentGamerCount { get; }

        /// <summary>How many more gamers could join when the session was found.</summary>
        public int OpenPublicGamerSlots { get; }

        /// <summary>The values the host advertised.</summary>
        public NetworkSessionProperties SessionProperties { get; }
    }

    /// <summary>
    /// The sessions a search found.
    /// </summary>
    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> list)
            : base(list)
        {
        }

        /// <summary>Releases the results.</summary>
        public void Dispose()
        {
        }
    }
}
