// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): Plane, Ray, BoundingBox, BoundingSphere and BoundingFrustum,
// written from the game's calls. Collisions rest on these, so they do the real geometry.
using System;
using System.Globalization;
using NPlane = System.Numerics.Plane;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Plane: points p with Dot(Normal, p) + D == 0.
    /// </summary>
    [Serializable]
    public struct Plane : IEquatable<Plane>
    {
        /// <summary>Plane normal.</summary>
        public Vector3 Normal;
        /// <summary>Distance term: Dot(Normal, p) + D == 0 on the plane.</summary>
        public float D;

        /// <summary>Creates a plane from a normal and distance term.</summary>
        public Plane(Vector3 normal, float d) { Normal = normal; D = d; }
        /// <summary>Creates the plane through three points; the normal is Normalize(Cross(point2 - point1, point3 - point1)).</summary>
        public Plane(Vector3 point1, Vector3 point2, Vector3 point3)
        {
            Normal = Vector3.Normalize(Vector3.Cross(point2 - point1, point3 - point1));
            D = -Vector3.Dot(Normal, point1);
        }

        internal NPlane N => new NPlane(Normal.N, D);

        /// <summary>Dot(Normal, value): the normal's part of a direction.</summary>
        public float DotNormal(Vector3 value) { return Vector3.Dot(Normal, value); }

        /// <summary>Equality.</summary>
        public static bool operator ==(Plane a, Plane b) { return a.Normal == b.Normal && a.D == b.D; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Plane a, Plane b) { return !(a == b); }
        /// <summary>Equality.</summary>
        public bool Equals(Plane other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Plane p && this == p; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return Normal.GetHashCode() + D.GetHashCode(); }
        /// <summary>"{Normal:.. D:..}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{Normal:{0} D:{1}}}", Normal, D); }
    }

    /// <summary>
    /// Half-line from Position along Direction.
    /// </summary>
    [Serializable]
    public struct Ray : IEquatable<Ray>
    {
        /// <summary>Start point.</summary>
        public Vector3 Position;
        /// <summary>Direction (distances returned are in units of its length).</summary>
        public Vector3 Direction;

        /// <summary>Creates a ray.</summary>
        public Ray(Vector3 position, Vector3 direction) { Position = position; Direction = direction; }

        /// <summary>
        /// Distance along the ray to the plane, from either side; null when the ray is parallel to the plane
        /// or the plane is behind the start (a start on the plane, within a small tolerance, gives 0).
        /// </summary>
        public float? Intersects(Plane plane)
        {
            float den = Vector3.Dot(plane.Normal, Direction);
            if (Math.Abs(den) < 1e-5f)
            {
                return null;
            }
            float t = (-plane.D - Vector3.Dot(plane.Normal, Position)) / den;
            if (t < 0f)
            {
                if (t < -1e-5f)
                {
                    return null;
                }
                t = 0f;
            }
            return t;
        }

        /// <summary>See Intersects(Plane).</summary>
        public void Intersects(ref Plane plane, out float? result) { result = Intersects(plane); }

        /// <summary>Distance along the ray to the box; 0 when the start is inside; null when missed.</summary>
        public float? Intersects(BoundingBox box)
        {
            float tMin = 0f, tMax = float.MaxValue;
            if (!Slab(Position.X, Direction.X, box.Min.X, box.Max.X, ref tMin, ref tMax)
                || !Slab(Position.Y, Direction.Y, box.Min.Y, box.Max.Y, ref tMin, ref tMax)
                || !Slab(Position.Z, Direction.Z, box.Min.Z, box.Max.Z, ref tMin, ref tMax))
            {
                return null;
            }
            return tMin;
        }

        private static bool Slab(float p, float d, float min, float max, ref float tMin, ref float tMax)
        {
            if (Math.Abs(d) < 1e-6f)
            {
                return p >= min && p <= max;
            }
            float t1 = (min - p) / d, t2 = (max - p) / d;
            if (t1 > t2)
            {
                float t = t1; t1 = t2; t2 = t;
            }
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }


        /// <summary>Equality.</summary>
        public static bool operator ==(Ray a, Ray b) { return a.Position == b.Position && a.Direction == b.Direction; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(Ray a, Ray b) { return !(a == b); }
        /// <summary>Equality.</summary>
        public bool Equals(Ray other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is Ray r && this == r; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return Position.GetHashCode() + Direction.GetHashCode(); }
        /// <summary>"{Position:.. Direction:..}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{Position:{0} Direction:{1}}}", Position, Direction); }
    }

    /// <summary>
    /// Axis-aligned box from Min to Max (not reordered).
    /// </summary>
    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        /// <summary>Lowest corner.</summary>
        public Vector3 Min;
        /// <summary>Highest corner.</summary>
        public Vector3 Max;

        /// <summary>Creates a box from its corners.</summary>
        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }


        /// <summary>Whether the box and sphere overlap (touching counts).</summary>
        public void Intersects(ref BoundingSphere sphere, out bool result)
        {
            Vector3 nearest = Vector3.Min(Vector3.Max(sphere.Center, Min), Max);
            result = Vector3.DistanceSquared(nearest, sphere.Center) <= sphere.Radius * sphere.Radius;
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(BoundingBox a, BoundingBox b) { return a.Min == b.Min && a.Max == b.Max; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(BoundingBox a, BoundingBox b) { return !(a == b); }
        /// <summary>Equality.</summary>
        public bool Equals(BoundingBox other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is BoundingBox b && this == b; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return Min.GetHashCode() + Max.GetHashCode(); }
        /// <summary>"{Min:.. Max:..}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{Min:{0} Max:{1}}}", Min, Max); }
    }

    /// <summary>
    /// Sphere from a centre and radius.
    /// </summary>
    [Serializable]
    public struct BoundingSphere : IEquatable<BoundingSphere>
    {
        /// <summary>Centre.</summary>
        public Vector3 Center;
        /// <summary>Radius.</summary>
        public float Radius;

        /// <summary>Creates a sphere.</summary>
        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        /// <summary>The smallest sphere holding the box: centred on it, reaching its corners.</summary>
        public static BoundingSphere CreateFromBoundingBox(BoundingBox box)
        {
            Vector3 center = (box.Min + box.Max) * 0.5f;
            return new BoundingSphere(center, Vector3.Distance(center, box.Max));
        }

        /// <summary>Whether the spheres overlap (touching counts).</summary>
        public bool Intersects(BoundingSphere sphere)
        {
            float r = Radius + sphere.Radius;
            return Vector3.DistanceSquared(Center, sphere.Center) <= r * r;
        }

        /// <summary>Equality.</summary>
        public static bool operator ==(BoundingSphere a, BoundingSphere b) { return a.Center == b.Center && a.Radius == b.Radius; }
        /// <summary>Inequality.</summary>
        public static bool operator !=(BoundingSphere a, BoundingSphere b) { return !(a == b); }
        /// <summary>Equality.</summary>
        public bool Equals(BoundingSphere other) { return this == other; }
        /// <summary>Equality.</summary>
        public override bool Equals(object obj) { return obj is BoundingSphere s && this == s; }
        /// <summary>Hash code.</summary>
        public override int GetHashCode() { return Center.GetHashCode() + Radius.GetHashCode(); }
        /// <summary>"{Center:.. Radius:..}".</summary>
        public override string ToString() { return string.Format(CultureInfo.CurrentCulture, "{{Center:{0} Radius:{1}}}", Center, Radius); }
    }

    /// <summary>
    /// View frustum of a view-projection matrix. The game only constructs one and keeps it.
    /// </summary>
    public class BoundingFrustum
    {
        /// <summary>Creates the frustum of a view-projection matrix.</summary>
        public BoundingFrustum(Matrix value) { Matrix = value; }

        /// <summary>The view-projection matrix the frustum comes from.</summary>
        public Matrix Matrix { get; set; }

        /// <summary>Whether the box is at least partly inside the frustum: no side plane has the whole box behind it.</summary>
        public bool Intersects(BoundingBox box)
        {
            Matrix m = Matrix;
            // Side planes of the clip volume (x, y in [-w, w], z in [0, w]) in world space, facing in.
            Vector4[] planes =
            {
                new Vector4(m.M14 + m.M11, m.M24 + m.M21, m.M34 + m.M31, m.M44 + m.M41),
                new Vector4(m.M14 - m.M11, m.M24 - m.M21, m.M34 - m.M31, m.M44 - m.M41),
                new Vector4(m.M14 + m.M12, m.M24 + m.M22, m.M34 + m.M32, m.M44 + m.M42),
                new Vector4(m.M14 - m.M12, m.M24 - m.M22, m.M34 - m.M32, m.M44 - m.M42),
                new Vector4(m.M13, m.M23, m.M33, m.M43),
                new Vector4(m.M14 - m.M13, m.M24 - m.M23, m.M34 - m.M33, m.M44 - m.M43),
            };
            foreach (Vector4 p in planes)
            {
                float x = p.X >= 0 ? box.Max.X : box.Min.X;
                float y = p.Y >= 0 ? box.Max.Y : box.Min.Y;
                float z = p.Z >= 0 ? box.Max.Z : box.Min.Z;
                if (p.X * x + p.Y * y + p.Z * z + p.W < 0)
                    return false;
            }
            return true;
        }
    }
}
