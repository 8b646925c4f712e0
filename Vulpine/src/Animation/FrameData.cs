/*
 * Holds one limb function's data for a frame: an angle, a reversed flag and an attacking flag for
 * each of five limb indices. Each accessor recreates its array if it is null before reading or
 * writing. Write emits each index's angle, reversed and attacking values through those accessors,
 * and Read consumes them in the same order.
 */
using Vulpine;
using Vulpine.Character;
using Vulpine.Graphics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;

namespace Vulpine.Animation
{
	[Serializable()]
	public class FrameData
	{
		private float[] angle;
		private bool[] reversed;
		private bool[] attacking;

		public FrameData()
		{
			angle = new float[Frame.FrameIndexes];
			reversed = new bool[Frame.FrameIndexes];
			attacking = new bool[Frame.FrameIndexes];
		}
		
		/// <summary>
		/// Exposes the array itself, so callers such as Animation.AddFrame read and write angles in
		/// place.
		/// </summary>
		public float[] Angle { get { return angle; } set { angle = value; } }
		
		private void InitReversed()
		{
			if (reversed == null)
				reversed = new bool[Frame.FrameIndexes];
		}
		private void InitAttacking()
		{
			if (attacking == null)
				attacking = new bool[Frame.FrameIndexes];
		}
		public bool GetReversed(int index)
		{
			InitReversed();
			return reversed[index];
		}
		public bool SetReversed(int index, bool value)
		{
			InitReversed();
			return reversed[index] = value;
		}
		
		public bool GetAttacking(int index)
		{
			InitAttacking();
			return attacking[index];
		}
		public bool SetAttacking(int index, bool value)
		{
			InitAttacking();
			return attacking[index] = value;
		}

		/// <summary>
		/// A null array is recreated and 0 returned, matching what a fresh array would hold.
		/// </summary>
		public float GetAngle(int index)
		{
			if (angle == null)
			{
				angle = new float[Frame.FrameIndexes];
				return 0.0f;
			}

			return angle[index];
		}
		public void SetAngle(int index, float value)
		{
			if (angle == null)
				angle = new float[Frame.FrameIndexes];

			angle[index] = value;
		}

		/// <summary>
		/// Using the getters means null arrays write zeros and false. Each index takes 6 bytes, so
		/// 30 per FrameData.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			for (int i = 0; i < Frame.FrameIndexes; i++)
			{
				writer.Write(GetAngle(i));
				writer.Write(GetReversed(i));
				writer.Write(GetAttacking(i));
			}
		}
		public static FrameData Read(BinaryReader reader)
		{
			var f = new FrameData();

			for (int i = 0; i < Frame.FrameIndexes; i++)
			{
				// The constructor has just allocated all three arrays, so the fields are filled
				// without null checks.
				f.Angle[i] = reader.ReadSingle();
				f.reversed[i] = reader.ReadBoolean();
				f.attacking[i] = reader.ReadBoolean();
			}

			return f;
		}
	}
}
