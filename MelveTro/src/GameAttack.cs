using Microsoft.Xna.Framework;
using System;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;

namespace MelveTro
{
	/// <summary>
	/// Static entry points that start character attacks, record attack statistics and advance
	/// attack mode each frame.
	/// </summary>
	public static class GameAttack
	{
		// Called once during an attack
		public static void RecordAttackStatistics( Character ent, AttackID attackID )
		{
			// The attack set is indexed by the numeric value of the attack ID, so every AttackID
			// must map to a slot in AttackSet.
			Attack attack = ent.AttackSet[( int )attackID];
			AttackType type = attack.Type;

			if( !attack.IsAirAttack )
			{
				if( type == AttackType.Standard )
					ent.Log.StandardAttackCount += 1;

				if( type == AttackType.Strong )
					ent.Log.StrongAttackCount += 1;

				// The basic combo finisher counts both as a combo finish and as a light attack.
				if( attackID == AttackID.BasicCFinish )
				{
					ent.Log.BasicComboFinishCount += 1;
					ent.Log.LightAttackCount += 1;
				}

				// Light attack handling
				if( attackID == AttackID.BasicB )
					ent.Log.LightAttackCount += 1;

				if( attackID == AttackID.BasicB2 )
					ent.Log.LightAttackCount += 1;
			}
			else if( attackID == AttackID.BasicAirB )
				ent.Log.StandardAirAttackCount += 1;

			// Counted for every call, including air attacks that match none of the branches above.
			ent.Log.AttacksAttempted += 1;
		}

		/// <summary>
		/// Order matters: the ID is stored before starting the attack, and statistics are recorded
		/// even when the attack overload returns early for a disabled attack or low spirit.
		/// </summary>
		public static void Attack( Character ent, AttackID attackID )
		{
			ent.AttackManager.AttackID = attackID;
			Attack( ent, ent.AttackSet[( int )attackID] );
			RecordAttackStatistics( ent, attackID );

			// A pending automated attack command is consumed once an attack has been issued.
			if( ent.AutomationManager.ActionCommand == AutomatedActionCommand.Attack )
				ent.AutomationManager.ActionCommand = null;
		}

		// This will set the character into "attack mode" and set into motion and attack.
		public static void Attack( Character ent, Attack attack )
		{
			if( attack.IsDisabled ) // Disallow attack if attack is disabled.
				return;

			// Spirit is only checked here; it is deducted later in UpdateAttack, and only for
			// techniques.
			if( ent.Status.Sp < attack.SpiritCost ) // Disallow attack if character doesn't have enough spirit.
				return;

			// Set character into attack mode.
			ent.SetState( CharacterState.Normal, CharacterMode.Attack );

			// Set the attacking side
			if( attack.IsWeaponAttack )
				attack.AttackSide = ent.Handeness;

			// Saved so the facing can be restored when the attack mode ends.
			ent.AttackManager.OriginalDirection = ent.Direct;

			bool dir = ( ent.Direct == Direct.Right );
			bool side = ( attack.AttackSide == Handedness.Left );

			// If the character isn't using a weapon to attack, turn if needed.
			if( attack.AttackSide != Handedness.Weapon )
			{
				// Near-sided animations strike with the opposite side, so the side test is
				// inverted before deciding whether to turn.
				if( Main.Animations[attack.Name].IsNearSided )
					side = !side;

				// This entire nest does check whether he needs to turn or not
				// to use the correct side.
				if( ( ent.Turn != dir && side != false ) || ( ent.Turn == dir && side == false ) )
					GameCharacter.TurnCharacter( ent );
			}

			// Weapon attacks never turn the character; only the local side flag is adjusted.
			if( attack.AttackSide == Handedness.Weapon && ent.Turn != ent.IsDirectLeft )
				side = !side;

			// Clear attack manager information and set to attack.
			ent.AttackManager.CancelIdleAttack();
			ent.AttackManager.AttackedEnemies.Clear();
			ent.AttackManager.IsAttacking = false;
			ent.AttackManager.IsAttackScanReady = false;
			// Stays true until the first attack frame, which is when technique spirit is spent and
			// held characters get thrown.
			ent.AttackManager.IsInitiatingAttack = true;
			ent.AttackManager.IsAttackSuccessful = false;
			ent.AttackManager.CurrentAttack = attack;
			// Timestamps use the same clock as Data.ElapsedTime.
			ent.AttackManager.AttackModeStartTimeStamp = Data.GetTime();
		}

