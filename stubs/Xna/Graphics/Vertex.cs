// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>One element of a vertex layout.</summary>
    public struct VertexElement
    {
        /// <summary>Describes an element: stream, byte offset, format, method, usage, usage index.</summary>
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        /// <summary>Vertex stream.</summary>
        public short Stream { get; set; }

        /// <summary>Byte offset in the vertex.</summary>
        public short Offset { get; set; }

        /// <summary>Data type.</summary>
        public VertexElementFormat VertexElementFormat { get; set; }

        /// <summary>Tessellation method.</summary>
        public VertexElementMethod VertexElementMethod { get; set; }

        /// <summary>Meaning.</summary>
        public VertexElementUsage VertexElementUsage { get; set; }

        /// <summary>Index among elements of the same usage.</summary>
        public byte UsageIndex { get; set; }
    }

    /// <summary>A vertex layout bound to a device.</summary>
    public class VertexDeclaration : IDisposable
    {
        private readonly VertexElement[] elements;

        /// <summary>Makes a layout from its elements.</summary>
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
            GraphicsDevice = graphicsDevice;
            this.elements = (VertexElement[])elements.Clone();
        }

        /// <summary>The device.</summary>
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>Releases the layout.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A vertex with a position and a colour.</summary>
    [Serializable]
    public struct VertexPositionColor
    {
        /// <summary>Position.</summary>
        public Vector3 Position;

        /// <summary>Colour.</summary>
        public Color Color;

        /// <summary>Makes a vertex.</summary>
        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        /// <summary>Size of one vertex in bytes.</summary>
        public static int SizeInBytes
        {
            get { return 16; }
        }

        /// <summary>The layout: position (float3), colour.</summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
        };
    }

    /// <summary>A vertex buffer on the device (held only as a reference by the game).</summary>
    public class VertexBuffer : IDisposable
    {
        /// <summary>Releases the buffer.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>An index buffer on the device (held only as a reference by the game).</summary>
    public class IndexBuffer : IDisposable
    {
        /// <summary>Releases the buffer.</summary>
        public void Dispose()
        {
        }
    }
}
