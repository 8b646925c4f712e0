/*
 * Detects and resolves contact between characters, held or thrown weapons, and limbs during
 * gameplay. Limb and weapon quads are flattened through a camera-dependent shadow matrix and
 * tested for overlap as pairs of 2D triangles, and those tests decide hits, weapon clashes,
 * technique starts and debug outlines. CheckInteraction drives one character per call: it rebuilds
 * that character's attacking limbs from the current animation frame and sets the shared ZBox. It
 * then walks the scene's characters (push, attack, thrown-body hits) and weapons (push, thrown
 * damage, pickup). The static projection buffers are overwritten by every projection call, so each
 * result only holds until the next call that writes the same array.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Entity;
using Vulpine.Character;
using Vulpine.Input;
using Vulpine.Mathematics;
using Vulpine.Level;

namespace MelveTro
{
    //General interaction used in gameplay, such as controlling objects and characters.
    public static class GameInteraction
    {
        /// <summary>
        /// Extent, in world units along the character's flattened forward axis, by which
        /// CheckInteraction grows ZBox.
        /// </summary>
        private static float DefaultDistance = 140;

#region Projection
        /// <summary>
        /// Four-point scratch buffers shared by all collision tests: A receives the attacking
        /// side's projection and B the target's, so a test must read both before any other
        /// projection runs.
        /// </summary>
        private static Vector3[] projectionPointsA = new Vector3[4];
        private static Vector3[] projectionPointsB = new Vector3[4];
        /// <summary>
        /// Holds the four vertices copied from a limb before projection; the limb overload writes
        /// limb.vert.Length entries into it, so that count must not exceed four.
        /// </summary>
        private static Vertex[] limbPoints = new Vertex[4];
        /// <summary>
        /// Scale applied to a target's vulnerable limb around its own center, enlarging the hit
        /// area by half on every axis.
        /// </summary>
        private static Vector3 BodyScale = Vector3.One * 1.5f;

        /// <summary>
        /// Only for debugging purposes. Do not use otherwise.
        /// </summary>
        public static Vector3[] hitPoints = new Vector3[4];
        /// <summary>
        /// Only for debugging purposes. Do not use otherwise.
        /// </summary>
        public static Vector3[] atkPoints = new Vector3[4];

        /// <summary>Sets the vertex three-dimensional points of an octagon into 2D plane.</summary>
        /// <param name="points">Vertex points to set.</param>
        /// <param name="matrix">Source synthesized matrix such as entity's limb (not a local octagon).</param>
        /// <param name="part">Body part of an entity's limb.</param>
        public static Vector3[] SetProjectionPoints(Vector3[] points, Matrix matrix, Vertex[] part, Vector3 scale)
        {
            // Scaling is done about the bounding-cube center so the shape grows in place, e.g.
            // center (0,0,0), vertex (2,0,0), scale 1.5 gives (3,0,0) before the matrix is
            // applied.
            Vector3 center = Cube.GetCube(part).Center;

            // The camera direction is flattened to the horizontal and serves both as light
            // direction and plane normal, so points are flattened onto a vertical plane through
            // the origin that faces the camera, removing depth along the view.
            Vector3 dir = GameCamera.Camera.Dir; dir.Y = 0;

            //Create rotation + scale matrix and shadow matrix in compound matrix.
            Matrix toShadow = matrix * Matrix.CreateShadow(dir, new Plane(dir, 0));
            // One output point per input vertex, so points must be at least as long as part.
            for (int i = 0; i < part.Length; i++)
            {
                // With XNA row vectors, the source matrix places the scaled local point in the
                // world first and the shadow matrix then flattens it.
                Vector3 scaled = center + (part[i].Position - center) * scale;
                points[i] = Vector3.Transform(scaled, toShadow);
            }

            return points;
        }

        /// <summary>Sets the vertex three-dimensional points of an octagon into 2D plane.</summary>
        /// <param name="points">Vertex points to set.</param>
        /// <param name="matrix">Source synthesized matrix such as weapon's local octagon.</param>
        /// <param name="mesh">Body part of an entity.</param>
        public static Vector3[] SetProjectionPoints(Vector3[] points, Matrix matrix, LevelMesh mesh, Vector3 scale)
        {
            // The mesh bound's center is the pivot for scaling, as in the vertex overload.
            Vector3 center = mesh.GetBound().Center;

            Vector3 dir = GameCamera.Camera.Dir; dir.Y = 0;

            //Create rotation + scale matrix and shadow matrix in compound matrix.
            Matrix toShadow = matrix * Matrix.CreateShadow(dir, new Plane(dir, 0));

            // j runs over the vertices of every polygon in order, so the mesh's total vertex count
            // must fit in points, which is four for the shared buffers.
            int j = 0;
            foreach (LevelPolygon poly in mesh.Polygons)
            {
                for (int i = 0; i < poly.Vertices.Length; i++)
                {
                    points[j] = Vector3.Transform(center + (poly.Vertices[i].Position - center) * scale, toShadow);
                    j++;
                }
            }

            return points;
        }

        public static Vector3[] SetProjectionPoints(Vector3[] points, Weapon weapon, Vector3 scale)
        {
            // The weapon's drawn matrix places its own mesh; attachments are not included here.
            SetProjectionPoints(points, weapon.GetMatrixDrawn(), weapon.Mesh, scale);

            return points;
        }

        public static Vector3[] SetProjectionPoints(Vector3[] points, Limb limb, Vector3 scale)
        {
            // Only positions are copied, taken from the parent's local vertex list starting at the
            // limb's LocalVertexStartIndex; the parent's drawn matrix then places them, so the
            // limb shape follows the parent's current transform.
            for (int i = 0; i < limb.vert.Length; i++)
            {
                limbPoints[i].Position = limb.Parent.LocalVertList[limb.LocalVertexStartIndex + i].Position;
            }

            SetProjectionPoints(points, limb.Parent.GetMatrixDrawn(), limbPoints, scale);

            // The caller's array is returned so the result can be passed straight into
            // PartIntersection.
            return points;
        }
#endregion

        /// <summary>Checks on whether 2 triangles are intersected with each other.</summary>
        public static bool TriangleIntersection(Triangle A, Triangle B)
        {
            //Inside first triangle
            if (Collide.PointInTri(B.P1, A))
            {
                // If B has a vertex inside A, the triangles overlap; this also covers B lying
                // wholly inside A.
                return true;
            }
            //Inside second triangle
            if (Collide.PointInTri(A.P1, B))
            {
                // Symmetric case, covering A lying wholly inside B.
                return true;
            }

            //Intersecting sides of triangles
            if (Collide.LineIntersection2D(new Line(A.P1, A.P2), B))
            {
                // With neither containing a vertex of the other, any partial overlap must cross an
                // edge of A, so only A's three edges are tested against B.
                return true;
            }
            if (Collide.LineIntersection2D(new Line(A.P2, A.P3), B))
            {
                return true;
            }
            if (Collide.LineIntersection2D(new Line(A.P3, A.P1), B))
            {
                return true;
            }

            // No containment and no edge crossing means the triangles are disjoint.
            return false;
        }

        /// <summary>Checks on whether an edge length limb is intersected with edge length limb.</summary>
        /// <remarks>This function is strictly, and only used for an edge limb collision checks.</remarks>
        public static bool PartIntersection(Vector3[] trisA, Vector3[] trisB)
        {
            // Each four-point quad is split into triangles (0,1,2) and (2,1,3) sharing the 1-2
            // diagonal, so points must be ordered with that diagonal; all four triangle pairings
            // are tried and the first overlap ends the search.
            if (TriangleIntersection(new Triangle(trisA[0], trisA[1], trisA[2]), new Triangle(trisB[0], trisB[1], trisB[2])))
            {
                return true;
            }
            if (TriangleIntersection(new Triangle(trisA[0], trisA[1], trisA[2]), new Triangle(trisB[2], trisB[1], trisB[3])))
            {
                return true;
            }
            if (TriangleIntersection(new Triangle(trisA[2], trisA[1], trisA[3]), new Triangle(trisB[0], trisB[1], trisB[2])))
            {
                return true;
            }
            if (TriangleIntersection(new Triangle(trisA[2], trisA[1], trisA[3]), new Triangle(trisB[2], trisB[1], trisB[3])))
            {
                return true;
            }

            return false;
        }

        public static bool CollideLimbs(Limb limbA, Limb limbB, Vector3 bScale)
        {
            // The first limb is projected unscaled and the second with bScale, so only the target
            // side is enlarged.
            SetProjectionPoints(projectionPointsA, limbA, Vector3.One);
            SetProjectionPoints(projectionPointsB, limbB, bScale);

            bool isCollide = PartIntersection(projectionPointsA, projectionPointsB);
            return isCollide;
        }

        /// <summary>Checks the overlap between part A and part B, along with weapon's attachments.</summary>
        public static bool CollideParts(Weapon partA, Limb partB, Vector3 bScale)
        {
            // The limb is projected into projectionPointsB and passed on; the weapon and its
            // attachments are then projected into projectionPointsA inside the recursive overload.
            bool isCollide = CollideParts(partA, SetProjectionPoints(projectionPointsB, partB, bScale));

            // After the test, the weapon mesh and the limb are reprojected into the debug arrays;
            // atkPoints covers only the weapon's own mesh, not its attachments.
            atkPoints = SetProjectionPoints(atkPoints, partA.GetMatrixDrawn(), partA.Mesh, Vector3.One);
            hitPoints = SetProjectionPoints(hitPoints, partB, bScale);
            // Every debug point takes the weapon's Z position, so both outlines sit at one depth.
            for (int i = 0; i < atkPoints.Length; i++)
            {
                atkPoints[i].Z = partA.Position.Z;
            }
            for (int i = 0; i < hitPoints.Length; i++)
            {
                hitPoints[i].Z = partA.Position.Z;
            }

            return isCollide;
        }

        /// <summary>Checks the overlap between part A and part B, along with weapon's attachments.</summary>
        /// <remarks>This function only returns true when part A intersects part B, false for every other outcomes</remarks>
        public static bool CollideParts(Weapon partA, Vector3[] bParts)
        {
            // The weapon's own mesh is tested first; attachments are then tested depth-first, each
            // recursion reprojecting into projectionPointsA.
            bool isCollide = PartIntersection(SetProjectionPoints(projectionPointsA, partA, Vector3.One), bParts);
            //If A overlaps B
            foreach (Weapon attachment in partA.Attachments)
            {
                // Checked before recursing so a hit from the weapon or an earlier attachment skips
                // the remaining attachments.
                if (isCollide == true) { break; }
                isCollide = CollideParts(attachment, bParts);
            }

            return isCollide;
        }

        /// <summary>Gets the nearest enemy within tagged enemies. EntityCharacter cannot target themselves obviously.</summary>
        /// <param name="enemies">Tagged enemies to pick from.</param>
        /// <param name="maxDist">Maximum distance to enemy.</param>
        public static Character GetNearestEnemy(Character ent, List<Character> enemies, float? maxDist)
        {
            // Passes activeOnly as false, so fainted characters remain candidates.
            return GetNearestEnemy(ent, enemies, maxDist, false);
        }

        /// <summary>Gets the nearest enemy within tagged enemies. EntityCharacter cannot target themselves obviously.</summary>
        /// <param name="seeker">Character that is searching for closest enemy in the list.</param>
        /// <param name="enemies">Lists of enemies to search target.</param>
        /// <param name="maxDist">Maximum distance to enemy.</param>
        public static Character GetNearestEnemy(Character seeker, List<Character> enemies, float? maxDist, bool activeOnly)
        {
            // minDist starts at maxDist, with null meaning no limit; the strict comparison keeps
            // the earlier candidate on ties and excludes one exactly at maxDist. With maxDist 100
            // and enemies at 120 and 80, the one at 80 is returned; with only the one at 120, null
            // is returned.
            Character enemy = null;
            float? minDist = maxDist;
            for (int i = 0; i < enemies.Count; i++)
            {
                if (enemies[i] != seeker)
                {
                    // Fainted candidates are skipped only when activeOnly is set.
                    if (!(activeOnly && enemies[i].IsFainted))
                    {
                        var dist = (enemies[i].Position - seeker.Position).Length();
                        if (minDist == null || dist < minDist)
                        {
                            enemy = enemies[i];
                            minDist = dist;
                        }
                    }
                }
            }

            return enemy;
        }

        public static void PushFriend(Character ent, Character friend)
        {
            // Characters that are fainted, held, thrown or running an event instruction are not
            // pushed.
            if(ent.IsFainted || friend.IsFainted)
            {
                return;
            }
            if(ent.IsHeld || friend.IsHeld)
            {
                return;
            }
            if(ent.IsThrown || friend.IsThrown)
            {
                return;
            }
            if(ent.EventManager.EventInstructionAct != null || friend.EventManager.EventInstructionAct != null)
            {
                return;
            }
            // Only the horizontal separation counts; the vertical overlap is checked separately
            // below.
            Vector3 dir = friend.Position - ent.Position;
            Vector3 nDir = Data.Normalize(dir);
            nDir.Y = 0;
            dir.Y = 0;
            // Gap equals horizontal distance minus each character's radius vector scaled
            // component-wise by the direction. E.g. at (0,0,0) and (30,0,0) with radii (20,y,20),
            // the gap is 30 - 20 - 20 = -10.
            float length = dir.Length() - (nDir * ent.CollidePack.eRadius).Length() - (nDir * friend.CollidePack.eRadius).Length();
            if(length <= 0 &&
               MathHelper.Distance(ent.Y, friend.Y) < friend.CollidePack.eRadius.Y + ent.CollidePack.eRadius.Y)
            {
                // A negative gap means overlap; it is clamped to at most 10 units, then ent's
                // VelocityAddition is replaced by that amount pointing away from the friend. The
                // friend is only moved along this direction when it is the first argument.
                length = Math.Max(length, -10);
                ent.CollidePack.VelocityAddition = nDir * length;
                // Opposite nudges of 0.1 on X and Z are added to each character, so the pair also
                // drifts apart diagonally.
                ent.CollidePack.VelocityAddition += new Vector3(1, 0, 1) / 10f;
                friend.CollidePack.VelocityAddition += new Vector3(-1, 0, -1) / 10f;
            }
        }

        /// <summary>Pushes away player that coming into weapon.</summary>
        public static void WeaponPushPlayer(Weapon wep, Character pushee)
        {
            // A weapon never pushes its own holder, and a character already being moved by
            // HorizontalGivenMoving is left alone.
            if(wep.Holder == pushee)
            {
                return;
            }
            if(pushee.IsProcessing(CharacterProcess.HorizontalGivenMoving))
            {
                return;
            }
            Vector3 dir = pushee.Position - wep.Position;
            // The direction is flattened before normalizing so height difference does not shorten
            // it.
            Vector3 nDir = Data.Normalize(dir * new Vector3(1, 0, 1));
            nDir.Y = 0;
            dir.Y = 0;
            // Gap is computed as in PushFriend, using the weapon's and the character's radius
            // vectors.
            float length = dir.Length() - (nDir * wep.CollidePack.eRadius).Length() - (nDir * pushee.CollidePack.eRadius).Length();
            if(length <= 0 &&
               MathHelper.Distance(wep.Y, pushee.Y) < pushee.CollidePack.eRadius.Y + wep.CollidePack.eRadius.Y)
            {
                length = Math.Max(length, -10);
                // The push adds to the existing VelocityAddition and is doubled. With a gap of -5
                // along (1,0,0), the character gains +10 on X, away from the weapon.
                pushee.CollidePack.VelocityAddition -= nDir * length * 2;
            }
        }

        /// <summary>Checks on whether point Z is within distance 180 from source.</summary>
        public static bool GetInZDistance(Vector3 point, Vector3 source)
        {
            // Uses the flattened camera direction as the forward axis and 180 as the limit.
            return InZDistance(point, source, Data.Normalize(GameCamera.Camera.Dir * new Vector3(1, 0, 1)), 180);
        }
        public static bool InZDistance(Vector3 point, Vector3 source, Vector3 forward, float dist)
        {
            // The forward vector is flattened and normalized, the value from
            // Collide.VectorDistanceToTarget passes through Data.Positive, and it must be strictly
            // under dist.
            return Data.Positive(Collide.VectorDistanceToTarget(point, Data.Normalize(new Vector3(forward.X, 0, forward.Z)), source)) < dist;
        }
        public static bool IsFacingTarget(Character ent, Vector3 point)
        {
            // The reference is the camera side opposite to where the character faces: a character
            // facing Left uses camera Right. A negative dot product places the target on the
            // facing side.
            Vector3 left = ent.Direct == Direct.Left ? GameCamera.Camera.Right : GameCamera.Camera.Left;
            left = Data.Normalize(left * new Vector3(1, 0, 1));

            return Vector3.Dot(left, point - ent.Position) < 0;
        }
        public static bool IsFacingTarget(Vector3 position, Vector3 dir, Vector3 point)
        {
            dir = Data.Normalize(dir * new Vector3(1, 0, 1));

            // True only when the point lies strictly ahead along the flattened direction; points
            // to the side or behind give false.
            return Vector3.Dot(dir, point - position) > 0;
        }

        /// <summary>
        /// Set by CheckInteraction to a cube around the current character expanded along its
        /// forward, and read by GetZDistanceWeaponBound, so weapon bounds depend on the character
        /// CheckInteraction last processed.
        /// </summary>
        static Cube ZBox;
        public static Cube GetZDistanceWeaponBound(Entity entity)
        {
            Cube cube = entity.BoundDrawn;
            cube.SizeUnion(ZBox);
            return cube;
        }

        /// <summary>Handles on whether a dummy entity is attacking based from whether it's hitting a vulnerable limb.</summary>
        public static bool IsDummyAttacking(Character attacker, Character dummy, Limb vulnerableLimb)
        {
            // Each of the dummy's vulnerable limbs is tested unscaled against the given limb
            // enlarged by BodyScale. The first contact triggers a single zero-power attack using
            // the dummy's IsBackHit flag.
            bool isAttacked = false;
            foreach (Limb dummyLimb in dummy.AttackManager.VulnerableLimbs)
            {
                if (CollideLimbs(dummyLimb, vulnerableLimb, BodyScale))
                {
                    GameMechanics.AttackEnemy(attacker, 0, attacker.AttackManager.AttackDamageType, dummy, dummy.DamageManager.IsBackHit);
                    isAttacked = true;
                    break;
                }
            }

            return isAttacked;
        }

        private static bool IsAttackEligible(Character ent, Character enemy)
        {
            // Both checks must pass: the positions lie within 180 along the character's drawn
            // forward, and the enemy is on the side the character faces.
            Matrix mat = ent.GetMatrixDrawn();
            //Point is not within Z Distance.
            if (!InZDistance(ent.Position, enemy.Position, mat.Forward, 180))
            {
                return false;
            }
            if (!IsFacingTarget(ent, enemy.Position))
            {
                return false;
            }
            return true;
        }

        private static bool IsAttackFound(Character ent, Character enemy)
        {
            // Every attack limb is tested against every vulnerable limb, with the target enlarged
            // by BodyScale; the first contact returns true, and empty lists give false.
            foreach (Limb atkLimb in ent.AttackManager.AttackLimbs)
            {
                foreach (Limb vulnerableLimb in enemy.AttackManager.VulnerableLimbs)
                {
                    if (CollideLimbs(atkLimb, vulnerableLimb, BodyScale))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>Handles the interaction when character attack another character.</summary>
        public static void AttackEnemy(Character ent, Character enemy)
        {
            //If enemy already being attacked and not being damaged.
            if(ent.AttackManager.AttackedEnemies.Contains(enemy) && !enemy.DamageManager.IsDamaged)
            {
                // An enemy already struck by this attack is skipped unless its IsDamaged flag is
                // set in this round, a flag PrepareInteraction clears.
                return;
            }
            //If unable to attack.
            if (IsAttackEligible(ent, enemy) == false)
            {
                return;
            }

            // The weapon path requires both a weapon attack and something held; otherwise the
            // bare-limb test below is used.
            if (ent.AttackManager.Attack.IsWeaponAttack && ent.HoldingObject != null)
            {
                // weapon stays null when the held object is not a weapon, and then no limb can
                // register a hit in the loop below.
                Weapon weapon = null;

                if (ent.IsHoldingWeapon)
                {
                    weapon = (Weapon)ent.HoldingObject;
                }

                // The held entity's drawn bound is widened by ZBox for the box test against
                // non-flat weapons.
                Cube cube = GetZDistanceWeaponBound((Entity)ent.HoldingObject);
                // A clash is checked first and, when found, replaces the hit entirely.
                if (CheckWeaponClash(ent, enemy))
                {
                    GameMechanics.ClashCharacters(ent, enemy);
                }
                else
                {
                    bool isIntersect;
                    object attacker;
                    foreach (Limb limb in enemy.AttackManager.VulnerableLimbs)
                    {
                        isIntersect = false;
                        if (weapon != null)
                        {
                            // Non-flat weapons use a box test against the limb's world bound; flat
                            // weapons use the projected quad test, which includes attachments.
                            if ((weapon.IsFlatEntity == false && cube.Intersects(limb.GetWorldBoundDrawn())) ||
                                 weapon.IsFlatEntity && CollideParts(weapon, limb, BodyScale))
                            {
                                isIntersect = true;
                            }
                        }

                        if (isIntersect)
                        {
                            // When a weapon is held, the weapon object is credited as the
                            // attacker.
                            attacker = ent.IsHoldingWeapon ? ent.HoldingObject : (object)ent;

                            // Damage uses the weapon's power; the last argument is true when both
                            // characters share the same Direct.
                            GameMechanics.AttackEnemy(attacker, weapon.Status.Power, ent.AttackManager.AttackDamageType, 
                                    enemy, enemy.Direct == ent.Direct);
                            // Only the first intersecting vulnerable limb produces a hit per call.
                            return;
                        }
                    }
                }
            }
            else
            {
                // Without a weapon attack, limb-to-limb contact decides the hit and the
                // AttackManager supplies the damage data.
                if (IsAttackFound(ent, enemy))
                {
                    GameMechanics.AttackEnemy(ent, ent.AttackManager, enemy, enemy.Direct == ent.Direct);
                }
            }
        }

        public static void CheckTechniqueAttack(Character ent, Character enemy)
        {
            //If unable to attack.
            if (IsAttackEligible(ent, enemy) == false)
            {
                // The attacker must be in range and facing the enemy, and must not already be
                // running a technique.
                return;
            }
            if(ent.EventManager.IsTechniqueActive)
            {
                return;
            }
            // An enemy in Technique mode counts only while initiating its attack.
            if(enemy.Mode == CharacterMode.Technique && !enemy.AttackManager.IsInitiatingAttack)
            {
                return;
            }
            // Otherwise the enemy qualifies when idle in Normal mode, in any state in Variety
            // mode, or in Technique mode while initiating.
            if(enemy.State != CharacterState.Idle || enemy.Mode != CharacterMode.Normal)
            {
                if(enemy.Mode != CharacterMode.Variety && 
                   !(enemy.Mode == CharacterMode.Technique && enemy.AttackManager.IsInitiatingAttack))
                {
                    return;
                }
            }

            // The technique starts only on actual limb contact.
            if (IsAttackFound(ent, enemy))
            {
                GameTechnique.BeginTechnique(ent, enemy);
            }
        }

        /// <summary>Handles whether attacker weapon strikes the defender weapon when both are swinging.</summary>
        public static bool CheckWeaponClash(Character ent, Character enemy)
        {
            // A clash needs both characters holding weapons and both in Attacking mode.
            if(ent.IsHoldingWeapon == false || enemy.IsHoldingWeapon == false)
            {
                return false;
            }

            if(ent.Mode != CharacterMode.Attacking || enemy.Mode != CharacterMode.Attacking)
            {
                return false;
            }

            // Both attacks must agree on IsWeaponAttack, and both weapons on IsClashable.
            if(ent.AttackManager.Attack.IsWeaponAttack != enemy.AttackManager.Attack.IsWeaponAttack)
            {
                return false;
            }

            Weapon attacker = (Weapon)ent.HoldingObject;
            Weapon defender = (Weapon)enemy.HoldingObject;

            if(attacker.IsClashable != defender.IsClashable)
            {
                return false;
            }

            // The two attacks must have started within 100 of each other in Data.ElapsedTime
            // units, so swings far apart in time never clash.
            double entTimeElapsed = Data.ElapsedTime(ent.AttackManager.AttackingStartTimeStamp);
            double enemyTimeElapsed = Data.ElapsedTime(enemy.AttackManager.AttackingStartTimeStamp);

            if (MathVulpine.Distance(entTimeElapsed, enemyTimeElapsed) > 100)
            {
                return false;
            }

            bool isClashing = false;

            // Two flat weapons use the projected quad test, including the attacker's attachments.
            if(attacker.IsFlatEntity && defender.IsFlatEntity)
            {
                // projectionPointsB holds the defender's outline here; CollideParts then projects
                // the attacker's parts into projectionPointsA.
                isClashing = CollideParts(attacker, SetProjectionPoints(projectionPointsB, defender, Vector3.One));
            }
            else
            {
                // Otherwise each weapon's drawn bound, widened by the same ZBox, is tested as a
                // box.
                isClashing = GetZDistanceWeaponBound(attacker).Intersects(GetZDistanceWeaponBound(defender));
            }

            return isClashing;
        }

        public static void ThrowDamage(Weapon weapon, Character enemy)
        {
            // Damage only applies when the enemy's drawn position lies ahead of the weapon's
            // motion.
            if(!IsFacingTarget(weapon.Position, weapon.TrueVelocity, enemy.PositionDrawn))
            {
                return;
            }

            Character latestHolder = weapon.LatestHolder;

            // Team rules are only checked when the weapon has a previous holder.
            if(latestHolder != null && IsFriendlyFire(latestHolder, enemy))
            {
                return;
            }

            // AttackedPlayers limits this to one hit per character while it is listed.
            if (!weapon.AttackedPlayers.Contains(enemy))
            {
                // isHit is computed before the velocity changes: true when the enemy's forward
                // points along the weapon's travel.
                bool isHit = Vector3.Dot(enemy.MatrixForward, Data.Normalize(weapon.Velocity)) > 0;

                // The weapon bounces: horizontal velocity is reversed and halved and vertical set
                // to 5, so (10,-3,4) becomes (-5,5,-2).
                weapon.Velocity.X *= -0.5f;
                weapon.Velocity.Z *= -0.5f;
                weapon.Velocity.Y = 5;

                GameMechanics.AttackEnemy(weapon, weapon.Status.Power, DamageType.Impact, enemy, isHit);
            }
        }

        public static void CollideThrow(Character dummy, Character enemy)
        {
            // The thrown character's velocity direction is used both for the ahead test and for
            // isHit.
            Vector3 nVect = Data.Normalize(dummy.Velocity);

            if(!dummy.AttackManager.AttackedEnemies.Contains(enemy))
            {
                // The enemy must lie ahead of where the thrown character was one TrueVelocity step
                // earlier.
                if(Vector3.Dot(nVect, enemy.Position - (dummy.Position - dummy.TrueVelocity)) > 0)
                {
                    bool isHit = Vector3.Dot(enemy.MatrixForward, nVect) > 0;
                    // Damage is five times the thrown character's weight, e.g. weight 20 gives
                    // 100; afterwards its horizontal speed is halved without reversing.
                    GameMechanics.AttackEnemy(dummy, dummy.Status.Weight * 5, DamageType.HeavyImpact, enemy, isHit);
                    dummy.Velocity.X *= 0.5f;
                    dummy.Velocity.Z *= 0.5f;
                }
            }
        }

        public static bool BasicCollide(Entity ent, Cube entBound,
                                      Entity source, Cube sourceBound, Vector3 forward, bool zCheck)
        {
            // Box overlap is required; when zCheck is set, the drawn positions must also be within
            // 140 along forward.
            if(entBound.Intersects(sourceBound))
            {
                if(zCheck == false || InZDistance(ent.PositionDrawn, source.PositionDrawn, forward, 140))
                {
                    return true;
                }
            }
            return false;
        }

        public static void PrepareInteraction(List<Character> characters)
        {
            foreach(Character character in characters)
            {
                // Per-round flags are cleared here; CheckInteraction can set IsPickupReady, and
                // AttackEnemy reads IsDamaged.
                character.IsPickupReady = false;
                character.IsGroundAttackReady = false;
                character.DamageManager.IsDamaged = false;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so Fighting mode always applies team rules, while
        /// Battle mode applies them only for team battles; either way the team IDs must match.
        /// </summary>
        public static bool IsFriendlyFire(Character ent, Character enemy)
        {
            //Check friend fire on fighting mode.
            return ((GameSession.Mode == GameMode.Fighting ||
                    GameSession.Mode == GameMode.Battle && GameSettings.MatchRules.IsTeamBattle) &&
                    enemy.MatchInfo.TeamID == ent.MatchInfo.TeamID);
        }

        /// <summary>Handles the interation within the scene modes.</summary>
        public static void CheckInteraction(Character ent, Scene scene)
        {
            //Getting attack limbs for attacking positions.
            if (ent.AttackManager.IsAttacking)
            {
                // Attack limbs are rebuilt while in Attacking mode, or in Technique mode while
                // initiating.
                if (ent.Mode == CharacterMode.Attacking ||
                   (ent.Mode == CharacterMode.Technique && ent.AttackManager.IsInitiatingAttack))
                {
                    ent.AttackManager.AttackLimbs.Clear();


                    foreach(Limb limb in ent.Limbs)
                    {
                        // Only limbs with a Simple link are considered.
                        if(limb.LinkType == LinkType.Simple)
                        {
                            int limbIndex = limb.FunctionIndex;
                            // When facing direction and Turn disagree, the paired limb's function
                            // index is used, mirroring which side's flag is read.
                            if(ent.IsDirectLeft != ent.Turn && limb.pairLimb != null)
                            {
                                limbIndex = limb.pairLimb.FunctionIndex;
                            }
                            // The current animation frame's data for this limb function decides
                            // whether the limb index is attacking.
                            if (ent.Animation.Frame[ent.AnimationManager.FrameIndex].Value[(int)limb.Function].GetAttacking(limbIndex))
                            {
                                ent.AttackManager.AttackLimbs.Add(limb);
                            }
                        }
                    }
                }
            }

            //Searching for enemy entity interaction.
            Cube commonBound = new Cube(ent.Position);
            {
                // Expands by 70 times the absolute camera direction plus 50 on X and Z and 50 on
                // Y; for camera direction (0,0,-1) that is (50,50,120).
                Vector3 newDist = 70 * Data.Positive(GameCamera.Camera.Dir);
                commonBound.Expand(newDist.X + 50, 50, newDist.Z + 50);
            }
            Cube origBound = ent.BoundDrawn;
            origBound.Union(commonBound);
            // entBound is the drawn bound joined with ZBox and is used for the throw and pickup
            // tests.
            Cube entBound = ent.BoundDrawn;
            Vector3 newDir;
            {
                Vector3 entDir = ent.Matrix.Forward;
                // The forward axis is flattened to the horizontal plane for ZBox and the
                // Z-distance checks.
                newDir = Data.Normalize(entDir.X, 0, ent.Matrix.Forward.Z);

                // ZBox is rebuilt here before any attack test, so this call's weapon bound checks
                // use this character's forward reach. E.g. newDir (0.6,0,0.8) expands it by
                // (84,0,112).
                ZBox = new Cube(ent.PositionDrawn);
                ZBox.Expand(Data.Positive(newDir) * DefaultDistance);
                entBound.Union(ZBox);
            }
            // Pickup readiness is only flagged in Normal mode.
            bool isHolding = ent.Mode == CharacterMode.Normal;
            
            foreach(Character enemy in scene.Characters)
            {
                // The character itself, disabled characters and dead characters are skipped.
                if(ent == enemy ||
                   enemy.ControlType == ControlType.Disabled ||
                   enemy.IsDead)
                {
                    continue;
                }
                if(ent.HoldingObject != null && ent.HoldingObject is Character)
                {
                    HoldEnemy(ent);
                }

                // Every remaining character is pushed regardless of team.
                PushFriend(ent, enemy);
                if (ent.AttackManager.IsAttacking)
                {
                    //Avoid redundant case; impossible to defeat a defeated enemy; defeated can't attack.
                    bool isAffected = enemy.IsFainted == ent.AttackManager.IsGroundAttack;

                    // isAffected holds only when the enemy's fainted state matches IsGroundAttack,
                    // so ground attacks reach fainted enemies and others reach standing ones. A
                    // recovery-rolling enemy under any of these processes is exempt, and so is a
                    // teammate.
                    if(enemy.IsProcessing(CharacterProcess.GivenDamage | 
                                          CharacterProcess.MoveOn | 
                                          CharacterProcess.MovingThroughSuspensed) && enemy.IsRecoveryRoll)
                    {
                        isAffected = false;
                    }
                    //If friendly fire.
                    if (IsFriendlyFire(ent, enemy))
                    {
                        isAffected = false;
                    }

                    //AGAIN: IsGroundAttack only use for rays and knock-down! Not with something else!
                    if (isAffected)
                    {
                        //Normal attack.
                        if (ent.Mode == CharacterMode.Attacking)
                        {
                            AttackEnemy(ent, enemy);
                        }
                        //Technique attack.
                        if (ent.Mode == CharacterMode.Technique && ent.AttackManager.IsInitiatingAttack)
                        {
                            CheckTechniqueAttack(ent, enemy);
                        }
                    }
                    // An attacking character skips the thrown-body check for this enemy.
                    continue;
                }

                //Throwing weapon and characters.
                if(ent.IsThrown && ent.InAir)
                {
                    // The thrown character's bound is stretched back to its previous drawn
                    // position so a fast pass between frames still registers.
                    Cube prevRange = entBound;
                    prevRange.Union((ent.PositionDrawn - ent.TrueVelocity));

                    if (BasicCollide(ent, prevRange, enemy, enemy.BoundDrawn, newDir, true))
                    {
                        CollideThrow(ent, enemy);
                    }
                }
            }
            // Captured before the weapon loop so an empty-handed character picks up at most one
            // weapon.
            bool noHolder = ent.HoldingObject == null;              
            
            //Iterating all weapons.
            foreach (Weapon weapon in scene.Weapons)
            {
                //If player is dead in the middle of iteration.
                if (ent.IsDead)
                {
                    // A character that has died stops interacting with the remaining weapons.
                    break;
                }

                // The weapon bound gains 20 on X and Z for the pickup test.
                Cube weaponBound = weapon.BoundDrawn;
                //Sets extra length for the cube.
                weaponBound.Expand(20, 0, 20);

                //Pushing player back.
                if(weapon.InAir && !weapon.IsFlatEntity && !weapon.IsHeld)
                {
                    // Only airborne, non-flat weapons that nobody holds push the character.
                    WeaponPushPlayer(weapon, ent);
                }

                //Thrown weapons.
                if (weapon.InAir && weapon.IsThrown)
                {
                    // The thrown weapon's box moves back one velocity step and extends to a point
                    // two steps further back, e.g. velocity (10,0,0) sweeps back to 30 units
                    // behind its position.
                    Cube weaponCube = weapon.BoundDrawn;
                    weaponCube.Position -= weapon.TrueVelocity;
                    weaponCube.Union(weaponCube.Position - weapon.TrueVelocity * 2);

                    if (BasicCollide(ent, entBound, weapon, weaponCube, newDir, false))
                    {
                        ThrowDamage(weapon, ent);
                    }
                    // Thrown weapons are never also treated as pickups.
                    continue;
                }

                //Active weapons.
                if (ent.Status.WeaponsDisabled == false && noHolder && weapon.OnGround && weapon.ElapsedGroundTime > 40 && weapon.Holder == null)
                {
                    //Check if entity intersects on weapon object.
                    if (BasicCollide(ent, entBound, weapon, weaponBound, newDir, false))
                    {
                        // Pickup needs enabled weapons, empty hands, a weapon on the ground for
                        // more than 40 in ElapsedGroundTime units and no holder. Picking up
                        // assigns the weapon and ends the loop; otherwise Normal mode only flags
                        // readiness.
                        if (ent.IsPickingUp)
                        {
                            weapon.AssignTo(ent, !weapon.IsFlatEntity);
                            break;
                        }
                        else if (isHolding)
                        {
                            ent.IsPickupReady = true;
                        }
                    }
                    continue;
                }
            }
        }

        public static Vector3 GetPickUpPosition(Character ent)
        {
            // The blend between the hands is 0.8 toward the right hand when facing left and 0.2
            // otherwise.
            float updown = ent.IsDirectLeft ? 0.3f : -0.3f;
            var handR = ent.FindLimbSafe(LimbFunc.Hand, 1);
            var handL = ent.FindLimbSafe(LimbFunc.Hand, 0);
            Vector3 rePos;
            Cube handLcube = handL.GetWorldBoundDrawn();
            rePos = Vector3.Lerp(handLcube.Center, handR.GetWorldBoundDrawn().Center, 0.5f + updown);
            // The point is then moved 70 units along the right hand's world Down, taken from the
            // hand matrix combined with the character matrix.
            rePos += (handR.matrix * ent.Matrix).Down * 70;
            return rePos;
        }

        public static Vector3 GetGrabPosition(Character grabber)
        {
            return GetGrabPosition(grabber, false);
        }

        /// <param name="backPosition">To get the position from back.</param>
        public static Vector3 GetGrabPosition(Character grabber, bool backPosition)
        {
            // isFront is true when facing Right differs from backPosition: facing Right without
            // backPosition gives the front.
            bool isFront = grabber.Direct == Direct.Right != backPosition ? true : false;

            // The grabber's roll is subtracted in front and added behind, and the sum is negated
            // in front, mirroring the hold.
            float roll = grabber.Body.TotalAngle + (isFront ? -grabber.Roll : grabber.Roll);
            if (isFront)
            {
                roll = -roll;
            }

            //Up and down hold.
            Matrix nRoll = Matrix.CreateRotationZ(MathHelper.ToRadians(roll));
            // The Right axis of the roll rotation is turned by pitch and then yaw, and the grab
            // point lies 100 units along it, on the opposite side for the front.
            Vector3 newRight = Vector3.Transform(nRoll.Right, Matrix.CreateRotationX(MathHelper.ToRadians(grabber.Pitch)) * Matrix.CreateRotationY(MathHelper.ToRadians(grabber.Yaw)));
            Vector3 grabPos = grabber.Position + (isFront ? -newRight : newRight) * 100;

            return grabPos;
        }

        public static void HoldEnemy(Character ent)
        {
            // CheckInteraction only calls this when the held object is a Character.
            Character holdee = (Character)ent.HoldingObject;

            if (ent.IsPickingUp)
            {
                return;
            }

            // No latch or placement happens while the holder is still picking up.
            holdee.IsLatched = true;

            Vector3 grabPos = GetGrabPosition(ent);

            // VelocityAddition is replaced by the full offset so the holdee moves straight to the
            // grab point.
            holdee.CollidePack.VelocityAddition = grabPos - holdee.Position;

            holdee.DrawOffset = Vector3.Zero;
            holdee.AnimationManager.ManualRoll = true;
            holdee.Roll = ent.Roll;

            // The holdee's Turn equals the holder's when both share the same Direct and is the
            // opposite otherwise.
            holdee.Turn = ent.Turn == (holdee.Direct == ent.Direct);
        }
    }
}
