using Vulpine.Level;
using Microsoft.Xna.Framework;

namespace Vulpine
{
	public static class MathGeo
	{
		/// <summary>
		/// Positive on the side the normal points to; equals true distance only for a unit normal.
		/// </summary>
		public static float SignedDistanceToPlane(Plane plane, Vector3 point)
		{
			return Vector3.Dot(point, plane.Normal) + plane.D;
		}

		/// <summary>
		/// Check if a point is on a line
		/// </summary>
		/// <param name="line">the line</param>
		/// <param name="p">the point</param>
		/// <returns>True if on the line, False if not on the line</returns>
		public static bool IsPointInLineSegement(Line line, Vector3 p)
		{
			return IsPointInLineSegement(line, p, 0);
		}

		/// <summary>
		/// Check if a point is on a line
		/// </summary>
		/// <param name="line">the line</param>
		/// <param name="p">the point</param>
		/// <param name="offset">the offset distance this function tries to find</param>
		/// <returns>True if on the line, False if not on the line</returns>
		public static bool IsPointInLineSegement(Line line, Vector3 p, float offset)
		{
			// Projects onto the line direction, so distance perpendicular to the line is ignored;
			// the result is only along-line distance from P1.
			float
				distFromStart = Vector3.Dot(p - line.P1, line.GetDirection());
			// The offset widens both ends; the start is exclusive and the end inclusive.
			return distFromStart > -offset &&
				distFromStart <= line.Length + offset;
		}

		/// <summary>
		/// Even-odd ray cast in the XZ plane, Y ignored; the array needs at least one point, and j
		/// wraps to 0 to close the last edge.
		/// </summary>
		public static bool InsideLineStrip(Vector3[] polygon, Vector3 p)
		{
			int
				j, count = 0;
			double
				intersectPosX;
			int
				pointCount;

			pointCount = polygon.Length;
			Vector3
				p1, p2;
			p1 = polygon[0];

			for (j = 1; j <= pointCount; ++j)
			{
				p2 = polygon[j % pointCount];

				// check candidates
				if (p.Z > System.Math.Min(p1.Z, p2.Z) &&
					p.Z <= System.Math.Max(p1.Z, p2.Z) &&
					p.X <= System.Math.Max(p1.X, p2.X) &&
					p1.Z != p2.Z)
				{
					intersectPosX = (p.Z - p1.Z) * (p2.X - p1.X) / (p2.Z - p1.Z) + p1.X;

					// vertical line
					if (p1.X == p2.X || p.X <= intersectPosX)
					{
						++count;
					}
				}

				p1 = p2;
			}

			// even number means out
			if (count % 2 == 0)
			{
				return false;
			}
			// odd number means in
			else
			{
				return true;
			}
		}

		public static bool InsideLineStrip(LevelPolygon polygon, Vector3 p)
		{
			// Fewer than three vertices cannot enclose an area.
			if (polygon.Vertices.Length < 3)
			{
				return false;
			}
			
			// Takes the first index of each line pair; the loop closes the outline itself.
			Vector3[]
				vertices = new Vector3[polygon.LineIndices.Count / 2];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = polygon.Vertices[polygon.LineIndices[i * 2]].Position;
			}
			return InsideLineStrip(vertices, p);
		}
	}
}
