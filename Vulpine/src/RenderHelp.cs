/*
 * Turns vertex positions into position-colour vertices of a single colour, and expands a cube into
 * the corner points of its six faces.
 */
namespace Vulpine
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public static class RenderHelp
    {
        /// <summary>
        /// The output has the same length as the input, with positions copied in order and every
        /// vertex given the one colour.
        /// </summary>
        public static VertexPositionColor[] GetVertexPositionColor(Vertex[] vertices, Color color)
        {
            VertexPositionColor[] toReturn = new VertexPositionColor[vertices.Length];
            for (int i = 0; i < toReturn.Length; i++)
            {
                toReturn[i].Position = vertices[i].Position;
                toReturn[i].Color = color;
            }
            return toReturn;
        }

        public static VertexPositionColor[] GetVertexPositionColor(Vector3[] vertices, Color color)
        {
            VertexPositionColor[] toReturn = new VertexPositionColor[vertices.Length];
            for (int i = 0; i < toReturn.Length; i++)
            {
                toReturn[i].Position = vertices[i];
                toReturn[i].Color = color;
            }
            return toReturn;
        }

        /// <summary>
        /// Returns 24 points, four per face in the order near, far, left, right, top, bottom; each
        /// face's corners run round its edge, for example near face left-bottom, right-bottom,
        /// right-top, left-top.
        /// </summary>
        public static Vector3[] CubeToPolygons(Cube cube)
        {
            Vector3[] vertices = new Vector3[24];
            float Left = cube.Left;
            float Right = cube.Right;
            float Near = cube.Near;
            float Far = cube.Far;
            float Top = cube.Top;
            float Bottom = cube.Bottom;

            // Side 1
            vertices[0] = new Vector3(Left, Bottom, Near);
            vertices[3] = new Vector3(Left, Top, Near);
            vertices[1] = new Vector3(Right, Bottom, Near);
            vertices[2] = new Vector3(Right, Top, Near);
            // Side 2
            vertices[4] = new Vector3(Right, Bottom, Far);
            vertices[7] = new Vector3(Right, Top, Far);
            vertices[5] = new Vector3(Left, Bottom, Far);
            vertices[6] = new Vector3(Left, Top, Far);
            // Side 3
            vertices[8] = new Vector3(Left, Bottom, Far);
            vertices[11] = new Vector3(Left, Top, Far);
            vertices[9] = new Vector3(Left, Bottom, Near);
            vertices[10] = new Vector3(Left, Top, Near);
            // Side 4
            vertices[12] = new Vector3(Right, Bottom, Near);
            vertices[15] = new Vector3(Right, Top, Near);
            vertices[13] = new Vector3(Right, Bottom, Far);
            vertices[14] = new Vector3(Right, Top, Far);
            // Side 5
            vertices[16] = new Vector3(Left, Top, Near);
            // The top face loops near then far, and the bottom face far then near.
            vertices[19] = new Vector3(Left, Top, Far);
            vertices[17] = new Vector3(Right, Top, Near);
            vertices[18] = new Vector3(Right, Top, Far);
            // Side 6
            vertices[20] = new Vector3(Left, Bottom, Far);
            vertices[23] = new Vector3(Left, Bottom, Near);
            vertices[21] = new Vector3(Right, Bottom, Far);
            vertices[22] = new Vector3(Right, Bottom, Near);
            return vertices;
        }
    }
}
