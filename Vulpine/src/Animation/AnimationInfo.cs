/*
 * Describes one animation to play: its name, timed speed, loop flag and, when known, the
 * CharacterAnimation slot it belongs to. The constructors either take these values directly or
 * copy them from the character's AnimationSet entry at the slot's integer value.
 */
using System;

using Vulpine;
using Vulpine.Graphics;
using Vulpine.Character;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Vulpine.Animation
{
	[Serializable()]
	public class AnimationInfo
	{
		public string Name;
		public float SpeedTimed;
		public bool IsLooped;
		/// <summary>
		/// Stays null when built by the two name-only constructors, so callers must check HasValue
		/// before using it as a slot.
		/// </summary>
		public CharacterAnimation? AnimationUpdateID;

		public AnimationInfo(string name, float timedSpeed)
		{
			Name = name;
			SpeedTimed = timedSpeed;
			IsLooped = false;
		}
		public AnimationInfo(string name, float timedSpeed, bool looped)
		{
			Name = name;
			SpeedTimed = timedSpeed;
			IsLooped = looped;
		}
		public AnimationInfo(CharacterAnimation updateID, string name, float timedSpeed, bool looped)
		{
			Name = name;
			SpeedTimed = timedSpeed;
			IsLooped = looped;
			AnimationUpdateID = updateID;
		}
		public AnimationInfo(Character.Character ent, CharacterAnimation updateID, float timedSpeed, bool looped)
		{
			// The enum is cast to int to index AnimationSet, so its values must line up with the
			// set's order.
			Name = ent.AnimationSet[(int)updateID].Name;
			SpeedTimed = timedSpeed;
			IsLooped = looped;
			AnimationUpdateID = updateID;
		}
		public AnimationInfo(Character.Character ent, CharacterAnimation updateID)
		{
			var anim = ent.AnimationSet[(int)updateID];

			Name = anim.Name;
			SpeedTimed = anim.SpeedTimed;
			IsLooped = anim.IsLooped;

			AnimationUpdateID = updateID;
		}
		/// <summary>
		/// Copies name, speed and loop flag from the character's slot, then replaces only the name.
		/// </summary>
		public AnimationInfo(Character.Character ent, CharacterAnimation updateID, string name)
			: this(ent, updateID)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
