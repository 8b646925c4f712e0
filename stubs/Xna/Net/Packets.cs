// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Net): PacketWriter and PacketReader, written from the game's calls.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Builds a packet in memory: a BinaryWriter over a growing buffer, plus the XNA vector
    /// writes. Sending a packet clears it.
    /// </summary>
    public class PacketWriter : BinaryWriter
    {
        /// <summary>Creates an empty packet.</summary>
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        /// <summary>Bytes written so far.</summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>Where the next write goes.</summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>Writes X and Y as floats.</summary>
        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        /// <summary>Writes X, Y and Z as floats.</summary>
        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        /// <summary>The packet's bytes; the writer is left empty, as after a send.</summary>
        internal byte[] TakePacket()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    /// <summary>
    /// Reads a received packet: a BinaryReader over its bytes, plus the XNA vector reads.
    /// </summary>
    public class PacketReader : BinaryReader
    {
        /// <summary>Creates a reader holding no packet.</summary>
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        /// <summary>The packet's size in bytes.</summary>
        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        /// <summary>Where the next read comes from.</summary>
        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        /// <summary>Reads a Vector2 written by PacketWriter.Write(Vector2).</summary>
        public Vector2 ReadVector2()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            return new Vector2(x, y);
        }

        /// <summary>Reads a Vector3 written by PacketWriter.Write(Vector3).</summary>
        public Vector3 ReadVector3()
        {
            float x = ReadSingle();
            float y = ReadSingle();
            float z = ReadSingle();
            return new Vector3(x, y, z);
        }

        /// <summary>Replaces the reader's contents with a packet, read from its start.</summary>
        internal void Load(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
