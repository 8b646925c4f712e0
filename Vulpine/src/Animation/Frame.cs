/*
 * Stores keyframed poses. A Frame holds, for each limb function, a FrameData with angles for up to
 * five limbs of that function, plus an Expression, turned layers and per-frame flags. Animation
 * keeps frames in order, builds new ones by cloning the previous frame and optionally blending
 * halfway toward the next, and redistributes time shares among unlocked frames. Saving writes the
 * animation header, then each Frame.Write, which writes its Expression and then every FrameData;
 * loading mirrors that order.
 */
using System;
using System.Collections.Generic;

using Vulpine;
using Vulpine.Graphics;
using Vulpine.Character;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.CompilerServices;
using System.IO;
using System.Xml.Serialization;

namespace Vulpine.Animation
{
	[Serializable()]
	public class Frame
	{
		public const int FrameIndexes = 5;
		/// <summary>
		/// Value arrays are sized from the count of LimbFunc's public fields and indexed by the
		/// LimbFunc cast to int.
		/// </summary>
		public static int FunctionCount = typeof(LimbFunc).GetFields().Length;

		public bool IsLyingDown;
		public bool IsPercentLocked;
		
		private float angle;
		private float percentOfAnimation;

		private bool isSoundActivated;
		private bool isTurnedOnFrame;
		private bool isFlippedOnFrame;

		public FrameAttackStage AttackStage;

		public CharacterLayerOrder LayerOrder;

		public Expression Expression;

		public List<CharacterLayer> TurnedLayers;

		public FrameData[] Value;

		public float Angle { get { return angle; } set { angle = value; } }
		/// <summary>
		/// Clamped to [0.05, 1], so setting 0 stores 0.05 and setting 1.5 stores 1.
		/// </summary>
		public float PercentOfAnimation { get { return percentOfAnimation; } set { percentOfAnimation = MathHelper.Clamp(value, 0.05f, 1.0f); } }
		public bool IsSoundActivated { get { return isSoundActivated; } set { isSoundActivated = value; } }
		/// <summary>
		/// Derived from AttackStage; true only for the Strike stage.
		/// </summary>
		public bool IsAttackFrame { get { return (AttackStage == FrameAttackStage.Strike); } }
		public bool IsTurnedOnFrame { get { return isTurnedOnFrame; } set { isTurnedOnFrame = value; } }
		public bool IsFlippedOnFrame { get { return isFlippedOnFrame; } set { isFlippedOnFrame = value; } }

		/// <summary>
		/// Every Value slot gets its own FrameData with zeroed angles, and each frame starts with a
		/// 0.25 share of the animation.
		/// </summary>
		public Frame(bool? preloaded)
		{
			Value = new FrameData[FunctionCount];
			Expression = new Expression();

			angle = 0.0f;
			LayerOrder = CharacterLayerOrder.Standard;
			TurnedLayers = new List<CharacterLayer>();
			isSoundActivated = false;

			isTurnedOnFrame = false;
			isFlippedOnFrame = false;

			percentOfAnimation = 0.25f;
			IsPercentLocked = false;

			IsLyingDown = false;
			AttackStage = FrameAttackStage.None;

			for (int i = 0; i < FunctionCount; i++)
			{
				Value[i] = new FrameData();
				Value[i].Angle = new float[FrameIndexes];
			}
		}

		public float GetAngle(Limb limb)
		{
			return GetAngle(limb.Function, limb.FunctionIndex);
		}
		public float GetAngle(LimbFunc function, int index)
		{
			if (Value == null)
				return 0.0f;

			// Index picks one of the five limbs sharing a function; an index outside 0–4 throws.
			return Value[(int)function].GetAngle(index);
		}
		public void Set(int index, LimbFunc function, float angle)
		{
			Value[(int)function].SetAngle(index, angle);
		}

