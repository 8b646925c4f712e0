using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Vulpine.Entity
{
	/// <summary>
	/// List of variables that affects the damage a character can deal/take
	/// </summary>
	[Serializable]
	public struct StatusPack
	{
		/// <summary>
		/// Current HP value
		/// </summary>
		[ContentSerializer]
		private float
			hp;

		/// <summary>
		/// Current SP value
		/// </summary>
		[ContentSerializer]
		private float
			sp;

		/// <summary>
		/// Current GP value
		/// </summary>
		[ContentSerializer]
		private float
			gp;

		/// <summary>
		/// HP value, during recovery
		/// </summary>
		[ContentSerializer]
		private float
			rhp;

		/// <summary>
		/// SP value, during recovery
		/// </summary>
		[ContentSerializer]
		private float
			rsp;

		/// <summary>
		/// Health, Spirit and Grounding are the caps; set them before the Hp, Sp and Gp properties,
		/// or values clamp to the old cap.
		/// </summary>
		public float
			Health;

		public float
			Spirit;

		public float
			Grounding;

		[ContentSerializerIgnore]
		public float
			Hp
		{
			get { return this.hp; }
			// Clamp keeps values in 0..Health; a zero cap forces zero.
			set { this.hp = MathHelper.Clamp(value, 0, this.Health); }
		}

		[ContentSerializerIgnore]
		public float
			Sp
		{
			get { return this.sp; }
			set { this.sp = MathHelper.Clamp(value, 0, this.Spirit); }
		}

		[ContentSerializerIgnore]
		public float
			Gp
		{
			get { return this.gp; }
			set { this.gp = MathHelper.Clamp(value, 0, this.Grounding); }
		}

		[ContentSerializerIgnore]
		public float
			RecoveryHp
		{
			get { return this.rhp; }
			set { this.rhp = MathHelper.Clamp(value, 0, this.Health); }
		}

		[ContentSerializerIgnore]
		public float
			RecoverySp
		{
			get { return this.rsp; }
			set { this.rsp = MathHelper.Clamp(value, 0, this.Spirit); }
		}

		/// <summary>
		/// AttackPower plus weapon attack power
		/// </summary>
		public float
			AttackPower;

		/// <summary>
		/// Determine how high the player can jump (y-coord)
		/// </summary>
		public float
			JumpHeight;

		/// <summary>
		/// The player's move speed
		/// </summary>
		public float
			MoveSpeed;

		/// <summary>
		/// The weight of this character. This is useful in determine collision with the floor and has little to do with statistics
		/// </summary>
		public float
			Weight;

		/// <summary>
		/// The character's strength. the damage done is multiplied by base attack plus strength's value
		/// </summary>
		public float
			Strength;

		/// <summary>
		/// Attack speed. Defines how fast this character can attack
		/// </summary>
		public float
			AttackSpeed;

		/// <summary>
		/// Defines how fast this character can do pretty much recover from landing.
		/// This works the same way as attack speed, except it does not affect attacks
		/// </summary>
		public float
			Agility;

		/// <summary>
		/// Has the ability to wall jump
		/// </summary>
		public bool
			HasWallJumpAbility;

		/// <summary>
		/// Has ability to fly, changes the gravity defined
		/// </summary>
		public bool
			HasFlyAbility;

		/// <summary>
		/// Character is heavy, therefore before the opponent can be knocked back
		/// it requires 2x force
		/// </summary>
		public bool
			IsHeavy;

		/// <summary>
		/// Disable/Enable usage of attacking
		/// </summary>
		public bool
			WeaponsDisabled;

		/// <summary>
		/// Refills current and recovery values to their caps.
		/// </summary>
		public void Reset()
		{
			this.hp = this.Health;
			this.sp = this.Spirit;
			this.gp = this.Grounding;
			this.rhp = this.Health;
			this.rsp = this.Spirit;
		}

		/// <summary>
		/// Return modifiable default status pack
		/// </summary>
		public static StatusPack
			Default
		{
			get
			{
				StatusPack
					ans = new StatusPack();
				ans.JumpHeight = 30;
				ans.MoveSpeed = 22;
				ans.Agility = 1;
				ans.AttackSpeed = 1;

				ans.Health = 100;
				ans.Spirit = 100;
				ans.Grounding = 15;
				ans.AttackPower = 5;
				// Reset must follow the caps, or current values stay at zero.
				ans.Reset();
				return ans;
			}
		}

		public float
			HpPercent
		{
			// Zero Health makes the result depend on how Data.Percentage handles division by zero.
			get { return Data.Percentage(Hp, Health); }
		}

		public float
			SpPercent
		{
			get { return Data.Percentage(Sp, Spirit); }
		}
	}
}
