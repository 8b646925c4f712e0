using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Vulpine.Entity
{
	public class CollisionDebugPack
	{
		public Triangle
			LastHillWall;

		public bool
			IsEmbedded;

		public Line
			Line;

		public Line
			WallJumpLine;

		public Vector3
			SphereHitPoint;

		public Cube
			LedgeCube;

		public Triangle
			LastHorzHitTri;

		public Vector3
			Slope;

		/// <summary>
		/// Anything with SI in the name refers to "swept intersection", also referred as "ray", this is the code for
		/// checking extreme velocity collisions.
		/// </summary>
		public Vector3
			SIPoint;

		public Vector3
			Shift;

		public Line
			XLine;

		public Vector3
			IntersectionPoint;

		public Vector3
			SlidePlaneNormal;

		public Vector3
			NewVelNorm;

		/// <summary>
		/// Clears only some fields; the rest keep last frame's values until overwritten.
		/// </summary>
		public void ClearPack()
		{
			NewVelNorm = Vector3.Zero;
			SlidePlaneNormal = Vector3.Zero;
			IsEmbedded = false;
			TriangleChecks.Clear();
		}

		public List<Triangle>
			TriangleChecks = new List<Triangle>();

		public CollisionDebugPack()
		{
		}
	}
}