		/// <summary>
		/// The r-prefixed values go to index 0 and the l-prefixed values to index 1 of each
		/// function.
		/// </summary>
		public void SetLegs(float rThigh, float rCalf, float rFoot, float lThigh, float lCalf, float lFoot)
		{
			Set(0, LimbFunc.Thigh, rThigh);
			Set(1, LimbFunc.Thigh, lThigh);

			Set(0, LimbFunc.Calf, rCalf);
			Set(1, LimbFunc.Calf, lCalf);

			Set(0, LimbFunc.Foot, rFoot);
			Set(1, LimbFunc.Foot, lFoot);
		}
		public void SetArms(float rBicep, float rWrist, float rHand, float lBicep, float lWrist, float lHand)
		{
			Set(0, LimbFunc.Bicep, rBicep);
			Set(1, LimbFunc.Bicep, lBicep);

			Set(0, LimbFunc.Wrist, rWrist);
			Set(1, LimbFunc.Wrist, lWrist);

			Set(0, LimbFunc.Hand, rHand);
			Set(1, LimbFunc.Hand, lHand);
		}
		/// <summary>
		/// Sets both the base and tip joint of all five fingers for the hand at the given index.
		/// </summary>
		public void SetHand(int index, float bThumb, float tThumb, float bIndex, float tIndex, float bMid, float tMid, float bRing, float tRing, float bPinky, float tPinky)
		{
			Set(index, LimbFunc.Pinky, bPinky);
			Set(index, LimbFunc.PinkyTip, tPinky);

			Set(index, LimbFunc.RingFinger, bRing);
			Set(index, LimbFunc.RingFingerTip, tRing);

			Set(index, LimbFunc.MiddleFinger, bMid);
			Set(index, LimbFunc.MiddleFingerTip, tMid);

			Set(index, LimbFunc.IndexFinger, bIndex);
			Set(index, LimbFunc.IndexFingerTip, tIndex);

			Set(index, LimbFunc.Thumb, bThumb);
			Set(index, LimbFunc.ThumbTip, tThumb);
		}

		/// <summary>
		/// MemberwiseClone copies the scalar fields; Expression, TurnedLayers and every FrameData
		/// are rebuilt so edits to the clone never reach the original frame.
		/// </summary>
		public Frame Clone()
		{
			Frame frame = (Frame)MemberwiseClone();

			frame.Expression = Expression.Clone();
			frame.TurnedLayers = new List<CharacterLayer>(TurnedLayers);
			// The array copy is shallow, so the loop swaps each shared FrameData for a fresh copy;
			// null entries stay null.
			frame.Value = (FrameData[])Value.Clone();

			for (int i = 0; i < frame.Value.Length; i++)
			{
				if (Value[i] == null)
					continue;

				var data = new FrameData();
				for (int t = 0; t < FrameIndexes; t++)
				{
					data.SetAngle(t, Value[i].GetAngle(t));
					data.SetReversed(t, Value[i].GetReversed(t));
					data.SetAttacking(t, Value[i].GetAttacking(t));
				}
				frame.Value[i] = data;
			}

			return frame;
		}

		/// <summary>
		/// Layout: flags, angle, percent, stage and order, then the expression, then the
		/// turned-layer count and values, then the Value count and each FrameData, which must all
		/// be non-null.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			writer.Write(IsLyingDown);
			writer.Write(IsPercentLocked);

			writer.Write(angle);
			writer.Write(percentOfAnimation);

			writer.Write(isSoundActivated);
			writer.Write(isTurnedOnFrame);
			writer.Write(isFlippedOnFrame);

			writer.Write((int)AttackStage);
			writer.Write((int)LayerOrder);

			Expression.Write(writer);

			writer.Write(TurnedLayers.Count);
			for (int i = 0; i < TurnedLayers.Count; i++)
				writer.Write((int)TurnedLayers[i]);

