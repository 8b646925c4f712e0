using System;
using System.Collections.Generic;
using Vulpine;
using Microsoft.Xna.Framework;

namespace Vulpine.Mathematics
{
	public class Collide
	{
		/// <summary>
		/// Fan from path[0]; only correct for convex paths, and fewer than three points give an
		/// empty list.
		/// </summary>
		public static List<Triangle> ConvexTriangulation(List<Vector3> path)
		{
			List<Triangle> list = new List<Triangle>();
			int i = 0;
			while (i < path.Count - 2)
			{
				Triangle t = new Triangle();
				t.P1 = path[0];
				t.P2 = path[i + 1];
				t.P3 = path[i + 2];
				list.Add(t);
				i++;
			}
			return list;
		}

		/// <summary>
		/// How much of a vector's length we'd need to hit the target.
		/// </summary>
		/// <param name="point">Starting point</param>
		/// <param name="vector">Travel direction</param>
		/// <param name="target">Target to reach</param>
		/// <returns>Length value that would get the vector to the target if the vector were multiplied by this value</returns>
		public static float VectorDistanceToTarget(Vector3 point, Vector3 vector, Vector3 target)
		{
			// Equals the needed multiplier only when vector has unit length; otherwise it is
			// scaled by the squared length.
			return Vector3.Dot(vector, target - point);
		}

		public static bool PointInTri(Vector3 p, Triangle tri)
		{
			return PointInTriRef(ref p, ref tri);
		}

		/// <summary>
		/// Same-side test: the three cross products of corner vectors must all point the same way,
		/// so points off the plane are judged by projection. Points on an edge count as inside.
		/// </summary>
		public static bool PointInTriRef(ref Vector3 p, ref Triangle tri)
		{
			Vector3
				a,
				b,
				c;
			Vector3
				pa,
				pb,
				pc;

			a.X = tri.P1.X - p.X;
			a.Y = tri.P1.Y - p.Y;
			a.Z = tri.P1.Z - p.Z;

			b.X = tri.P2.X - p.X;
			b.Y = tri.P2.Y - p.Y;
			b.Z = tri.P2.Z - p.Z;

			c.X = tri.P3.X - p.X;
			c.Y = tri.P3.Y - p.Y;
			c.Z = tri.P3.Z - p.Z;
			Vector3.Cross(ref b, ref c, out pa);
			Vector3.Cross(ref c, ref a, out pb);
			// Degenerate triangles give zero crosses, which pass both tests.
			if (Vector3.Dot(pa, pb) < 0.0f)
			{
				return false;
			}

			Vector3.Cross(ref a, ref b, out pc);
			if (Vector3.Dot(pa, pc) < 0.0f)
			{
				return false;
			}

			return true;
		}

