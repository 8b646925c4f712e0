using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Vulpine
{
    /// <summary>
    /// A Vertex is the primitive of a shape. It is simply defined by a dot in
    /// space, typically a shape is a list or grouping of Vertices.
    /// </summary>	
    [Serializable()]
    public struct Vertex
    {
        /// <summary>
        /// The position in space.
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Which direction the lighting should come from here.
        /// </summary>
        public Vector3 Normal;
        /// <summary>
        /// The part of the texture that should be mapped here.
        /// </summary>
        public Vector2 TextureCoordinate;

        /// <summary>
        /// The color value of the Vertex.
        /// </summary>
        public Color Light;
        /// <summary>
        /// Shadow coloring (unused).
        /// </summary>
        public Color Shadow;

        /// <summary>
        /// Not a real property of the Vertex, just for calculations.
        /// </summary>
        [ContentSerializerIgnore()]
        public ColorSet Color
        {
            get
            {
                return new ColorSet(Shadow, Light);
            }
            set
            {
                Light = value.Light;
                Shadow = value.Shadow;
            }
        }
        [ContentSerializerIgnore()]
        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }
        [ContentSerializerIgnore()]
        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }
        [ContentSerializerIgnore()]
        public float Z
        {
            get { return Position.Z; }
            set { Position.Z = value; }
        }

        [ContentSerializerIgnore()]
        public byte Alpha
        {
            // This reads through the Color property, which builds a ColorSet; the value is the
            // same as Light.A.
            get { return Color.Light.A; }
            // Only Light's alpha changes; Shadow keeps its own.
            set { Light = new Color(Light.R,Light.G,Light.B, value); }
        }
        [ContentSerializerIgnore()]
        public float Alphaf
        {
            get { return Alpha / 255f; }
            // Values outside 0..1 are cast without clamping, so the byte wraps or is undefined
            // instead of saturating.
            set { Alpha = (byte)(value * 255f); }
        }

        /// <summary>
        /// The default normal is Backward, the opposite of the (0,0,-1) normal that GetQuad uses.
        /// </summary>
        public Vertex(Vector3 position)
            : this(position, Vector3.Backward, Vector2.Zero, ColorSet.Normal)
        {
        }
        public Vertex(Vector3 position, Vector2 textureCoord)
            : this(position, Vector3.Backward, textureCoord, ColorSet.Normal)
        {
        }
        public Vertex(Vector3 position, Vector3 normal, Vector2 textureCoord)
            : this(position, normal, textureCoord, ColorSet.Normal)
        {
        }
        /// <summary>
        /// A single light color pairs with a black shadow.
        /// </summary>
        public Vertex(Vector3 position, Vector3 normal, Vector2 textureCoord, Color lightColor)
            : this(position, normal, textureCoord, new ColorSet(Microsoft.Xna.Framework.Graphics.Color.Black, lightColor))
        {
        }

        public Vertex(Vector3 position, Vector3 normal, Vector2 textureCoord, ColorSet color)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoord;

            Light = color.Light;
            Shadow = color.Shadow;
        }

        /// <summary>
        /// Move the vertex by the vector.
        /// </summary>
        public void Translate(Vector3 move)
        {
            Position += move;
        }

        /// <summary>
        /// The Size this vertex takes up in Memory is 40 bytes.
        /// </summary>
        public static int SizeInBytes
        {
            // This must match the VertexElements offsets; the last element at offset 36 plus 4
            // bytes makes 40. Any field added to the element list has to update both.
            get { return 40; }
        }

        /// <summary>
        /// Get all of the vertices' position in a transformed space via a matrix.
        /// Useful for transforming vertices by lightspace, WVP, worldspace, etc.
        /// </summary>
        public static Vector3[] ToVector3(Vertex[] vertices, Matrix matrix)
        {
            Vector3[] ret = new Vector3[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                ret[i] = Vector3.Transform(vertices[i].Position, matrix);
            }
            return ret;
        }

        /// <summary>
        /// Returns a 2-dimensional quad of 4 Vertices, and their triangle strip indeces.
        /// </summary>
        public static Vertex[] GetQuad(Vector3 pos, Vector2 size, ColorSet color)
        {
            // The order is bottom-left, top-left, bottom-right, top-right, which forms a triangle
            // strip. V is 1 at pos.Y and 0 at pos.Y plus size.Y, so the texture stays upright when
            // Y points up.
            Vertex[] ret = new Vertex[4];
            ret[0] = new Vertex(
                new Vector3(pos.X, pos.Y, pos.Z), new Vector3(0, 0, -1),
                new Vector2(0, 1), color);

            ret[1] = new Vertex(
                new Vector3(pos.X, pos.Y + size.Y, pos.Z), new Vector3(0, 0, -1),
                new Vector2(0, 0), color);

            ret[2] = new Vertex(
                new Vector3(pos.X + size.X, pos.Y, pos.Z), new Vector3(0, 0, -1),
                new Vector2(1, 1), color);

            ret[3] = new Vertex(
                new Vector3(pos.X + size.X, pos.Y + size.Y, pos.Z), new Vector3(0, 0, -1),
                new Vector2(1, 0), color);

            return ret;
        }
        /// <summary>
        /// Returns an array of size length with default constructors.
        /// </summary>
        public static Vertex[] GetArray(int length)
        {
            Vertex[] ret = new Vertex[length];
            for (int i = 0; i < ret.Length; i++)
            {
                // Each vertex gets Backward and the Normal colors, unlike default(Vertex), which
                // is all zero.
                ret[i] = new Vertex(Vector3.Zero); 
            }
            return ret;
        }
        /// <summary>
        /// The VertexElements that describe the layout of one Vertex.
        /// 12+12+8+4+4=40 bytes per vertex.
        /// </summary>
        public static readonly VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0,0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position,0),
            new VertexElement(0,12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal,0),
            new VertexElement(0,24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate,0),
            new VertexElement(0,32, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color,0),
            new VertexElement(0,36, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color,1),
        };
    }
}