			writer.Write(Value.Length);
			for (int i = 0; i < Value.Length; i++)
				Value[i].Write(writer);
		}
		public static Frame Read(BinaryReader reader)
		{
			Frame f = new Frame(false);

			f.IsLyingDown = reader.ReadBoolean();
			f.IsPercentLocked = reader.ReadBoolean();

			f.Angle = reader.ReadSingle();
			// Assigning the field skips the setter's clamp, so the stored percent is kept as read.
			f.percentOfAnimation = reader.ReadSingle();

			f.isSoundActivated = reader.ReadBoolean();
			f.isTurnedOnFrame = reader.ReadBoolean();
			f.isFlippedOnFrame = reader.ReadBoolean();

			f.AttackStage = (FrameAttackStage)reader.ReadInt32();
			f.LayerOrder = (CharacterLayerOrder)reader.ReadInt32();

			f.Expression = Expression.Read(reader);

			int turnedLayerCount = reader.ReadInt32();
			// The list is pre-filled with default entries so the loop can assign by index.
			f.TurnedLayers = new List<CharacterLayer>(new CharacterLayer[turnedLayerCount]);
			for (int i = 0; i < turnedLayerCount; i++)
				f.TurnedLayers[i] = (CharacterLayer)reader.ReadInt32();

			int valueLenth = reader.ReadInt32();
			// The length comes from the file, not FunctionCount, so older data keeps its own slot
			// count.
			f.Value = new FrameData[valueLenth];
			
			for (int i = 0; i < valueLenth; i++)
				f.Value[i] = FrameData.Read(reader);

			return f;
		}
	}

	[Serializable()]
	public class Animation
	{
		/// <summary>
		/// Total duration; the setter keeps it at 0.1 or more, but Load assigns the field directly.
		/// </summary>
		private float totalTime = 1.0f;
		private string name;
		private string fileName;
		private bool isNearSided;

		public List<Frame> Frame = new List<Frame>();
		/// <summary>
		/// Not used.
		/// </summary>
		private SortedList<LimbFunc, List<int>> SubActive = new SortedList<LimbFunc, List<int>>();

		public float TotalTime
		{
			get
			{
				return totalTime;
			}
			set
			{
				totalTime = value;

				if (totalTime < 0.1f)
					totalTime = 0.1f;
			}
		}
		public bool IsNearSided { get { return isNearSided; } set { isNearSided = value; } }


		/// <summary>
		/// Raised after AddFrame inserts a frame; passes null event arguments.
		/// </summary>
		public event EventHandler FrameCountChanged;

		public void AddFrame()
		{
			// Appends a copy of the last frame, or a fresh frame when the list is empty.
			AddFrame(false, Frame.Count);
		}
		/// <summary>
		/// Index must be in 0..Count. At 0 the frame is new; otherwise it clones the frame at
		/// index-1. With interpolate and a frame already at index, the frame angle and every limb
		/// angle move halfway toward it, e.g. 10 and 30 give 20; all other fields come from the
		/// predecessor.
		/// </summary>
		public void AddFrame(bool interpolate, int index)
		{
			Frame frame = new Frame(true);

			if (index > 0)
				frame = Frame[index - 1].Clone();

			if (interpolate && index < Frame.Count)
			{
				Frame copy = Frame[index];

				frame.Angle = MathHelper.Lerp(frame.Angle, copy.Angle, 0.5f);

				for (int i = 0; i < frame.Value.Length; i++)
					for (int t = 0; t < Vulpine.Animation.Frame.FrameIndexes; t++)
						frame.Value[i].Angle[t] = MathHelper.Lerp(frame.Value[i].Angle[t], copy.Value[i].Angle[t], 0.5f);
			}

			Frame.Insert(index, frame);

			if (FrameCountChanged != null)
				FrameCountChanged(this, null);
		}
		/// <summary>
		/// Locked frames keep their share and the rest split the remainder equally: four frames
		/// with one locked at 0.4 leave 0.6, so the other three get 0.2 each. If locked shares
		/// reach 1 or more, the clamp raises the free frames to 0.05.
		/// </summary>
		public void EvenTime()
		{
			List<int> free = new List<int>();
			float occupied = 0.0f;
			
			for (int i = 0; i < Frame.Count; i++)
			{
				if (Frame[i].IsPercentLocked)
				{
					occupied += Frame[i].PercentOfAnimation;
					continue;
				}

				free.Add(i);
			}

			if (free.Count > 0)
			{
				float balanced = (1.0f - occupied) / free.Count;

				foreach (int i in free)
				{
					Frame[i].PercentOfAnimation = balanced;
				}
			}
		}

		/// <summary>
		/// Format: totalTime float, isNearSided bool, frame count int, then each frame;
		/// FileMode.Create replaces any existing file.
		/// </summary>
		public void Save(string file)
		{
			using (FileStream fs = new FileStream(file, FileMode.Create))
			{
				BinaryWriter writer = new BinaryWriter(fs);

				writer.Write(totalTime);
				writer.Write(isNearSided);

				writer.Write(Frame.Count);
				for (int i = 0; i < Frame.Count; i++)
					Frame[i].Write(writer);
			}
		}
		public static Animation Load(string file)
		{
			var anim = new Animation();

			using (Stream fs = File.OpenRead(file))
			{
				BinaryReader reader = new BinaryReader(fs);

				anim.totalTime = reader.ReadSingle();
				anim.IsNearSided = reader.ReadBoolean();

				int frameCount = reader.ReadInt32();
				// Pre-filled with nulls so each read frame can be assigned by index.
				anim.Frame = new List<Frame>(new Frame[frameCount]);

				for (int i = 0; i < frameCount; i++)
					anim.Frame[i] = Vulpine.Animation.Frame.Read(reader);
			}

			return anim;
		}

		public override string ToString()
		{
			return Path.GetFileNameWithoutExtension(fileName);
		}
	}
}
