using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Vulpine.Character;
using Vulpine.Input;

namespace MelveTro
{
	/// <summary>
	/// A network stream to serialize character data.
	/// </summary>
	public class NetFullCharacterData
	{
		public Vector3 Position;
		public Vector3 Velocity;

		public float Gp, Hp, Sp;
		public float RecoverHp, RecoverSp;

		/// <summary>
		/// Creates the packet.
		/// </summary>
		/// <param name="pos">Position.</param>
		/// <param name="vel">Velocity.</param>
		/// <param name="hp">Hp.</param>
		/// <param name="rHp">Hp Regeneration.</param>
		/// <param name="sp">Sp.</param>
		/// <param name="rSp">Sp Regeneration.</param>
		/// <param name="gp">Gp.</param>
		public NetFullCharacterData(Vector3 pos, Vector3 vel, float hp, float rHp, float sp, float rSp, float gp)
		{
			// The parameter order (hp, rHp, sp, rSp, gp) differs from the field order, so callers
			// must pass arguments positionally in this order, not as the fields are declared.
			this.Position = pos;
			this.Velocity = vel;

			this.Hp = hp;
			this.RecoverHp = rHp;

			this.Sp = sp;
			this.RecoverSp = rSp;

			this.Gp = gp;
		}

		/// <summary>
		/// Unloads the data to a character.
		/// </summary>
		/// <param name="ent">Character.</param>
		public void Unload(Character ent)
		{
			// Every field overwrites the character's current value, including velocity and the
			// recovery rates, so applying this packet is a full resync rather than a merge.
			ent.Position = this.Position;
			ent.Velocity = this.Velocity;

			ent.Status.Gp = this.Gp;

			ent.Status.Hp = this.Hp;
			ent.Status.Sp = this.Sp;

			ent.Status.RecoveryHp = this.RecoverHp;
			ent.Status.RecoverySp = this.RecoverSp;
		}
	}

	/// <summary>
	/// HasChanged and IsDead start false, so a new entry reports no change and a living character
	/// until set.
	/// </summary>
	public class NetTurnCharacterData
	{
		public bool HasChanged = false;
		public Character Character;

		public ControllerState ControllerState;

		public NetFullCharacterData FullData;

		public bool IsDead = false;
	}

	/// <summary>
	/// An object to stream turns between the server and client.
	/// </summary>
	public class NetGameTurn
	{
		public bool IsFull = false;

		public List<NetTurnCharacterData> CharacterData;

		public NetGameTurn(List<NetTurnCharacterData> characterData, bool full)
		{
			this.IsFull = full;

			// The list is stored as passed, not copied, so later edits to the caller's list show
			// up in this turn.
			this.CharacterData = characterData;
		}
	}
}