		public static bool PointInSphere(Vector3 point, Vector3 sO, float sR)
		{
			Vector3
				l;
			l.X = point.X - sO.X;
			l.Y = point.Y - sO.Y;
			l.Z = point.Z - sO.Z;
			float
				len = l.Length();

			if (len <= sR)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Check if the point is within the specified radius of the vector
		/// </summary>
		/// <param name="point">The point to check</param>
		/// <param name="line">The line</param>
		/// <param name="thickness">Hit detection radius</param>
		public static bool PointWithinLine(Vector3 point, Line line, float thickness, float minDist)
		{
			Vector3
				nPoint = line.NearestPoint(point);
			float
				dist;
			Vector3
				d = nPoint - point;
			if (d.Length() < thickness)
			{
				dist = (nPoint - line.P2).Length();
				if (dist > minDist && dist < line.Length - minDist)
				{
					return true;
				}
			}
			return false;
		}

		public static bool RayPlane(Ray ray, Triangle tri, ref Vector3 hitPoint)
		{
			return RayPlane(ray, new Plane(tri.P1, tri.P2, tri.P3), ref hitPoint);
		}

		public static bool RayPlane(Ray ray, Plane plane, ref Vector3 hitPoint)
		{
			// Ray.Intersects gives no hit behind the origin or parallel to the plane.
			var
				val = ray.Intersects(plane);
			if (!val.HasValue)
			{
				return false;
			}

			hitPoint = ray.Position + ray.Direction * val.Value;
			return true;
		}

		/// <summary>
		/// Detects whether the given ray hits the given triangle.
		/// </summary>
		/// <returns>Whether or not the given ray hits the given triangle.</returns>
		public static bool RayTriangle(Ray ray, Triangle tri)
		{
			Vector3
				hitPoint = Vector3.Zero;
			return RayTriangle(ray, tri, ref hitPoint);
		}

		public static bool RayTriangle(Ray ray, Triangle tri, ref Vector3 hitPoint)
		{
			if (RayPlane(ray, new Plane(tri.P1, tri.P2, tri.P3), ref hitPoint) &&
				PointInTriRef(ref hitPoint, ref tri))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Detects whether the given ray hits the given triangle, or hits its plane within the offset of the triangle.
		/// </summary>
		/// <returns>Whether or not the given ray hits the given triangle within the offset.</returns>
		public static bool RayTriangleOffset(Ray ray, Triangle tri, float offset)
		{
			Vector3
				hitPoint = Vector3.Zero;
			return RayTriangleOffset(ray, tri, offset, ref hitPoint);
		}

		public static bool RayTriangleOffset(Ray ray, Triangle tri, float offset, ref Vector3 hitPoint)
		{
			if (RayPlane(ray, tri, ref hitPoint))
			{
				if (PointInTriRef(ref hitPoint, ref tri))
				{
					return true;
				}
				else if ((hitPoint - tri.NearestPointOnLine(hitPoint)).Length() < offset)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Detects an intersection between a ray and a plane. Treats the Ray's position as the start of the line and the ray's direction
		/// as the end of the line. The length of the ray's direction should be taken in account. Be sure to grab the position of the
		/// intersection and not the distance to it.
		/// </summary>
		public static bool LineTriangleOffset(Ray ray, Triangle tri, float offset, float length)
		{
			Vector3
				hitPoint = Vector3.Zero;
			if (RayTriangleOffset(ray, tri, offset, ref hitPoint))
			{
				// Length is measured in world units from the origin, so the ray direction should
				// be normalized.
				return (ray.Position - hitPoint).Length() <= length;
			}
			return false;
		}

		/// <summary>
		/// Alternative method of detecting intersection point of triangle and line. The triangle's normal must come facing the start of the line!
		/// </summary>
		public static bool LineTriangle(Line line, Triangle tri)
		{
			Vector3 hitPoint = Vector3.Zero;
			if (RayPlane(new Ray(line.P1, Vector3.Normalize(Vector3.Subtract(line.P2, line.P1))), tri, ref hitPoint))
			{
				// Hits beyond P2 are rejected; a zero-length line makes Normalize give NaN.
				if (line.Length < Vector3.Subtract(line.P1, hitPoint).Length())
				{
					return false;
				}

				if (PointInTri(hitPoint, tri))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Polygon stored as a triangle strip; odd steps are covered by pairs, and the pair's
		/// first triangle is skipped when i+1 is past the end.
		/// </summary>
		public static bool RayPoly(Ray ray, Vector3[] poly)
		{
			int
				size = poly.Length;
			if (size < 3)
			{
				return false;
			}
			for (int i = 0; i < size; i += 2)
			{
				if (i == 0)
				{
					if (RayTriangle(ray, new Triangle(poly[i], poly[1 + i], poly[2 + i])))
					{
						return true;
					}
				}
				else
				{
					if (i + 1 < size && RayTriangle(ray, new Triangle(poly[i - 1], poly[i], poly[1 + i])))
					{
						return true;
					}
					if (RayTriangle(ray, new Triangle(poly[i - 2], poly[i - 1], poly[i])))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static float RayPlane(Vector3 rOrigin, Vector3 rVector, Plane plane)
		{
			float? result = new Ray(rOrigin, rVector).Intersects(plane);
			if (result != null)
			{
				return (float)result;
			}
			else
			{
				// -1 stands for no hit, so callers must test for negatives rather than null.
				return -1;
			}
		}

		/// <summary>
		/// Same as Vector3.Cross(v1, v2).
		/// </summary>
		public static Vector3 Wedge(Vector3 v1, Vector3 v2)
		{
			return new Vector3
			{
				X = v1.Y * v2.Z - v2.Y * v1.Z,
				Y = v1.Z * v2.X - v2.Z * v1.X,
				Z = v1.X * v2.Y - v2.X * v1.Y
			};
		}

		public static float? RaySphereSurface(Ray ray, Vector3 center, float radius)
		{
			return RaySphereSurface(ray.Position, ray.Direction, center, radius);
		}

		public static float? RaySphereSurface(Vector3 rO, Vector3 rV, Vector3 sO, float sR)
		{
			float?
				result;
			Vector3
				l = sO - rO;
			// l2 is the length, squared below; d2 is squared radius minus squared distance from
			// centre to ray.
			float
				l2 = l.Length(),
				t = Vector3.Dot(l, rV),
				d2 = sR * sR - (l2 * l2 - t * t),
				d = (float)(t - Math.Sqrt(d2));
			// A negative d2 means the ray misses the sphere.
			if (d2 < 0 || d < -sR)
			{
				result = null;
			}
			else
			{
				result = d;
			}
			return result;
		}

		public static float? UnsegmentedLineSphere(Ray ray, Vector3 sO, float sR)
		{
			Vector3
				l = sO - ray.Position;
			float
				l2 = l.Length(),
				t = Vector3.Dot(l, ray.Direction),
				d2 = sR * sR - (l2 * l2 - t * t);
			// The ray is treated as an infinite line, so the result can be negative when the
			// sphere is behind.
			if (d2 < 0)
			{
				return null;
			}
			return (float)(t - Math.Sqrt(d2));
		}

		/// <summary>
		/// Collide a cube against multiple triangles in a poly
		/// </summary>
		/// <param name="poly">This is not half the size of Triangle[], this is double</param>
		public static bool CubePoly(Cube box, Vector3[] poly)
		{
			int
				size = poly.Length;
			if (size < 3)
			{
				return false;
			}
			for (int i = 0; i < size; i += 2)
			{
				if (i == 0)
				{
					if (CubeTriangleSimple(box, new Triangle(poly[i], poly[1 + i], poly[2 + i])))
					{
						return true;
					}
				}
				else
				{
					if (i + 1 < size && CubeTriangleSimple(box, new Triangle(poly[i - 1], poly[i], poly[1 + i])))
					{
						return true;
					}
					if (CubeTriangleSimple(box, new Triangle(poly[i - 2], poly[i - 1], poly[i])))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static bool SphereTriangle(Vector3 origin, float radius, Triangle tri)
		{
			Vector3
				nP = tri.NearestPoint(origin);
			// Hit when the triangle's nearest point lies within the radius, boundary included.
			return PointInSphere(nP, origin, radius);
		}

		public static bool LineCube(Line line, Cube cube)
		{
			Ray
				ray = new Ray(line.P1, line.P2 - line.P1);

			// A zero-length line would normalize to NaN, so it is left unnormalized.
			if (ray.Direction != Vector3.Zero)
			{
				ray.Direction.Normalize();
			}

			BoundingBox
				bbox = new BoundingBox(cube.Position, cube.UpperPosition);
			float?
				len = ray.Intersects(bbox);

			// A start inside the box gives distance 0, which counts as a hit.
			if (len != null && (float)len < line.Length)
			{
				if (len != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only edges are tested; a box inside a large triangle's face with no edge crossing is
		/// missed.
		/// </summary>
		public static bool CubeTriangle(Cube cube, Triangle tri)
		{
			if (LineCube(new Line(tri.P1, tri.P2), cube)) return true;
			if (LineCube(new Line(tri.P2, tri.P3), cube)) return true;
			if (LineCube(new Line(tri.P3, tri.P1), cube)) return true;
			return false;
		}

		/// <summary>
		/// Tri is too far away from the cube, find the nearest point by checking each Cube Plane and do a per-triangle collision.
		/// </summary>
		/// <param name="baseBox">The cube, tri will find the nearest point to it.</param>
		/// <param name="tri">The triangle to collide against.</param>
		public static bool CubeTriangleSimple(Cube baseBox, Triangle tri)
		{
			Vector3[] _check = new Vector3[3];
			_check[0] = tri.P1;
			_check[1] = tri.P2;
			_check[2] = tri.P3;

			Cube
				cube = baseBox;

			// The cube is a copy, so trimming to the triangle's bounds does not change the
			// caller's box.
			cube.Trim(Cube.GetCube(_check));

			if (cube.Contains(tri.P1)) return true;
			if (cube.Contains(tri.P2)) return true;
			if (cube.Contains(tri.P3)) return true;
			// Catches a face passing through the box when no corner lies inside.
			if (cube.Contains(tri.NearestPoint(cube.Center))) return true;
			return false;
		}

		/// <summary>
		/// Obtain the point on a triangle that is closet to point p, does not take into consideration it intersects the correct area!
		/// </summary>
		public static Vector3 NearestPointOnTrianglePlane(Triangle tri, Vector3 p)
		{
			// Assumes GetNormal is unit length; dist is the signed height above the plane.
			Vector3
				n = tri.GetNormal();
			float
				dist = Vector3.Dot(n, p - tri.P1);
			Vector3
				nP = p - (dist * n);
			return nP;
		}

		/// <summary>
		/// Detects the 3D intersection point of two lines
		/// </summary>
		/// <param name="thickness">How close it has to be to get the point</param>
		/// <returns>null if the two lines are not close to each other, otherwise the Intersection point</returns>
		public static Vector3? LineIntersection(Line A, Line B, int thickness)
		{
			//get normalized line vector
			Vector3
				direction = Data.Normalize(A.P2 - A.P1);
			// The plane holds line B and the cross of both directions, so A hits it where it
			// passes nearest B; parallel lines give no hit.
			Plane
				plane = new Plane(B.P1, B.P2, B.P1 + Vector3.Cross(direction, Data.Normalize(B.P2 - B.P1)));

			//Get the intersection point by calculating the ray-plane intersection
			float?
				val = new Ray(A.P1, direction).Intersects(plane);
			Vector3
				iPoint;

			//if no intersection point or the intersection of the plane of line's length were to be bigger then the intersection point
			//return a null value
			if (val != null && val < A.Length)
			{
				iPoint = A.P1 + direction * val.Value;

				// The thickness is an int, so fractional tolerances are not possible.
				if (PointInSphere(iPoint, B.NearestPoint(iPoint), thickness))
				{
					return iPoint;
				}
			}
			return null;
		}

		public static Vector3? LineIntersectionHorizontal2D(Line A, Line B)
		{
			// The Line copies are swapped, not the caller's; XZ maps to XY for the 2D test.
			Data.Swap(ref A.P1.Y, ref A.P1.Z);
			Data.Swap(ref A.P2.Y, ref A.P2.Z);
			Data.Swap(ref B.P1.Y, ref B.P1.Z);
			Data.Swap(ref B.P2.Y, ref B.P2.Z);

			return LineIntersection2D(A, B);
		}

		public static bool LineIntersection2D(Line l, Triangle tri)
		{
			var hit = LineIntersection2D(l, new Line(tri.P1, tri.P2));
			if (hit == null)
			{
				hit = LineIntersection2D(l, new Line(tri.P2, tri.P3));
			}
			if (hit == null)
			{
				hit = LineIntersection2D(l, new Line(tri.P3, tri.P1));
			}
			// Each edge is tried only until one hits.
			return hit != null;
		}

		public static Vector3? LineIntersection2D(Line A, Line B)
		{
			Vector3 p0 = A.P1;
			Vector3 p1 = A.P2;
			Vector3 p2 = B.P1;
			Vector3 p3 = B.P2;

			double s1_x, s1_y, s2_x, s2_y, deno, num_s, num_t, s_t, t_t;

			s1_x = p1.X - p0.X; s1_y = p1.Y - p0.Y;
			s2_x = p3.X - p2.X; s2_y = p3.Y - p2.Y;

			deno = (-s2_x * s1_y + s1_x * s2_y);
			// Parallel or collinear segments return no hit, even when overlapping.
			if (deno == 0)
			{
				return null;
			}

			num_s = (-s1_y * (p0.X - p2.X) + s1_x * (p0.Y - p2.Y));
			s_t = num_s / deno;
			num_t = (s2_x * (p0.Y - p2.Y) - s2_y * (p0.X - p2.X));
			t_t = num_t / deno;

			// Both parameters must lie in 0..1, ends included, so touching endpoints count.
			if (s_t < 0 || s_t > 1 || t_t < 0 || t_t > 1)
			{
				return null;
			}

			Vector3 intersection;
			intersection.X = (float)(p0.X + t_t * (p1.X - p0.X));
			intersection.Y = (float)(p0.Y + t_t * (p1.Y - p0.Y));
			// Z is always zero; the 2D result lies in the XY plane.
			intersection.Z = 0;
			return intersection;
		}
	}
}