		// This function updates the technique character visual technique
		public static void UpdateTechnique( Character ent )
		{
			if( ent.Mode != CharacterMode.Technique )
				return;

			// We don't want the player to get stuck doing a forced technique, so we check if 
			// the player has been stuck for a while now, and if we don't know what's going on,
			// so we'll unfreeze his animation and let him get up.
			bool forced = ent.AnimationManager.Frozen && Data.ElapsedTime( ent.AnimationManager.FrozenTimeStamp ) > 90;

			// Frozen base override. Calling update character will just through off the timing and such.
			if( forced )
			{
				// A stuck character that has already passed its first attack frame gets up; one
				// still initiating simply returns to standard mode.
				if( !ent.AttackManager.IsInitiatingAttack )
					GameCommand.CommandGetup( ent );
				else
					ent.SetState( CharacterState.Normal, CharacterMode.Standard );
			}

			// Check for standard attack frames.
			if( ent.AnimationManager.FrameIsAttack != ent.AttackManager.IsAttacking )
				ent.AttackManager.IsAttacking = ent.AnimationManager.FrameIsAttack;

			// Deal with holding objects while attacking.
			if( ent.AttackManager.IsAttacking && !ent.AttackManager.IsInitiatingAttack )
			{
				Character held = ent.HoldingObject as Character;
				if( held != null )
				{
					// Character gets flopped over.
					held.IsFainted = true;
					// The held character counts as back-hit when it faces the direction opposite
					// the attacker.
					held.DamageManager.IsBackHit = ( held.Direct == ent.OppositeDirect );

					// Force a throw of the held character based on how he's facing the attacker.
					GameMechanics.ThrowObject( ent.HoldingObject, ent.OppositeDirect, new Vector3( 22.0f, 25.0f, 0.0f ) );
				}
			}

			// Make sure the character is not attacking during frames.
			if( ent.AnimationManager.Frozen )
				ent.AttackManager.IsAttacking = false;
		}

