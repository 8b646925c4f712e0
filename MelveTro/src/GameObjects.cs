using Microsoft.Xna.Framework;
using System;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;

namespace MelveTro
{
	/// <summary>
	/// Updates weapons held by characters or lying loose, plus the fading swing trails they spawn.
	/// </summary>
	public static class GameObjects
	{
		public static void UpdateEffects( float delta )
		{
			for( int i = 0; i < GameManager.SpecialEffects.Count; i++ )
			{
				// Trails fade at 0.2 alpha per unit of delta; a new trail at 0.5 disappears after
				// 2.5 units.
				GameManager.SpecialEffects[i].Alpha += -0.2f * delta;

				if( GameManager.SpecialEffects[i].Alpha <= 0.0f )
					GameManager.SpecialEffects.Remove( GameManager.SpecialEffects[i] );
			}
		}

		public static void ObjectPhysics( Weapon w, Scene scene, float delta )
		{
			// Get old position
			Vector3 oldPosition = w.Position;

			// Convert velocity vector into something useful
			Vector3 velocity = new Vector3( w.Velocity.X, w.Velocity.Y, w.Velocity.Z ) + w.CollidePack.VelocityAddition;
			Vector3 radius = w.CollidePack.eRadius;

			w.Position = GameCollision.WorldCollision(
				w.CollidePack,
				scene,
				oldPosition,
				velocity * delta,
				radius );

			// The one-frame velocity boost used to pull a held weapon toward its grip point is
			// consumed here.
			w.CollidePack.VelocityAddition = Vector3.Zero;

			GameCollision.SetSpecialData( w, scene, radius, w.Velocity, w.TrueVelocity );

			if( delta != 0.0f )
			{
				// The measured velocity comes from the position actually reached after collision.
				w.TrueVelocity = ( w.Position - oldPosition ) / delta;

				// Get the Y component of the velocity.
				float ym = w.Velocity.Y;

				// This fixes the camera flicker with gravity, no effect on physics in general.
				if( ym > 0.0f && w.TrueVelocity.Y <= 0.0f )
					ym = 0.0f;

				Data.Target( ref w.Velocity, w.TrueVelocity, 5.0f * delta );
				w.Velocity.Y = ym;
			}

			// If the weapon isn't latched onto someone, then continue physics.
			if( !w.IsLatched )
			{
				// Deal with ground hitting. (For consequential/bounce effects)
				if( w.HitGround && w.Velocity.Y < -3.0f )
				{
					// Bouncing keeps the speed but turns the direction 70% toward the floor
					// normal.
					w.Velocity = w.Velocity.Length() * Vector3.Lerp( Data.Normalize( w.Velocity ), w.CollidePack.FloorNormal, 0.7f );

					// Play sound only if the person isn't holding the weapon.
					if( w.CollidePack.HitGround && w.CollidePack.ElapsedAirTime > 25 && w.Holder == null )
						GameSound.PlayWeaponSound( w );
				}

				// Deal with wall-hitting. (For consequential/bounce effects)
				if( w.CollidePack.IsTouchingWall && !w.OnGround )
				{
					GameSound.PlayWeaponSound( w );
					// Hitting a wall adds upward speed before deflecting away from the wall.
					w.Velocity.Y += 5.0f;
					w.Velocity = w.Velocity.Length() * Vector3.Lerp( Data.Normalize( w.Velocity ), w.CollidePack.WallNormal, 0.7f );
				}
			}

			// Apply physics
			GamePhysics.PhysicsPack pack = new GamePhysics.PhysicsPack();
			pack.GroundFriction = 0.7f;
			// Heavier weapons fall faster.
			pack.Acceleration.Y *= w.Status.Weight;

			GamePhysics.BasicPhysics( w, pack );

			GameCollision.UpdatePathNode( w, w.Scene );
		}

