// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): NetworkGamer and LocalNetworkGamer, written from the game's calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// A gamer in a session. The same object stands for the gamer for the whole session, in every
    /// collection, event and received packet.
    /// </summary>
    public class NetworkGamer : Gamer
    {
        private bool isReady;

        internal NetworkGamer(NetworkSession session, byte id, string gamertag, bool isHost)
            : base(gamertag)
        {
            Session = session;
            Id = id;
            IsHost = isHost;
        }

        internal NetworkSession Session { get; }

        /// <summary>The gamer's number in the session, given by the host (its own gamers first).</summary>
        internal byte Id { get; }

        /// <summary>True when this gamer plays on this machine.</summary>
        public virtual bool IsLocal
        {
            get { return false; }
        }

        /// <summary>True when this gamer hosts the session.</summary>
        public bool IsHost { get; internal set; }

        /// <summary>Whether the gamer is ready for the game to start. Set on a local gamer, it reaches every machine.</summary>
        public bool IsReady
        {
            get
            {
                return isReady;
            }
            set
            {
                if (isReady != value)
                {
                    isReady = value;
                    Session.SendReady(this);
                }
            }
        }

        /// <summary>Sets the flag as told by another machine, sending nothing.</summary>
        internal void SetReady(bool value)
        {
            isReady = value;
        }

        /// <summary>Time for a packet to reach this gamer and come back.</summary>
        public TimeSpan RoundtripTime { get; internal set; }
    }

    /// <summary>
    /// A gamer of this machine in a session: sends and receives the packets.
    /// </summary>
    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, SignedInGamer signedInGamer, bool isHost)
            : base(session, id, signedInGamer.Gamertag, isHost)
        {
            SignedInGamer = signedInGamer;
        }

        /// <summary>True.</summary>
        public override bool IsLocal
        {
            get { return true; }
        }

        /// <summary>The profile playing as this gamer.</summary>
        public SignedInGamer SignedInGamer { get; }

        /// <summary>True when a received packet waits to be read.</summary>
        public bool IsDataAvailable
        {
            get
            {
                lock (inbox)
                {
                    return inbox.Count > 0;
                }
            }
        }

        /// <summary>Sends the packet to every gamer in the session, this one included, and clears the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(this, data.TakePacket(), options, null);
        }

        /// <summary>Sends the packet to one gamer and clears the writer.</summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            Session.Send(this, data.TakePacket(), options, recipient);
        }

        /// <summary>
        /// Loads the next received packet into the reader at position 0 and gives its sender.
        /// Returns the packet's size.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet;
            lock (inbox)
            {
                packet = inbox.Dequeue();
            }
            data.Load(packet.Value);
            sender = packet.Key;
            return packet.Value.Length;
        }

        /// <summary>Turns voice to a gamer on or off: there is no voice.</summary>
        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        /// <summary>Queues a packet for this gamer to receive.</summary>
        internal void Deliver(NetworkGamer sender, byte[] packet)
        {
            lock (inbox)
            {
                inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
            }
        }
    }
}
