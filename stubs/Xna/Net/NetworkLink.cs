// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): the wire between game processes on this machine
// (TCP over 127.0.0.1 only) and the advert files through which hosted sessions are found.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>The kinds of message on the wire. Each message is: kind byte, body length, body.</summary>
    internal enum LinkMessage : byte
    {
        Hello, Welcome, Reject, Joined, Left, Ready, State, Data, Ping, Pong, End,
        /// <summary>Never sent: queued by the reading thread when the connection is lost.</summary>
        Closed = 255,
    }

    /// <summary>A message read from a link, waiting for NetworkSession.Update.</summary>
    internal struct LinkIncoming
    {
        internal NetworkLink Link;
        internal LinkMessage Kind;
        internal byte[] Body;
    }

    /// <summary>
    /// One TCP connection between a host and a client. Writes come from the game thread; a
    /// background thread only reads messages into the session's queue.
    /// </summary>
    internal sealed class NetworkLink
    {
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly BinaryReader reader;

        internal NetworkLink(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            reader = new BinaryReader(stream);
        }

        /// <summary>On the host: the remote gamer at the other end, once its Hello is accepted.</summary>
        internal NetworkGamer Gamer;

        /// <summary>Connects to a host on this machine.</summary>
        internal static NetworkLink Connect(int port)
        {
            TcpClient client = new TcpClient(AddressFamily.InterNetwork);
            client.Connect(IPAddress.Loopback, port);
            return new NetworkLink(client);
        }

        /// <summary>Builds a message body with a BinaryWriter.</summary>
        internal static byte[] Body(Action<BinaryWriter> write)
        {
            MemoryStream memory = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memory);
            write(writer);
            writer.Flush();
            return memory.ToArray();
        }

        /// <summary>Sends a message; a broken connection is left to the reading thread to report.</summary>
        internal void Write(LinkMessage kind, byte[] body)
        {
            byte[] frame = new byte[5 + body.Length];
            frame[0] = (byte)kind;
            BitConverter.TryWriteBytes(new Span<byte>(frame, 1, 4), body.Length);
            Buffer.BlockCopy(body, 0, frame, 5, body.Length);
            lock (stream)
            {
                try
                {
                    stream.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>How long Read waits before it throws; 0 waits for ever.</summary>
        internal void SetReadTimeout(int milliseconds)
        {
            client.ReceiveTimeout = milliseconds;
        }

        /// <summary>Reads one message, waiting for it; throws when the connection is lost.</summary>
        internal LinkIncoming Read()
        {
            LinkIncoming message = new LinkIncoming { Link = this, Kind = (LinkMessage)reader.ReadByte() };
            int length = reader.ReadInt32();
            message.Body = reader.ReadBytes(length);
            if (message.Body.Length != length)
            {
                throw new EndOfStreamException();
            }
            return message;
        }

        /// <summary>Starts the thread that reads messages into the queue until the connection is lost.</summary>
        internal void StartReading(Queue<LinkIncoming> queue)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        LinkIncoming message = Read();
                        lock (queue)
                        {
                            queue.Enqueue(message);
                        }
                    }
                }
                catch (Exception)
                {
                    lock (queue)
                    {
                        queue.Enqueue(new LinkIncoming { Link = this, Kind = LinkMessage.Closed, Body = new byte[0] });
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Closes the connection.</summary>
        internal void Close()
        {
            client.Close();
        }
    }

    /// <summary>
    /// What a host tells the other processes of this machine about its session: a small JSON file
    /// named after the host's process in a shared temp folder, removed when the session ends.
    /// </summary>
    internal sealed class SessionAdvert
    {
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "xna-standin-sessions");

        public int ProcessId { get; set; }
        public int Port { get; set; }
        public NetworkSessionType SessionType { get; set; }
        public string HostGamertag { get; set; }
        public int CurrentGamerCount { get; set; }
        public int MaxGamers { get; set; }
        public int PrivateGamerSlots { get; set; }
        public bool Joinable { get; set; }
        public int?[] Properties { get; set; }

        private static string FilePath(int processId)
        {
            return Path.Combine(Folder, processId + ".json");
        }

        /// <summary>Writes the advert as JSON; returns the text, so unchanged adverts need no rewrite.</summary>
        internal static string Write(SessionAdvert advert, string lastText)
        {
            string text = JsonSerializer.Serialize(advert);
            if (text != lastText)
            {
                Directory.CreateDirectory(Folder);
                string temp = FilePath(advert.ProcessId) + ".tmp";
                File.WriteAllText(temp, text);
                File.Move(temp, FilePath(advert.ProcessId), true);
            }
            return text;
        }

        /// <summary>Removes this process's advert.</summary>
        internal static void Remove()
        {
            File.Delete(FilePath(Environment.ProcessId));
        }

        /// <summary>The adverts of live processes; those of dead processes are removed.</summary>
        internal static List<SessionAdvert> ReadAll()
        {
            List<SessionAdvert> adverts = new List<SessionAdvert>();
            if (!Directory.Exists(Folder))
            {
                return adverts;
            }
            foreach (string path in Directory.GetFiles(Folder, "*.json"))
            {
                try
                {
                    SessionAdvert advert = JsonSerializer.Deserialize<SessionAdvert>(File.ReadAllText(path));
                    if (IsAlive(advert.ProcessId))
                    {
                        adverts.Add(advert);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception)
                {
                }
            }
            return adverts;
        }

        private static bool IsAlive(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
