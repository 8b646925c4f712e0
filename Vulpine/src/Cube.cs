using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.CompilerServices;

namespace Vulpine
{
    /// <summary>
    /// A class that represents a six sided shape that can be intersected or unified with other forms and vectors.
    /// </summary>
    [Serializable()]
    public struct Cube
    {
        #region Cube Objects
        /// <summary>
        /// The left value of the cube.
        /// </summary>
        [ContentSerializer]
        float left;

        /// <summary>
        /// The right value of the cube.
        /// </summary>
        [ContentSerializer]
        float right;

        /// <summary>
        /// The bottom value of the cube.
        /// </summary>
        [ContentSerializer]
        float bottom;

        /// <summary>
        /// The top value of the cube.
        /// </summary>
        [ContentSerializer]
        float top;

        /// <summary>
        /// The far value of the cube.
        /// </summary>
        [ContentSerializer]
        float far;

        /// <summary>
        /// The near value of the cube.
        /// </summary>
        [ContentSerializer]
        float near;
        #endregion

        #region Properties
        /// <summary>
        /// Get or set the starting horizontal point of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float X
        {
            // Setting X moves the whole box along X and keeps its width; reading Width here,
            // before left changes, is what preserves it.
            get { return left; }
            set
            {
                this.right = value + this.Width;
                this.left = value;
            }
        }

        /// <summary>
        /// Get or set the starting vertical point of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Y
        {
            // Same as X: bottom and top shift together, so Height is kept.
            get { return bottom; }
            set
            {
                this.top = value + this.Height;
                this.bottom = value;
            }
        }

        /// <summary>
        /// Get or set the starting horizontal point in Z space.
        /// </summary>
        [ContentSerializerIgnore]
        public float Z
        {
            // Z is the far face; near is far + Length, so Length is positive when near > far.
            get { return far; }

            set
            {
                this.near = value + this.Length;
                this.far = value;
            }
        }

        /// <summary>
        /// Get or set the total width of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Width
        {
            get { return right - left; }
            set
            {
                // A negative width moves the left edge instead, e.g. right 10 and width -4 gives
                // left 6, which is the same as width 4 anchored on the right.
                if (value < 0)
                    left = right + value;
                else
                    right = left + value;
            }
        }

        /// <summary>
        /// Get or set the total height of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Height
        {
            get { return top - bottom; }
            set
            {
                // A negative height anchors top and moves bottom, as Width does.
                if (value < 0)
                    bottom = top + value;
                else
                    top = bottom + value;
            }
        }

        /// <summary>
        /// Get or set the total length of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Length
        {
            get { return near - far; }
            set
            {
                // A negative length anchors near and moves far, as Width does.
                if (value < 0)
                    far = near + value;
                else
                    near = far + value;
            }
        }

        /// <summary>
        /// Get or set the total size of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector3 Size
        {
            get { return new Vector3(this.Width, this.Height, this.Length); }
            set
            {
                // Each axis follows its own sign rule, so a negative component keeps the upper
                // edge in place.
                Width = value.X;
                Height = value.Y;
                Length = value.Z;
            }
        }

        /// <summary>
        /// Get or set the lower corner coordinates.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector3 Position
        {
            get
            {
                return new Vector3(left, bottom, far);
            }

            // Each axis keeps its current extent, so this moves the box without resizing it.
            set
            {
                X = value.X;
                Y = value.Y;
                Z = value.Z;
            }
        }

        /// <summary>
        /// Get the upper corner coordinates.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector3 UpperPosition
        {
            get
            {
                return new Vector3(right, top, near);
            }
        }

        /// <summary>
        /// Get or set the top edge of the cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Top
        {
            get { return top; }
            set { top = value; }
        }

        /// <summary>
        /// Get or set the left edge of the cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Left
        {
            get { return left; }
            set { left = value; }
        }

        /// <summary>
        /// Get or set the right edge of the cube.
        /// Equivalent of Left + Width in XNAs Rectangle Structure.
        /// </summary>
        [ContentSerializerIgnore]
        public float Right
        {
            get { return right; }
            set { right = value; }
        }

        /// <summary>
        /// Get or set the bottom edge of the cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        /// <summary>
        /// Get or set the far edge of the cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Far
        {
            get { return far; }
            set { far = value; }
        }