		// This function handles only the graphical end of weapons and consequential effects. 
		public static void UpdateWeapon( Weapon w, Scene scene, float delta )
		{
			// If the weapon was latched, reset the velocity.
			if( w.IsLatched )
				w.Velocity = Vector3.Zero;

			// Latching is decided again each frame below; the weapon stays latched only while it
			// is held.
			w.IsLatched = false; // Reset latch

			// Get sizes 
			Vector3 size = w.Mesh.GetBound().Size;

			// Get optional pickup point
			Vector3? pickUpPoint = null;

			if( w.IsFlatEntity )
			{
				// Billboarding
				w.Yaw = -GameCamera.Camera.Yaw + 360;
				// Adding 360 keeps the angles positive after negating the camera's angles.
				w.Pitch = -GameCamera.Camera.Pitch + 360;
			}

			// Offset for graphical rendering
			Vector3 posOffset = Vector3.Zero;
			Vector3 offsetTranslation = Vector3.Zero;
			bool isLatchAttack = false;

			// If held by someone, apply to model graphics
			if( w.Holder != null && !w.Holder.IsPickingUp )
			{
				// Get latch limb index
				bool isRight = ( w.Holder.Handeness == Handedness.Right );
				// The right hand uses limb slot 1 and the left hand uses slot 0.
				int latchIndex = ( isRight ) ? 1 : 0;
				Character holder = w.Holder; // Alias
				Limb limb = holder.FindLimbSafe( LimbFunc.WeaponBasic, latchIndex );

				bool isLeft = holder.Direct == Direct.Left;
				bool isFlipped = ( limb.Reversed != isLeft );

				float rotation = limb.TotalAngle + ( ( isLeft ) ? -holder.Roll : holder.Roll );

				if( isLeft )
					rotation = -rotation;

				Matrix mat = Matrix.CreateRotationZ( MathHelper.ToRadians( rotation ) );
				Vector3 translate = Vector3.Transform( mat.Right, Matrix.CreateRotationX( MathHelper.ToRadians( holder.Pitch ) ) * Matrix.CreateRotationY( MathHelper.ToRadians( holder.Yaw ) ) );

				isLatchAttack = ( holder.AttackManager.IsAttacking && holder.AttackManager.Attack.IsWeaponAttack );

				// Update object direction graphical position
				w.IsLatched = true;
				w.IsThrown = false;

				// Update rolling graphics
				w.Roll = ( isLeft ) ? rotation : -rotation;

				if( limb.Reversed )
					w.Roll = -w.Roll;

				w.AttachmentBottom = holder.Bound.Bottom;
				w.Pitch = holder.Pitch;
				w.Flipped = isFlipped;

				if( !w.IsFlatEntity )
				{
					// Solid meshes ignore the limb rotation and use a fixed roll with the holder's
					// yaw.
					w.Roll = 90;
					w.Flipped = false;
					w.Yaw = holder.Yaw;
					pickUpPoint = GameInteraction.GetPickUpPosition( holder );
				}
				else
				{
					float factor = 0.0f;

					if( isRight != w.Flipped )
						factor += 0.05f;
					else
						factor -= 0.05f;

					posOffset = holder.Matrix.Backward * factor;
					offsetTranslation.X -= size.X * 0.3f;

					if( isFlipped )
						offsetTranslation.X *= -1.0f;

					limb.UpdateMatrix();
					pickUpPoint = limb.GetWorldBoundDrawn().Center + posOffset - offsetTranslation.X * translate;
				}

				w.Position = holder.Position;
				// The position snaps to the holder, and the remaining gap to the grip point is
				// covered by a velocity boost over one frame; delta must be nonzero.
				w.CollidePack.VelocityAddition = ( pickUpPoint.Value - w.Position ) / delta;

				// If the holder's held object is now something else, this weapon drops on the next
				// update.
				if( w.Holder.HoldingObject != w )
					w.Holder = null;
			}
			else	// Else lay the weapon on the ground or spin it in the air
			{
				// Reset knockback rotation
				float pitchSpeed = ( w.IsThrown ) ? 20 : 2;
				// Thrown weapons spin 20 divided by their weight per unit of delta, and others
				// spin 2 divided by their weight; a weight of 2 gives 10 and 1.
				pitchSpeed /= w.Status.Weight;

				if( w.InAir )
				{
					w.Roll += ( pitchSpeed ) * delta;
				}
				else
				{
					w.Pitch = 0.0f;
					Vector3 forward = Vector3.Transform( Vector3.Right, Matrix.CreateRotationY( w.YawRadians ) );
					forward.Y = 1.0f;
					// Snaps a resting weapon to upright or upside down, depending on which side of
					// the flip it is nearer.
					w.Roll = ( w.Roll > 90.0f && w.Roll < 270.0f ) ? 180 : 0;

					if( w.IsFlatEntity )
					{
						Vector3 n2 = Data.Normalize( w.CollidePack.FloorNormal * forward );
						w.Roll = Data.ToAngle( new Vector2( n2.X + n2.Z, -n2.Y ) );
					}
					else
					{
						Vector3 n = w.CollidePack.FloorNormal;

						w.Roll = Data.ToAngle( new Vector2( n.X + n.Z, -n.Y ) ) * forward.X;
						w.Pitch = 360 - Data.ToAngle( new Vector2( n.X + n.Z, -n.Y ) ) * forward.Z;
					}
				}

				if( w.OnGround )
					w.IsThrown = false;
			}

			// Update shadow
			w.AttachmentBottom = scene.GetShadow( w );

			// Update physics
			ObjectPhysics( w, scene, delta );

			if( w.Holder != null )
				w.TrueVelocity = w.Holder.TrueVelocity;

			if( isLatchAttack || w.OnGround )
			{
				foreach( Weapon cw in w.GetAllChildren() )
					cw.Roll = 0.0f;
			}
			else
			{
				w.UpdateChains( delta );
			}

			// Angles
			float angleX = ( w.Flipped ) ? -w.Pitch : w.Pitch;
			// Flipped weapons are turned 180 degrees in yaw and mirrored through the reflection
			// below.
			w.Yaw += ( w.Flipped ) ? 180 : 0;

			// Matrix
			w.Matrix = Matrix.CreateRotationZ( -w.RollRadians );

			if( w.Flipped )
				w.Matrix *= Matrix.CreateReflection( new Plane( Vector3.Forward, 0.0f ) );

			w.Matrix *= Matrix.CreateRotationX( MathHelper.ToRadians( angleX ) ) * Matrix.CreateRotationY( w.YawRadians );

			// Translate still
			w.Matrix *= Matrix.CreateTranslation( w.Position );

			// Update Graphical matrices.
			w.UpdateMatrix();

			// Held weapons are drawn at the grip point even though their physical position is the
			// holder's position.
			if( pickUpPoint != null )
				w.DrawOffset = pickUpPoint.Value - w.Position;

			// Allow interaction
			if( w.OnGround && !w.HitGround )
				w.Mesh.IsCollisionDisabled = false;

			// Disallow interaction if being held
			if( w.IsHeld )
				w.Mesh.IsCollisionDisabled = true;

			// Allow special effects when swinging weapon
			if( w.IsThrown || isLatchAttack )
			{
				// Create a new special effect mesh
				SpecialEffect se = new SpecialEffect( w );
				// Every swinging or thrown frame leaves a trail copy for the weapon and each
				// child, which UpdateEffects fades and removes.
				se.Alpha = 0.5f;
				GameManager.SpecialEffects.Add( se );

				foreach( Weapon cw in w.GetAllChildren() )
				{
					se = new SpecialEffect( cw );
					se.Alpha = 0.5f;
					GameManager.SpecialEffects.Add( se );
				}
			}
		}
	}
}