		public static void UpdateAttack( Character ent )
		{
			if( ent.Mode != CharacterMode.Attack )
				return;

			// Uses AttackManager.Attack here, while Attack() assigns CurrentAttack.
			Attack attack = ent.AttackManager.Attack;

			bool isBasicType = attack.Type == AttackType.Basic;
			bool isAirAttack = attack.IsAirAttack;

			// Thrust character if attack has a thrustframe.
			if( ent.AnimationManager.FinishedFrame && ent.AnimationManager.LastFrameIndex == ent.AttackManager.Attack.ThrustingFrame &&
				ent.AttackManager.Attack.Thrust.Length() > 0.0f )
			{
				// Thrust the character in this direction.
				Vector3 thrustForce = GameCharacter.GetLockedDirection( ent.Direct, ent.Turn, ent.Yaw, 0.0f );
				// Only the X component of Thrust scales the horizontal push; Y is added to
				// vertical velocity below.
				Vector3 totalThrust = thrustForce * attack.Thrust.X;

				if( attack.IsAnalogThrusted )
				{
					Vector3 axisInput = Vector3.TransformNormal( 
						new Vector3( ent.Control.Analog.Axis.X, 0.0f, ent.Control.Analog.Axis.Y ), 
						Matrix.CreateRotationY( MathHelper.ToRadians( ent.Yaw ) ) 
					);
					// Stick input is rotated by the character's yaw, so the push follows the
					// camera-relative stick direction.
					Vector3 axis = new Vector3( axisInput.X, 0.0f, axisInput.Z ) * attack.Thrust.X;

					// Ensure the thrust goes in a desired direction, not backwards.
					if( Vector3.Dot( axis, ent.Velocity ) < 0.0f || Vector3.Dot( axis, thrustForce ) < 0.0f )
						axis = Vector3.Zero;

					totalThrust += axis;
				}

				ent.JumpOn = true;
				// Vertical speed starts from the actual current vertical motion, not the requested
				// velocity, plus the thrust's Y.
				ent.Velocity.Y = ent.TrueVelocity.Y + ent.AttackManager.Attack.Thrust.Y;
				ent.Velocity += totalThrust;

				// Only thrusts with a noticeable upward push play a jump sound.
				if( ent.AttackManager.Attack.Thrust.Y > 3.0f )
					GameSound.PlaySound( "Jump", ent.Position );
			}

			// The thrust cannot occur unless the delay has been passed.
			bool delayedFrozenEnd = ent.AnimationManager.Frozen && Data.ElapsedTime( ent.AnimationManager.FrozenTimeStamp ) > ent.AttackManager.Attack.Delay;

			// If the attack is played out, reset his attack state.
			if( ( ent.AnimationManager.PlayCount > 0	// Check if attack has been played out.
					&& ent.OnGround && !ent.AnimationManager.FrozenEnd )
					|| ( !ent.AnimationManager.FirstPlay && ent.OnGround && delayedFrozenEnd )
					|| ( isBasicType && isAirAttack && delayedFrozenEnd ) // Note: the air conditions are different
					|| ( attack.ConsecutiveAttack != null && delayedFrozenEnd )
					|| ent.InWater || ( ent.OnGround && !Data.InRange( ent.AnimationManager.AnimationPercent, 0.5f, 0.8f ) && isAirAttack ) )
			{
				// Each condition above ends the attack: finishing on the ground, a delay elapsing
				// after a freeze, entering water, or touching ground outside 50% to 80% of an air
				// attack's animation.
				if( attack.HasLanding )
				{
					ent.SetProcess( CharacterState.Normal, CharacterProcess.PreLanding );
				}
				else
				{
					ent.SetState( CharacterState.Normal, CharacterMode.Standard );
				}

				// Reset attack mode and direction
				ent.AttackManager.AttackModeEndTimeStamp = Data.GetTime();
				// The facing recorded when the attack began is restored.
				ent.Direct = ent.AttackManager.OriginalDirection;

				// Check for attack links
				if( attack.ConsecutiveAttack != null )
				{
					ent.SetAnimation( CharacterAnimation.Walk, Main.Animations );
					// The follow-up attack restarts attack mode through Attack, which repeats its
					// disabled and spirit checks.
					Attack( ent, attack.ConsecutiveAttack );
				}
			}

			// Check for standard attack frames.
			if( ent.AnimationManager.FrameIsAttack != ent.AttackManager.IsAttacking )
			{
				bool isAttack = ent.AnimationManager.FrameIsAttack;

				if( isAttack )
				{
					ent.AttackManager.IsStoppingAttack = false;
					ent.AttackManager.IsAttacking = true;
					ent.AttackManager.AttackingStartTimeStamp = Data.GetTime();
				}

				if( !isAttack )
				{
					// Check if the attack ended, but we need to wait another cycle because the weapon
					// hasn't yet ended.
					if( !ent.AttackManager.IsStoppingAttack )
					{
						ent.AttackManager.AttackingStopTimeStamp = Data.GetTime();
						// The first non-attack frame only starts a timer; IsAttacking clears once
						// more than 100 time units have passed, so the weapon's final swing still
						// registers.
						ent.AttackManager.IsStoppingAttack = true;
					}
					else if( Data.ElapsedTime( ent.AttackManager.AttackingStopTimeStamp ) > 100 )
					{
						ent.AttackManager.IsAttacking = false;
					}
				}
			}

			//allow multi attack to work after it has been started
			//do not check enemy attack until isattacking condition is met
			if( attack.IsMultiAttack && !ent.AnimationManager.FrameIsAttack )
			{
				// Clearing the hit list between attack frames lets a multi-attack hit the same
				// enemy again on its next active frame.
				ent.AttackManager.ClearEnemyAttacks();
			}

			// If the attack is new, spend spirit for techniques.
			if( ent.AttackManager.IsAttacking && ent.AttackManager.IsInitiatingAttack )
			{
				if( attack.Type == AttackType.Technique )
					ent.Status.Sp -= attack.SpiritCost;

				// Cleared on the first attacking update, so spirit is deducted exactly once per
				// attack.
				ent.AttackManager.IsInitiatingAttack = false;
			}
		}
	}
}
