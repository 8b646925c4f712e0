using System;
using Vulpine.Level;
using Vulpine.Mathematics;
using Microsoft.Xna.Framework;

namespace Vulpine
{
	public static class MathVulpine
	{
		/// <summary>
		/// Clamps each value of Vector3 between min and Max
		/// </summary>
		public static Vector3 Clamp(Vector3 v, float min, float max)
		{
			v.X = MathHelper.Clamp(v.X, min, max);
			v.Y = MathHelper.Clamp(v.Y, min, max);
			v.Z = MathHelper.Clamp(v.Z, min, max);
			return v;
		}

		/// <summary>
		/// Returns one of the values based on a lesser distance from zero
		/// </summary>
		public static Vector3 MinCenter(Vector3 v1, Vector3 v2)
		{
			// Per component, picks the value closer to zero; a tie picks v2.
			v1.X = MathHelper.Distance(v1.X, 0f) < MathHelper.Distance(v2.X, 0f) ? v1.X : v2.X;
			v1.Y = MathHelper.Distance(v1.Y, 0f) < MathHelper.Distance(v2.Y, 0f) ? v1.Y : v2.Y;
			v1.Z = MathHelper.Distance(v1.Z, 0f) < MathHelper.Distance(v2.Z, 0f) ? v1.Z : v2.Z;
			return v1;
		}

		public static double Distance(double a, double b)
		{
			a = a - b;
			if (a < 0)
			{
				return -a;
			}
			else
			{
				return a;
			}
		}

		/// <summary>
		/// Determine pictch and yaw angles from a direction
		/// </summary>
		/// <param name="dir">The direction</param>
		/// <param name="pitch">Pitch angle</param>
		/// <param name="yaw">Yaw angle</param>
		public static void DirectionToPitchYaw(Vector3 dir, out float pitch, out float yaw)
		{
			// Divides by dir.Z; zero Z gives an infinite or NaN ratio. Y must be in -1..1 for
			// Asin, so dir should be normalized.
			yaw = (float)Math.Atan(dir.X / dir.Z);
			if (dir.Z >= 0)
			{
				yaw += MathHelper.Pi;
			}
			pitch = -(float)Math.Asin(dir.Y);
			yaw = -yaw;
		}

		public static Vector3 TimedVelocity(Vector3 distance, int elapsedTime, int totalTime, int framesPerSecond)
		{
			// Gives the per-frame step that covers the rest of the distance over the remaining
			// frames; at 1000 of 2000 ms at 60 fps that is distance/60.
			float
				percent = Data.Percentage(elapsedTime, totalTime);

			// Truncates to whole frames, and when elapsed reaches total the remaining frame count
			// is zero.
			int
				totalFrames = (int)(framesPerSecond * (totalTime / 1000.0f));
			distance *= Data.Percentage(1, (1 - percent) * totalFrames);
			return distance;
		}

		public static float TimedVelocity(float distance, int elapsedTime, int totalTime, int framesPerSecond)
		{
			float
				percent = Data.Percentage(elapsedTime, totalTime);

			int
				totalFrames = (int)(framesPerSecond * (totalTime / 1000.0f));
			distance *= Data.Percentage(1, (1 - percent) * totalFrames);
			return distance;
		}
	}
}
