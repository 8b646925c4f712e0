/*
 * Engine parts are exercised in-process, without starting the game: an animation and a texture
 * atlas are saved to unique temp files and loaded back, a floor triangle is probed with rays,
 * points, spheres and lines, Cube bounds are combined and clamped, and two fighters from
 * GameRuleTests.MakeFighter drive the attack and damage managers. Each temp file is deleted right
 * after loading, before any assert runs. In the manager test the order matters: flags are set
 * first and only count once SetState puts the fighter in the matching mode.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Animation;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Mathematics;
using Xunit;
using Character = Vulpine.Character.Character;

namespace MelveTro.Tests
{
    /// <summary>
    /// Engine rules the jobs rest on: the animation and atlas file formats, collision and bounds,
    /// and the attack and damage bookkeeping.
    /// </summary>
    public class EngineRuleTests
    {
        [Fact]
        public void AnimationSaveAndLoad_KeepFramesAndLimbData()
        {
            var anim = new Vulpine.Animation.Animation { TotalTime = 0.8f, IsNearSided = true };
            // Frame 0 is left at its defaults, so it is the control for values written only to
            // frame 1 (checked for the thigh angle and the attack flag).
            anim.AddFrame();
            anim.AddFrame();
            Frame strike = anim.Frame[1];
            // The limb index 1 here is the same index GetAngle reads back.
            strike.Set(1, LimbFunc.Thigh, 42.5f);
            strike.Value[(int)LimbFunc.Bicep].SetReversed(0, true);
            strike.Value[(int)LimbFunc.Hand].SetAttacking(1, true);
            // The Strike stage is what the later IsAttackFrame check expects on frame 1, while
            // frame 0's default stage must report false.
            strike.AttackStage = FrameAttackStage.Strike;
            strike.IsLyingDown = true;
            strike.PercentOfAnimation = 0.6f;
            strike.TurnedLayers.Add((CharacterLayer)2);
            strike.Expression.Lid[3] = 0.5f;

            // A GUID name keeps parallel test runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ani");
            anim.Save(file);
            Vulpine.Animation.Animation loaded = Vulpine.Animation.Animation.Load(file);
            File.Delete(file);

            Assert.Equal(0.8f, loaded.TotalTime);
            Assert.True(loaded.IsNearSided);
            Assert.Equal(2, loaded.Frame.Count);
            Frame read = loaded.Frame[1];
            Assert.Equal(42.5f, read.GetAngle(LimbFunc.Thigh, 1));
            Assert.Equal(0f, loaded.Frame[0].GetAngle(LimbFunc.Thigh, 1));
            Assert.True(read.Value[(int)LimbFunc.Bicep].GetReversed(0));
            Assert.True(read.Value[(int)LimbFunc.Hand].GetAttacking(1));
            Assert.True(read.IsAttackFrame);
            Assert.False(loaded.Frame[0].IsAttackFrame);
            Assert.True(read.IsLyingDown);
            Assert.Equal(0.6f, read.PercentOfAnimation);
            Assert.Equal(new[] { (CharacterLayer)2 }, read.TurnedLayers);
            Assert.Equal(0.5f, read.Expression.Lid[3]);
            // The loaded frame must hold one value per limb function, not just the limbs that were
            // set.
            Assert.Equal(Frame.FunctionCount, read.Value.Length);
        }

        [Fact]
        public void TextureAtlasSaveAndLoad_KeepPixelsAndImages()
        {
            // The 0xFFFFFFFF entry checks that the top of the uint range survives the round trip.
            var atlas = new TextureAtlas { Size = 2, Data = new uint[] { 1, 2, 3, 0xFFFFFFFF } };
            var image = new TextureImage();
            // Width 16, height 8 and coordinate (0.25, 0.5) are the values asserted after loading;
            // images are keyed first by "Felix", then by "Eye".
            image.Set(16, 8, 0.25f, 0.5f, "Eye", "Felix", null);
            atlas.Image.Add("Felix", new System.Collections.Generic.SortedList<string, TextureImage>());
            atlas.Image["Felix"].Add("Eye", image);

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tex");
            atlas.Save(file);
            TextureAtlas loaded = TextureAtlas.Load(file);
            File.Delete(file);

            Assert.Equal(atlas.Data, loaded.Data);
            TextureImage read = loaded.Image["Felix"]["Eye"];
            Assert.Equal(16, read.Width);
            Assert.Equal(8, read.Height);
            Assert.Equal(new Vector2(0.25f, 0.5f), read.TextureCoordinate);
        }

        [Fact]
        public void TriangleCollisions_HitInsideAndMissOutsideOrBehind()
        {
            // A floor triangle at height 0.
            var floor = new Triangle(new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(0, 0, 10));
            // Straight down from (2, 5, 2), the ray meets the y = 0 floor at (2, 0, 2).
            var down = new Ray(new Vector3(2, 5, 2), Vector3.Down);

            Vector3 hit = Vector3.Zero;
            Assert.True(Collide.RayTriangle(down, floor, ref hit));
            Assert.Equal(new Vector3(2, 0, 2), hit);
            Assert.True(floor.CollideRay(down));
            // Here x + z = 18 is past the hypotenuse x + z = 10, so the point is outside the
            // triangle.
            Assert.False(Collide.RayTriangle(new Ray(new Vector3(9, 5, 9), Vector3.Down), floor));
            // This ray starts above the floor but points away from it.
            Assert.False(Collide.RayTriangle(new Ray(new Vector3(2, 5, 2), Vector3.Up), floor));

            // Past the edge: only the offset version accepts it, and only within the offset.
            var nearEdge = new Ray(new Vector3(-0.5f, 5, 2), Vector3.Down);
            // The ray is 0.5 past the x = 0 edge: inside an offset of 1, outside 0.25.
            Assert.True(Collide.RayTriangleOffset(nearEdge, floor, 1f));
            Assert.False(Collide.RayTriangleOffset(nearEdge, floor, 0.25f));

            Assert.True(Collide.PointInTri(new Vector3(1, 0, 1), floor));
            Assert.False(Collide.PointInTri(new Vector3(-1, 0, 1), floor));

            // A centre 0.5 above the floor with radius 1 reaches it; 1.5 above does not.
            Assert.True(Collide.SphereTriangle(new Vector3(2, 0.5f, 2), 1f, floor));
            Assert.False(Collide.SphereTriangle(new Vector3(2, 1.5f, 2), 1f, floor));
            // (-3, 2, 5) is projected onto the plane and clamped to the x = 0 edge, giving (0, 0,
            // 5).
            Assert.Equal(new Vector3(0, 0, 5), floor.NearestPoint(new Vector3(-3, 2, 5)));

            var a = new Line(new Vector3(0, 0, 0), new Vector3(4, 4, 0));
            // The lines y = x and y = 4 - x meet at (2, 2).
            Assert.Equal(new Vector3(2, 2, 0), Collide.LineIntersection2D(a, new Line(new Vector3(0, 4, 0), new Vector3(4, 0, 0))));
            // The second line also has slope 1, so it is parallel and there is no intersection.
            Assert.Null(Collide.LineIntersection2D(a, new Line(new Vector3(1, 0, 0), new Vector3(5, 4, 0))));
        }

        [Fact]
        public void CubeBounds_ContainIntersectUnionTrimAndClamp()
        {
            // Corner then size, as the union's width of 25 below bears out (0 to 20 + 5).
            var box = new Cube(0, 0, 0, 10, 10, 10);

            // Faces count as inside: x = 10 is contained, 10.1 is not.
            Assert.True(box.Contains(new Vector3(10, 0, 5)));
            Assert.False(box.Contains(new Vector3(10.1f, 5, 5)));
            // y = 50 is far outside, so the false middle flag leaves the y axis unchecked.
            Assert.True(box.Contains(new Vector3(5, 50, 5), true, false, true));
            Assert.True(box.Intersects(new Cube(10, 0, 0, 5, 5, 5)));
            Assert.False(box.Intersects(new Cube(11, 0, 0, 5, 5, 5)));
            Assert.True(box.Contains(new Cube(new Vector3(5, 5, 5), 2f)));
            // (20, -4, 3) clamps to x = 10 and y = 0.
            Assert.Equal(new Vector3(10, 0, 3), box.GetContainedPoint(new Vector3(20, -4, 3)));

            Cube union = box;
            union.Union(new Cube(20, 0, 0, 5, 5, 5));
            Assert.Equal(25f, union.Width);

            Cube trimmed = box;
            // The result is the overlap: left moves to 4, right stays at 10.
            trimmed.Trim(new Cube(4, 0, 0, 20, 20, 20));
            Assert.Equal(4f, trimmed.Left);
            Assert.Equal(10f, trimmed.Right);

            // A wall whose face crosses the box with every corner outside it.
            var wall = new Triangle(new Vector3(5, -50, -50), new Vector3(5, 50, -50), new Vector3(5, 0, 100));
            Assert.True(Collide.CubeTriangleSimple(box, wall));
            // Scaling x by 3 moves the wall to x = 15, beyond the box.
            Assert.False(Collide.CubeTriangleSimple(box, wall * new Vector3(3, 1, 1)));
        }

        [Fact]
        public void AttackAndDamageManagers_KeepTheHitBookkeeping()
        {
            Character fighter = GameRuleTests.MakeFighter(StatSet.Felix);
            Character enemy = GameRuleTests.MakeFighter(StatSet.Felix);
            AttackManager attacks = fighter.AttackManager;

            // An enemy is recorded once per swing until the list is cleared.
            attacks.AddAttackedEnemy(enemy);
            // A second add of the same enemy must not create a second entry.
            attacks.AddAttackedEnemy(enemy);
            Assert.Single(attacks.AttackedEnemies);
            attacks.ClearEnemyAttacks();
            Assert.Empty(attacks.AttackedEnemies);

            // The attacking flag counts only in Attack mode.
            attacks.IsAttacking = true;
            // Setting the flag alone is not enough while the fighter is not in Attack mode.
            Assert.False(attacks.IsAttacking);
            fighter.SetState(CharacterState.Normal, CharacterMode.Attack);
            Assert.True(attacks.IsAttacking);

            // Blocking counts only in Defend mode.
            DamageManager damage = enemy.DamageManager;
            damage.IsBlocking = true;
            Assert.False(damage.IsBlocking);
            enemy.SetState(CharacterState.Normal, CharacterMode.Defend);
            Assert.True(damage.IsBlocking);

            // A hit records attacker, amount and side; a fainted victim keeps the earlier side.
            damage.Set(fighter, 7f, DamageType.Light, SubtractionType.Damage, true);
            Assert.True(damage.IsDamaged);
            Assert.Equal(7f, damage.Damage);
            Assert.Same(fighter, damage.GetLatestCharacterAttacker());
            // The second hit passes false for the side; the assert expects the earlier true to
            // survive because the victim has fainted.
            enemy.IsFainted = true;
            damage.Set(fighter, 3f, DamageType.Light, SubtractionType.Damage, false);
            Assert.True(damage.IsBackHit);

            // A weapon's hit is credited to its latest holder, a holderless weapon's to nobody.
            var weapon = new Weapon(10, 10, false);
            damage.Set(weapon, 3f, DamageType.Impact, SubtractionType.Damage, false);
            // With no holder yet, nobody is credited; after AssignTo the same recorded hit names
            // the fighter, so the attacker is resolved when asked, not when hit.
            Assert.Null(damage.GetLatestCharacterAttacker());
            weapon.AssignTo(fighter, true);
            Assert.Same(fighter, damage.GetLatestCharacterAttacker());
        }
    }
}
