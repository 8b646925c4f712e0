/*
 * Holds a face pose as six parallel arrays of five slots each: lid, in-mouth, pupil direction,
 * brow, eyebrow and mouth. GetData and SetData route an AttachFunc to the brow, eyebrow or mouth
 * array; HasFrames reports exactly those three functions. Clone deep-copies every array, and Write
 * and Read handle one slot at a time in a fixed field order that both must keep.
 */
using System;

using Microsoft.Xna.Framework;
using Vulpine.Character;
using System.IO;

namespace Vulpine.Animation
{
	public class Expression
	{
		/// <summary>
		/// Sets the length of every array and the number of slots written and read, so changing it
		/// changes the binary layout.
		/// </summary>
		public const int indexes = 5;

		public float[] Lid = new float[indexes];
		public float[] InMouth = new float[indexes];

		public PupilDirect[] Pupil = new PupilDirect[indexes];
		public ExpressionType[] Brow = new ExpressionType[indexes];
		public ExpressionType[] EyeBrow = new ExpressionType[indexes];
		public ExpressionType[] Mouth = new ExpressionType[indexes];

		public ExpressionType GetData(AttachFunc function, int index)
		{
			if (function == AttachFunc.Brow)
				return Brow[index];
			if (function == AttachFunc.EyeBrow)
				return EyeBrow[index];

			if (function == AttachFunc.Mouth)
				return Mouth[index];

			// Functions other than brow, eyebrow and mouth store no per-slot type, so reads return
			// Normal and SetData ignores them.
			return ExpressionType.Normal;
		}
		public void SetData(AttachFunc function, int index, ExpressionType data)
		{
			if (function == AttachFunc.Brow)
			{
				Brow[index] = data;
				return;
			}
			if (function == AttachFunc.EyeBrow)
			{
				EyeBrow[index] = data;
				return;
			}

			if (function == AttachFunc.Mouth)
			{
				Mouth[index] = data;
				return;
			}
		}
		/// <summary>
		/// Maps the slot's pupil direction to a fixed 2D offset; None and Center both give zero,
		/// e.g. TopForward yields (0.5, 0.7).
		/// </summary>
		public Vector2 GetPupilCoord(int index)
		{
			if (Pupil[index] == PupilDirect.None)
				return Vector2.Zero;

			if (Pupil[index] == PupilDirect.BottomForward)
				return new Vector2(1.0f, -0.7f);
			if (Pupil[index] == PupilDirect.BottomBack)
				return new Vector2(-1.0f, -0.7f);
			if (Pupil[index] == PupilDirect.BottomCenter)
				return new Vector2(0.1f, -1.1f);

			if (Pupil[index] == PupilDirect.TopForward)
				return new Vector2(0.5f, 0.7f);
			if (Pupil[index] == PupilDirect.TopBack)
				return new Vector2(-1.0f, 0.7f);
			if (Pupil[index] == PupilDirect.TopCenter)
				return new Vector2(0.0f, 0.8f);

			if (Pupil[index] == PupilDirect.Center)
				return Vector2.Zero;

			// Reached for any enum value not listed above, such as an arbitrary integer cast
			// during Read.
			throw new Exception("Could not find specified pupil direction");
		}
		public static bool HasFrames(AttachFunc function)
		{
			if (function == AttachFunc.Brow)
				return true;
			if (function == AttachFunc.EyeBrow)
				return true;
			if (function == AttachFunc.Mouth)
				return true;

			return false;
		}

		public Expression Clone()
		{
			// MemberwiseClone shares the array references, so each array is replaced with its own
			// copy to keep edits to the clone off the original.
			Expression expression = (Expression)MemberwiseClone();

			expression.Lid = (float[])Lid.Clone();
			expression.InMouth = (float[])InMouth.Clone();
			expression.Pupil = (PupilDirect[])Pupil.Clone();
			expression.Brow = (ExpressionType[])Brow.Clone();
			expression.EyeBrow = (ExpressionType[])EyeBrow.Clone();
			expression.Mouth = (ExpressionType[])Mouth.Clone();

			return expression;
		}
		/// <summary>
		/// Fills all five slots with the same values; Mouth is not a parameter and keeps the enum's
		/// default value.
		/// </summary>
		public static Expression CreateExpression(ExpressionType eyeBrow, ExpressionType brow, PupilDirect pupil, float lid, float inMouth)
		{
			Expression exp = new Expression();

			for (int i = 0; i < indexes; i++)
			{
				exp.Lid[i] = lid;
				exp.EyeBrow[i] = eyeBrow;
				exp.Brow[i] = brow;
				exp.Pupil[i] = pupil;
				exp.InMouth[i] = inMouth;
			}

			return exp;
		}

		/// <summary>
		/// Each slot writes two floats and four ints, 24 bytes, so a full expression takes 120
		/// bytes.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			for (int i = 0; i < indexes; i++)
			{
				writer.Write(Lid[i]);
				writer.Write(InMouth[i]);

				writer.Write((int)Pupil[i]);
				writer.Write((int)Brow[i]);
				writer.Write((int)EyeBrow[i]);
				writer.Write((int)Mouth[i]);
			}
		}
		/// <summary>
		/// Must consume fields in exactly the order Write emits them.
		/// </summary>
		public static Expression Read(BinaryReader reader)
		{
			var exp = new Expression();
			for (int i = 0; i < indexes; i++)
			{
				exp.Lid[i] = reader.ReadSingle();
				exp.InMouth[i] = reader.ReadSingle();

				exp.Pupil[i] = (PupilDirect)reader.ReadInt32();
				exp.Brow[i] = (ExpressionType)reader.ReadInt32();
				exp.EyeBrow[i] = (ExpressionType)reader.ReadInt32();
				exp.Mouth[i] = (ExpressionType)reader.ReadInt32();
			}

			return exp;
		}
	}
}
