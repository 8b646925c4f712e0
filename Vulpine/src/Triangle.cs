namespace Vulpine
{
    #region Using Statements

    using System;
    using Microsoft.Xna.Framework;
    using Vulpine.Mathematics;
    using Microsoft.Xna.Framework.Graphics;

    #endregion

    /// <summary>
    /// A Triangle 3D object that contains three Vector3 corners.
    /// </summary>
    public struct Triangle
    {
        #region Triangle Objects
        /// <summary>
        /// The first point that makes up the triangle.
        /// </summary>
        public Vector3 P1;

        /// <summary>
        /// The second point that makes up the triangle.
        /// </summary>
        public Vector3 P2;

        /// <summary>
        /// The third point that makes up the triangle.
        /// </summary>
        public Vector3 P3;
        #endregion

        #region Methods
        /// <summary>
        /// Gets the triangle normal
        /// </summary>
        public Vector3 GetNormal()
        {
            // Winding order matters: the normal is (P2 - P1) x (P3 - P2), so swapping any two
            // corners flips its direction.
            Vector3 normal;

            Vector3 v1;
            Vector3 v2;

            Vector3.Subtract(ref P2, ref P1, out v1);
            Vector3.Subtract(ref P3, ref P2, out v2);

            Vector3.Cross(ref v1, ref v2, out normal);

            // A degenerate triangle (collinear or repeated corners) gives a zero cross product;
            // normalizing it would produce NaN, so zero is returned as is.
            if (normal != Vector3.Zero)
                normal.Normalize();

            return normal;
        }

        /// <summary>
        /// Detects whether the given ray hits this triangle.
        /// </summary>
        public bool CollideRay(Ray ray)
        {
            return Collide.RayTriangle(ray, this);
        }

        /// <summary>
        /// Get the halfway point between the triangle's points.
        /// </summary>
        public Vector3 Center
        {
            // 0.33333334f is the nearest float to one third, so this is the average of the three
            // corners.
            get
            {
                // Divide by 3 to get locate the point that is an average of all points.
                return (P1 + P2 + P3) * 0.33333334f;
            }
        }

        /// <summary>
        /// Creates a new instance of Triangle.
        /// </summary>
        /// <param name="points">An array of Vector3 points that make up the X, Y, and Z vector object.</param>
        /// <param name="pos">A starting position.</param>
        /// <param name="startIndex">Specifies where to begin within the passed array.</param>
        public Triangle(Vector3[] points, Vector3 pos, int startIndex)
        {
            // The array must hold at least startIndex + 3 elements; every corner is offset by the
            // same pos.
            P1 = points[startIndex] + pos;
            P2 = points[startIndex + 1] + pos;
            P3 = points[startIndex + 2] + pos;
        }

        /// <summary>
        /// Creates a new instance of Triangle.
        /// </summary>
        /// <param name="points">An array of Vertex points that makes up the X, Y, and Z vector object.</param>
        /// <param name="pos">A starting position.</param>
        /// <param name="startIndex">Specifies where to begin within the passed array.</param>
        public Triangle(Vertex[] points, Vector3 pos, int startIndex)
        {
            // Same layout rule as the Vector3 overload: three consecutive vertices from
            // startIndex, each offset by pos.
            P1 = points[startIndex].Position + pos;
            P2 = points[startIndex + 1].Position + pos;
            P3 = points[startIndex + 2].Position + pos;
        }

        /// <summary>
        /// Creates a new instance of Triangle.
        /// </summary>
        /// <param name="A">A Vector3 point that makes up the X, Y, and Z vector object.</param>
        /// <param name="B">A Vector3 point that makes up the X, Y, and Z vector object.</param>
        /// <param name="C">A Vector3 point that makes up the X, Y, and Z vector object.</param>
        public Triangle(Vector3 A, Vector3 B, Vector3 C)
        {
            P1 = A;
            P2 = B;
            P3 = C;
        }
        #endregion

        #region Operators
        /// <summary>
        /// The struct is passed by value, so the caller's triangle is left unchanged; dividing by
        /// zero yields infinities, not an exception.
        /// </summary>
        public static Triangle operator /(Triangle t, float v)
        {
            t.P1 = t.P1 / v;
            t.P2 = t.P2 / v;
            t.P3 = t.P3 / v;

            return t;
        }

        public static Triangle operator /(Triangle t, Vector3 v)
        {
            t.P1 = t.P1 / v;
            t.P2 = t.P2 / v;
            t.P3 = t.P3 / v;

            return t;
        }

        /// <summary>
        /// Component-wise scaling, e.g. (1,2,3) * (2,1,0) = (2,2,0) for each corner.
        /// </summary>
        public static Triangle operator *(Triangle t, Vector3 v)
        {
            t.P1 = t.P1 * v;
            t.P2 = t.P2 * v;
            t.P3 = t.P3 * v;

            return t;
        }
        #endregion

        #region Overrided Methods
        public override string ToString()
        {
            // No separator is written between the corners, so the parts run together in the output
            // text.
            return "P1: " + P1 + "P2: " + P2 + "P3: " + P3;
        }
        #endregion

        #region Nearest Point Calculators
        /// <summary>
        /// Get a new Vector3 point relative to the nearest point to the plane.
        /// </summary>
        /// <param name="p">The current position of the object to normalize</param>
        /// <returns>A contained Vector3.</returns>
        public Vector3 NearestPoint(Vector3 p)
        {
            Vector3 projected = Vector3.Zero;
            Vector3 result = Vector3.Zero;

            Vector3 normal = GetNormal();

            // Signed distance from p to the plane through P1; the sign says which side of the
            // plane p lies on.
            result = p - P1;
            float planeDist = Vector3.Dot(normal, result);

            // Projects p onto the plane along the normal, e.g. with normal (0,1,0) and p 5 above
            // the plane, Y drops by 5.
            projected = p;
            projected.X -= normal.X * planeDist;
            projected.Y -= normal.Y * planeDist;
            projected.Z -= normal.Z * planeDist;

            // If the projection lands outside the triangle, the nearest point is on an edge
            // instead.
            if (Collide.PointInTri(projected, this))
                return projected;

            return NearestPointOnLine(p);
        }

        /// <summary>
        /// Get a new contained Vector3 point relative to the nearest line.
        /// </summary>
        /// <param name="p">The current position of the object to normalize</param>
        /// <returns>A contained Vector3.</returns>
        public Vector3 NearestPointOnLine(Vector3 p)
        {
            short lineID = 0;
            return NearestPointOnLine(p, out lineID);
        }

        /// <summary>
        /// lineID is 0 for P1-P2, 1 for P2-P3 and 2 for P3-P1, matching GetLine.
        /// </summary>
        public Vector3 NearestPointOnLine(Vector3 p, out short lineID)
        {
            Vector3 A = new Line(P1, P2).NearestPoint(p);
            Vector3 B = new Line(P2, P3).NearestPoint(p);
            Vector3 C = new Line(P3, P1).NearestPoint(p);

            float distanceA = Vector3.Subtract(p, A).Length();
            float distanceB = Vector3.Subtract(p, B).Length();
            float distanceC = Vector3.Subtract(p, C).Length();
            
            float nearestDistance = distanceA;
            Vector3 nearestPoint = A;

            lineID = 0;

            // Strict comparisons keep the earlier edge on a tie, so edge 0 wins over 1 and 1 over
            // 2.
            if (distanceB < nearestDistance)
            {
                nearestDistance = distanceB;
                lineID = 1;
                nearestPoint = B;
            }
            if (distanceC < nearestDistance) 
            {
                lineID = 2;
                nearestPoint = C;
            }  

            return nearestPoint;
        }
        #endregion

        #region Line Methods

        public Vector3[] ToVector3Array()
        {
            Vector3[] vs = new Vector3[3];

            vs[0] = P1;
            vs[1] = P2;
            vs[2] = P3;

            return vs;
        }

        /// <summary>
        /// Any id other than 1 or 2, including negatives, returns the P1-P2 edge.
        /// </summary>
        public Line GetLine(int lineID)
        {
            switch (lineID)
            {
                default:
                    return new Line(P1, P2);
                case 1:
                    return new Line(P2, P3);
                case 2:
                    return new Line(P3, P1);
            }
        }
        #endregion

        public static Triangle Transform(Triangle tri, Matrix matrix)
        {
            return new Triangle(
                Vector3.Transform(tri.P1, matrix), 
                Vector3.Transform(tri.P2, matrix), 
                Vector3.Transform(tri.P3, matrix));
        }

        #region Static Methods
        /// <summary>
        /// Unlike the constructor, no position offset is applied here.
        /// </summary>
        public static Triangle GetTriangle(int startIndex, Vertex[] verticies)
        {
            return new Triangle(verticies[startIndex].Position, verticies[startIndex + 1].Position, verticies[startIndex + 2].Position);
        }
        #endregion
    }
}
