/*
 * Stores one keyframe of a limb's shape: its vertex positions relative to Position, its Position,
 * and its width and height. FromLimb copies the limb's current vertices and Pos into the frame.
 * ToLimb does the reverse: it first rebases the points with UpdateVerts, then writes them into the
 * limb's vertices and Pos and has the limb refresh. Interpolate blends two of the limb's stored
 * frames straight into the limb. Expand scales the stored points and moves Position so that a
 * given origin keeps its world position.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine.Character
{
    [Serializable]
    public class LimbFrame
    {
        /// <summary>
        /// Vertex positions relative to Position
        /// </summary>
        public Vector3[] Points;
        public float Width, Height;
        /// <summary>
        /// Updated from UpdateVerts()
        /// </summary>
        public Vector3 Position;

        private LimbFrame()
        {
        }

        public LimbFrame(Limb limb, bool mainFrame)
        {
            // Points is sized to the limb's vertex count, and ToVertex and Interpolate index it by
            // vertex, so a frame and its limb must keep the same number of vertices.
            Points = new Vector3[limb.vert.Length];
            FromLimb(limb);
        }

        public void ToVertex(Vertex[] verts)
        {
            // The loop runs over verts.Length, so Points must hold at least that many entries.
            for (int i = 0; i < verts.Length; i++)
            {
                verts[i].Position = Points[i];
            }
        }
        public void ToLimb(Limb limb)
        {
            if (limb.Frame == null)
                throw new Exception("Cannot Create Frame from limb without Main Frame");

            // Rebasing first moves the points' minimum corner to zero and moves Position by the
            // same amount, so the limb's world shape does not change.
            UpdateVerts();
            ToVertex(limb.vert);

            limb.UpdateVerts();
            limb.UpdateBounds();

            // This Position is the one already shifted by UpdateVerts above.
            limb.Pos = this.Position;

        }
        public void FromLimb(Limb limb)
        {
            if (limb.Frame == null)
                throw new Exception("Cannot Export Frame from limb without Main Frame");
            for (int i = 0; i < limb.vert.Length; i++)
            {
                Points[i] = limb.vert[i].Position;
            }

            this.Position = limb.Pos;
            this.Width = limb.Width;
            this.Height = limb.Height;
        }

        public void Expand(float x, float y, Vector3 origin)
        {
            if (x == 0 && y == 0)
                return;

            // Clamping keeps the new size positive. For example, with Width 10 and x -12, x
            // becomes -9.99 and the new width is 0.01.
            if (Width + x <= 0)
                x = -Width + .01f;
            if (Height + y <= 0)
                y = -Height + .01f;

            // Example: Width 10 and x 5 give Scalex 1.5.
            float Scalex = (Width + x) / Width;
            float Scaley = (Height + y) / Height;
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = Vector3.Transform(Points[i], Matrix.CreateScale(Scalex, Scaley, 1));
            }

            Vector3 originOffset = new Vector3();
            // Position shifts by -x * (origin - Position) / Width. Example: Position.X 0, origin.X
            // 10, Width 10, x 5 gives -5. The point at local 10 scales to 15, which is world 10
            // again, so the origin stays fixed.
            originOffset.X -= x * ((origin.X - Position.X) / Width);
            originOffset.Y -= y * ((origin.Y - Position.Y) / Height);

            Position += originOffset;

            // Width and Height are re-measured from the scaled points through Cube.GetCube rather
            // than set to Width + x.
            Cube cube = Cube.GetCube(Points);
            Width = cube.Width;
            Height = cube.Height;
        }

        public void UpdateVerts()
        {
            // Find the Smallest corner, this should be corner
            Vector3 corner = Points[0];
            // Only X and Y are minimised. The corner's Z stays at Points[0].Z, so every point's Z
            // is also shifted by that value. Points must not be empty. Example: points (2,3) and
            // (5,1) give corner (2,1), the points become (0,2) and (3,0), and Position moves by
            // (2,1).
            for (int i = 1; i < Points.Length; i++)
            {
                if (Points[i].X < corner.X)
                    corner.X = Points[i].X;
                if (Points[i].Y < corner.Y)
                    corner.Y = Points[i].Y;
            }
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = Points[i] - corner;
            }

            Position = Position + corner;
        }

        public static void Interpolate(Limb limb, int fromFrame, int toFrame, float percent)
        {
            if (limb.Frame == null)
                throw new Exception("Frame Error Occured, check Frame sizes");


            Vector3 fromPos = limb.Frame[fromFrame].Position,
                toPos = limb.Frame[toFrame].Position;

            // Percent 0 gives fromFrame and 1 gives toFrame. Vector3.Lerp does not clamp, so
            // values outside 0..1 extrapolate. Example: from X 0 to X 8 at 0.25 gives 2.
            limb.Pos = Vector3.Lerp(fromPos, toPos, percent);

            for (int i = 0; i < limb.vert.Length; i++)
            {
                // Both frames must have at least limb.vert.Length points.
                var fromPoint = limb.Frame[fromFrame].Points[i];
                var toPoint = limb.Frame[toFrame].Points[i];

                limb.vert[i].Position =
                Vector3.Lerp(fromPoint, toPoint, percent);
            }
        }


    }
}