        /// <summary>
        /// Get or set the near edge of the cube.
        /// </summary>
        [ContentSerializerIgnore]
        public float Near
        {
            get { return near; }
            set { near = value; }
        }

        /// <summary>
        /// Get or set the center position of the Cube.
        /// </summary>
        [ContentSerializerIgnore]
        public Vector3 Center
        {
            // Midpoint of the lower and upper corners, e.g. left 2 and right 6 give center X 4.
            get { return Vector3.Multiply(this.UpperPosition + this.Position, .5f); }
            set
            {
                // Keeps the size and places the lower corner half a size below the given center on
                // each axis.
                X = value.X - Width / 2;
                Y = value.Y - Height / 2;
                Z = value.Z - Length / 2;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance of the Cube structure.
        /// </summary>
        public Cube(float x, float y, float z, float w, float h, float l)
        {
            // Depth runs from far = z to near = z + l; w, h and l are taken as given, so a
            // negative one inverts that axis.
            left = x;
            bottom = y;

            right = x + w;
            top = y + h;
            near = z + l;
            far = z;
        }

        /// <summary>
        /// Create a new instance of the Cube structure.
        /// </summary>
        public Cube(float leftBound, float rightBound, float topBound, float bottomBound)
        {
            // Produces a flat box at depth 0; top and bottom are stored as given, so a top below
            // bottom gives a negative Height.
            left = leftBound;
            right = rightBound;
            top = topBound;
            bottom = bottomBound;
            near = far = 0;
        }

        /// <summary>
        /// Create a new instance of the Cube structure.
        /// </summary>
        public Cube(Vector3 collapsedPosition)
        {
            // A struct constructor must assign every field before other members can be called, so
            // a local box is built and then copied into this.
            Cube c = new Cube();
            c.Collapse(collapsedPosition);
            this = c;
        }

        /// <summary>
        /// Create a new instance of the Cube structure.
        /// </summary>
        public Cube(Vector3 pos, Vector3 radius)
        {
            // Starts as a point at pos and grows by radius on every side, so the size is twice the
            // radius.
            this = new Cube(pos);
            Expand(radius);
        }

        /// <summary>
        /// Create a new instance of the Cube structure.
        /// </summary>
        public Cube(Vector3 pos, float expand)
        {
            // Assigning this first sets every field, which is required before instance methods can
            // be called from a struct constructor.
            this = new Cube();
            Collapse(pos);
            Expand(expand);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get the specifed corner of the cube.
        /// </summary>
        /// <param name="isRight">Determine if the position shall intake the right value of the cube.</param>
        /// <param name="isTop">Determine if the position shall intake the top value of the cube.</param>
        /// <param name="isNear">Determine if the position shall intake the near value of the cube.</param>
        /// <returns></returns>
        public Vector3 GetCorner(bool isRight, bool isTop, bool isNear)
        {
            return new Vector3(
                isRight ? right : left,
                isTop ? top : bottom,
                isNear ? near : far
                );
        }

        /// <summary>
        /// Collapse the Cube into one position.
        /// </summary>
        /// <param name="pos"></param>
        public void Collapse(Vector3 pos)
        {
            left = pos.X;
            right = pos.X;
            bottom = pos.Y;
            top = pos.Y;
            far = pos.Z;
            near = pos.Z;
        }

        /// <summary>
        /// Expand all sides of the Cube object by a specified amount.
        /// </summary>
        /// <param name="value">The value to expand by</param>
        public void Expand(float value)
        {
            Expand(value, value, value);
        }

        /// <summary>
        /// Expand all sides of the Cube object by a specified amount.
        /// </summary>
        /// <param name="value">The value to expand by</param>
        public void Expand(Vector3 value)
        {
            Expand(value.X, value.Y, value.Z);
        }

        /// <summary>
        /// Expand the cube by side.
        /// </summary>
        /// <param name="x">Expands the x and width value of the cube.</param>
        /// <param name="y">Expands the y and height value of the cube.</param>
        /// <param name="z">Expands the z and length value of the cube.</param>
        public void Expand(float x, float y, float z)
        {
            // Each side moves outward by the amount, so the size grows by twice the value, e.g.
            // Expand(1) on a width-2 box gives width 4; negative values shrink the box.
            left -= x;
            right += x;
            bottom -= y;
            top += y;
            far -= z;
            near += z;
        }

        /// <summary>
        /// Scale the cube by a multiplier. This will effect the cube's size and position.
        /// </summary>
        /// <param name="scale">A multiplier to apply to the object.</param>
        public void Scale(float scale)
        {
            // Position is set first so that Size keeps the new lower corner, e.g. Position (2,2,2)
            // and Size (1,1,1) scaled by 2 give Position (4,4,4) and Size (2,2,2).
            Position = Position * scale;
            Size = Size * scale;
        }

        /// <summary>
        /// Expand the size if smaller than the specified size.
        /// </summary>
        /// <param name="minimumSize">The minimum size that the Cube needs to be.</param>
        public void SizeUnion(Vector3 minimumSize)
        {
            Vector3 Combined = Vector3.Zero;

            // If the queried size is smaller than the current size,
            // the current size shall be expanded.

            if (this.Width < minimumSize.X)
                Combined.X = minimumSize.X - this.Width;

            // Only axes that are too small get a value; the others stay at zero, so those axes are
            // left unchanged.
            if (this.Height < minimumSize.Y)
                Combined.Y = minimumSize.Y - this.Height;

            if (this.Length < minimumSize.Z)
                Combined.Z = minimumSize.Z - this.Length;

            // Expand grows both sides of an axis, so half the deficit is applied to each side and
            // the result matches minimumSize, e.g. width 2 with minimum 5 gives width 5.
            Expand(Combined * 0.5f);
        }

        /// <summary>
        /// Union two Cube objects and expand the size if smaller than the specified size.
        /// </summary>
        /// <param name="cube">The Cube to union</param>
        public void SizeUnion(Cube cube)
        {
            SizeUnion(cube.Size);
        }

        /// <summary>
        /// Union two Cube objects into on large Cube if they are overlapped or intersected.
        /// </summary>
        /// <param name="cube">The Cube to union</param>
        public void Union(Cube cube)
        {
            // Values are based on XNA's Rectangle class, although values are different.

            if (cube.left < left)
                left = cube.left;
            // Takes the lowest minimum and the highest maximum on each axis, so the result always
            // contains both boxes, even when they do not overlap.
            if (cube.bottom < bottom)
                bottom = cube.bottom;
            if (cube.far < far)
                far = cube.far;

            if (cube.right > right)
                right = cube.right;
            if (cube.top > top)
                top = cube.top;
            if (cube.near > near)
                near = cube.near;
        }

        /// <summary>
        /// Expand the Cube so that it contains the specified point.
        /// </summary>
        /// <param name="v">The point to union</param>
        public void Union(Vector3 v)
        {
            // Values are based on XNA's Rectangle class, although values are different.

            if (v.X < left)
                left = v.X;
            else if(v.X > right)
                right = v.X;

            // The else assumes bottom <= top; an inverted box could otherwise need both edges
            // moved.
            if (v.Y < bottom)
                bottom = v.Y;
            else if (v.Y > top)
                top = v.Y;

            // Same rule for depth: far is the lower bound and near the upper bound.
            if (v.Z < far)
                far = v.Z;
            else if (v.Z > near)
                near = v.Z;
        }

        /// <summary>
        /// Cut off the Cube's left, right, top, and bottom at the bounds of another Cube if overlapping.
        /// </summary>
        /// <param name="cube">The Cube to trim to.</param>
        public void Trim(Cube cube)
        {
            // An edge is moved only when the other box's edge lies strictly inside this one, so a
            // box with no overlap leaves this one unchanged.
            if (cube.left > left && cube.left < right)
                left = cube.left;
            if (cube.bottom > bottom && cube.bottom < top)
                bottom = cube.bottom;
            if (cube.far > far && cube.far < near)
                far = cube.far;

            // Together with the lower edges above, this cuts the box down to the overlap, e.g.
            // [0,10] trimmed by [4,20] gives [4,10].
            if (cube.right < right && cube.right > left)
                right = cube.right;
            if (cube.top < top && cube.top > bottom)
                top = cube.top;
            if (cube.near < near && cube.near > far)
                near = cube.near;
        }

        /// <summary>
        /// Determine if a Cube object contains a specified point.
        /// </summary>
        /// <param name="p">The point to check for.</param>
        /// <returns>True if the point is contained within the Cube.</returns>
        public bool Contains(Vector3 p)
        {
            // The faces count as inside (inclusive bounds).
            if (p.X >= left && p.X <= right &&
                 p.Y >= bottom && p.Y <= top &&
                 p.Z >= far && p.Z <= near) return true;

            return false;
        }

        /// <summary>
        /// Determine if a Cube object contains a specified point, checking specified value.
        /// </summary>
        /// <param name="p">The point to check.</param>
        /// <param name="x">Enable X checking</param>
        /// <param name="y">Enable Y checking</param>
        /// <param name="z">Enable Z checking</param>
        public bool Contains(Vector3 p, bool x, bool y, bool z)
        {
            // A disabled axis is not checked, so if all flags are false the result is always true.
            if (x && !(p.X >= left && p.X <= right)) return false;
            if (y && !(p.Y >= bottom && p.Y <= top)) return false;
            if (z && !(p.Z >= far && p.Z <= near)) return false;

            return true;
        }

        /// <summary>
        /// Clamp a Vector3 object to an internal position relative to the cube.
        /// </summary>
        /// <param name="p">The Vector3 object to clamp.</param>
        /// <returns>Vector3 bounded to the Cube.</returns>
        public Vector3 GetContainedPoint(Vector3 p)
        {
            // Clamps each axis to the box; a point already inside is returned unchanged.
            if (p.X < left)
                p.X = left;
            else if (p.X > right)
                p.X = right;

            if (p.Y < bottom)
                p.Y = bottom;
            else if (p.Y > top)
                p.Y = top;

            if (p.Z < far)
                p.Z = far;
            else if (p.Z > near)
                p.Z = near;

            return p;
        }

        /// <summary>
        /// Determine if a Cube object contains another Cube.
        /// </summary>
        /// <param name="cube">The Cube to check for.</param>
        /// <returns>True if the Cube contains the Cube.</returns>
        public bool Contains(Cube cube)
        {
            // Values are based on XNA's Rectangle class, although values are different.

            if (cube.left >= left && cube.right <= right &&
                cube.far >= far && cube.near <= near &&
                cube.bottom >= bottom && cube.top <= top) return true;

            return false;
        }

        /// <summary>
        /// Determine if a Cube object intersects with another Cube.
        /// </summary>
        /// <param name="cube">The Cube to check for.</param>
        /// <returns>True if the Cube is intersected by another Cube.</returns>
        public bool Intersects(Cube cube)
        {
            return IntersectsRef(ref cube);
        }

        /// <summary>
        /// Touching faces count as intersecting, since the comparisons are inclusive; passing by
        /// ref avoids copying the six floats.
        /// </summary>
        public bool IntersectsRef(ref Cube cube)
        {
            // Values are based on XNA's Rectangle class, although values are different.

            if (cube.right >= left && cube.left <= right &&
                cube.near >= far && cube.far <= near &&
                cube.top >= bottom && cube.bottom <= top) return true;

            return false;
        }

        /// <summary>
        /// Morph the current Cube object by common characteristics to the specifed Cube.
        /// </summary>
        /// <param name="cube">The Cube to modify by.</param>
        /// <param name="percentage">The alteration percentage.</param>
        public void MorphTo(Cube cube, float percentage)
        {
            // Only an upper cap is applied: a negative percentage moves the box away from the
            // target, and Z and Length are left unchanged.
            if (percentage > 1) percentage = 1;
            X += (cube.X - X) * percentage;
            Y += (cube.Y - Y) * percentage;
            // X and Y are set before Width and Height; X keeps the old width, then the width
            // change moves only the right edge.
            Width += (cube.Width - Width) * percentage;
            Height += (cube.Height - Height) * percentage;
        }

        /// <summary>
        /// Convert the cube to XNA's BoundingBox in Vector3 for compatibility.
        /// </summary>
        /// <returns>Returns BoundingBox</returns>
        public BoundingBox ToBoundingBox()
        {
            // Assumes min <= max on every axis; BoundingBox does not reorder the corners.
            return new BoundingBox(this.Position, this.UpperPosition);
        }

        /// <summary>
        /// Convert the cube to a 3-Dimensional triangle-list with 36 vectors representing points.
        /// </summary>
        /// <returns>Vector3[] Array</returns>
        public Vector3[] ToTriangleList()
        {
            // Six faces, each with two triangles of three vertices; indices 3 and 4 of each face
            // are filled by the loop below.
            Vector3[] a = new Vector3[36];

            // Setup Backwards Wall
            a[0] = new Vector3(Left, Bottom, Near);
            a[2] = new Vector3(Left, Top, Near);
            a[1] = new Vector3(Right, Bottom, Near);
            a[5] = new Vector3(Right, Top, Near);

            a[6] = new Vector3(Right, Bottom, Far);
            a[8] = new Vector3(Right, Top, Far);
            a[7] = new Vector3(Left, Bottom, Far);
            a[11] = new Vector3(Left, Top, Far);

            // Setup Left Wall

            a[12] = new Vector3(Left, Bottom, Far);
            a[14] = new Vector3(Left, Top, Far);
            a[13] = new Vector3(Left, Bottom, Near);
            a[17] = new Vector3(Left, Top, Near);

            a[18] = new Vector3(Right, Bottom, Near);
            a[20] = new Vector3(Right, Top, Near);
            a[19] = new Vector3(Right, Bottom, Far);
            a[23] = new Vector3(Right, Top, Far);

            // Setup Top Wall

            a[24] = new Vector3(Left, Top, Near);
            a[26] = new Vector3(Left, Top, Far);
            a[25] = new Vector3(Right, Top, Near);
            a[29] = new Vector3(Right, Top, Far);

            // Setup Bottom Wall

            a[30] = new Vector3(Left, Bottom, Far);
            a[32] = new Vector3(Left, Bottom, Near);
            a[31] = new Vector3(Right, Bottom, Far);
            a[35] = new Vector3(Right, Bottom, Near);

            // Duplicate Points so we have a solid, rectangular cube.

            for (int i = 0; i < 36; i += 6)
            {
                // The second triangle of each face reuses corners 2 and 1 of the first, so each
                // group of six reads a,b,c,c,b,d.
                a[i + 3] = a[i + 2];
                a[i + 4] = a[i + 1];
            }

            return a;
        }

        /// <summary>
        /// Return the cube surrounding the vectors in the array.
        /// </summary>
        /// <param name="v">Array of vector3s</param>
        /// <returns>Cube surrounds the given vector3s.</returns>
        public static Cube GetCube(Vector3[] v)
        {
            // Starting from the first point rather than a zero box keeps the origin out of the
            // result; an empty array throws.
            Cube c = new Cube();
            c.Collapse(v[0]);

            foreach (Vector3 v2 in v)
                c.Union(v2);

            return c;
        }

        /// <summary>
        /// Return the cube surrounding the vectors in the array.
        /// </summary>
        /// <param name="v">Array of vector3s</param>
        /// <returns>Cube surrounds the given vector3s.</returns>
        public static Cube GetCube(Vertex[] v)
        {
            Cube c = new Cube();
            c.Collapse(v[0].Position);

            foreach (Vertex v2 in v)
                c.Union(v2.Position);

            return c;
        }

        /// <summary>
        /// Return the cube surrounding the vectors in the array.
        /// </summary>
        /// <param name="v">Array of vector3s</param>
        /// <returns>Cube surrounds the given vector3s.</returns>
        public static Cube GetCube(Vertex[] v, int start, int count)
        {
            Cube c = new Cube();
            c.Collapse(v[start].Position);

            // Covers count vertices starting at start; a count of 1 or less gives a point box at
            // v[start].
            for (int i = start + 1; i < start + count; i++)
                c.Union(v[i].Position);

            return c;
        }

        /// <summary>
        /// Return the cube surrounding the points.
        /// </summary>
        /// <param name="tri">Triangle structure containing points to surround.</param>
        /// <returns>Cube surrounds the given points.</returns>
        public static Cube GetCube(Triangle tri)
        {
            Cube c = new Cube();
            c.Collapse(tri.P1);
            c.Union(tri.P2);
            c.Union(tri.P3);

            return c;
        }
        #endregion
    }
}
