using Vulpine;
using Vulpine.Character;

namespace Vulpine.Entity
{
	public struct GameLog
	{
		public bool
			IsStopped;

		/// <summary>
		/// Moment of death
		/// </summary>
		public int DeathTimeStamp;

		/// <summary>
		/// Moment of reset death
		/// </summary>
		public int GetUpTimeStamp;

		/// <summary>
		/// Amount of characters that are a certain radius
		/// </summary>
		public int NearbyEnemyCount;

		/// <summary>
		/// Number of times the character has fallen
		/// </summary>
		public int Falls;

		/// <summary>
		/// Amount of times the opponent has been lost (were last to hit this character and fell)
		/// </summary>
		public int Knockouts;

		/// <summary>
		/// Damage dealth
		/// </summary>
		public float TotalDamageGiven;

		/// <summary>
		/// Damage taken
		/// </summary>
		public float TotalDamageReceived;

		/// <summary>
		/// Attempted attack
		/// </summary>
		public int AttacksAttempted;

		/// <summary>
		/// Amount of successful attacks
		/// </summary>
		public int SuccessfulAttacks;

		/// <summary>
		/// Amount of times the character has jumped
		/// </summary>
		public int JumpCount;

		/// <summary>
		/// Amount of times performed a light attack
		/// </summary>
		public int LightAttackCount;

		/// <summary>
		/// Amount of times performed a standard attack
		/// </summary>
		public int StandardAttackCount;

		/// <summary>
		/// Amount of times performed a strong attack
		/// </summary>
		public int StrongAttackCount;

		/// <summary>
		/// Amount of times performed a basic combo finish attack
		/// </summary>
		public int BasicComboFinishCount;

		/// <summary>
		/// Amount of times performed a air attack
		/// </summary>
		public int StandardAirAttackCount;

		/// <summary>
		/// Amount of times wall jump performed in the air
		/// </summary>
		public int WallJumpsInAir;

		/// <summary>
		/// This value determines what caused a character to die.
		/// </summary>
		public DeathType
			DeathType;

		/// <summary>
		/// No attempts gives 0 instead of dividing by zero.
		/// </summary>
		public float Accuracy
		{
			get
			{
				if (AttacksAttempted == 0)
					return 0;
				return (float)SuccessfulAttacks / (float)AttacksAttempted;
			}
		}

		public int FallKoScore
		{
			// Net result: 3 knockouts and 5 falls give -2.
			get { return Knockouts - Falls; }
		}

		public void Reset()
		{
			// Replaces every field, including IsStopped and DeathType.
			this = new GameLog();
		}

		internal static void DeathEvent(Character.Character c)
		{
			// A stopped log records nothing, and the attacker is not credited either.
			if (c.Log.IsStopped)
				return;

			Character.Character lastAtt = c.DamageManager.GetLatestCharacterAttacker();
			// Falls with no known attacker count as a fall without a knockout.
			if (lastAtt != null)
				lastAtt.Log.Knockouts++;
			c.Log.Falls++;
			c.Log.DeathTimeStamp = Data.GetTime();
		}
	}
}
