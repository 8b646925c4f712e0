/*
 * Each test builds limbless fighters with MakeFighter and drives one rule through the game's own
 * static calls, then checks the state those calls leave behind. Hit wraps the two-step attack
 * path: the attacker's state is set up and the hit recorded, then the victim's update applies it.
 * Several tests switch the game's shared manual clock (Data.ManualTime) or fill
 * GameManager.Players; each puts these back in a finally block, so later tests in the collection
 * start with real time and an empty player list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Level;
using Xunit;
using Character = Vulpine.Character.Character;

namespace MelveTro.Tests
{
    /// <summary>
    /// The game's rules for hits, knock-downs, throws, falls, CPU routes and minions, through the
    /// paths the game takes: a hit is recorded by GameMechanics.AttackEnemy and applied by the
    /// victim's next GameCharacter.UpdateCharacter; landings go through
    /// GameCharacter.UpdateHitGround; ring-outs through GameLogic.UpdateGameState; routes through
    /// GameIntelligence.GetTargetPath; a minion's pick of a bot through
    /// GameSession.Adventure.SetMinion.
    /// Runs in the "Network" collection, not beside it: the online tests' packet round trips also
    /// use GameManager.Players.
    /// </summary>
    [Collection("Network")]
    public class GameRuleTests
    {
        /// <summary>
        /// A limbless character made ready as GameScene.AddCharacter makes a loaded one.
        /// </summary>
        internal static Character MakeFighter(StatSet stats)
        {
            // Every one of the GroupCount draw-group slots gets an empty list before Initialize,
            // so the arrays hold no null entries and the character has no body parts.
            var ent = new Character();
            for (int i = 0; i < Character.GroupCount; i++)
            {
                ent.frontDrawGroupsIDs[i] = new List<int>();
                ent.backDrawGroupsIDs[i] = new List<int>();
            }
            ent.Initialize();
            // Every fighter uses Felix's animation and attack sets; only the stats vary with the
            // argument, and all tests here pass StatSet.Felix.
            GameStats.SetCharacterSet(ent, AnimationSet.Felix, AttackSet.Felix, stats);
            return ent;
        }

        /// <summary>
        /// The attacker strikes the victim with the given attack, from the front unless isBackHit,
        /// and the victim's next update applies it.
        /// </summary>
        static void Hit(Character attacker, AttackID id, Character victim, bool isBackHit)
        {
            // The attack comes from the attacker's AttackSet, indexed by the AttackID's int value;
            // the attacker is put in Attack mode and flagged as attacking before AttackEnemy runs,
            // as during a real swing.
            attacker.AttackManager.CurrentAttack = attacker.AttackSet[(int)id];
            attacker.SetState(CharacterState.Normal, CharacterMode.Attack);
            attacker.AttackManager.IsAttacking = true;
            GameMechanics.AttackEnemy(attacker, attacker.AttackManager, victim, isBackHit);
            // The victim's update takes null as its second argument; the assertions after Hit only
            // see the hit once this update has applied it.
            GameCharacter.UpdateCharacter(victim, null);
        }

        [Fact]
        public void LightHit_LowersHpAndGpByItsPower_AndStaggersWithoutKnockDown()
        {
            Character attacker = MakeFighter(StatSet.Felix);
            Character victim = MakeFighter(StatSet.Felix);
            // The victim stands 100 to the right of the attacker at the origin, so a push away
            // from the attacker shows up as a positive Velocity.X.
            victim.Position = new Vector3(100, 0, 0);
            float hp = victim.Status.Hp, gp = victim.Status.Gp;
            Attack hook = attacker.AttackSet[(int)AttackID.LightHook];
            // The expected loss is AttackPower × the hook's Power × MasterAttackPower; the same
            // amount comes off both Hp and Gp and is logged as damage given.
            float power = attacker.Status.AttackPower * hook.Power * GameMechanics.MasterAttackPower;

            Hit(attacker, AttackID.LightHook, victim, false);

            Assert.Equal(hp - power, victim.Status.Hp, 3);
            Assert.Equal(gp - power, victim.Status.Gp, 3);
            Assert.False(victim.IsFainted);
            // A light hit staggers: the SlamDecay process runs while the victim stays standing.
            Assert.True(victim.IsProcessing(CharacterProcess.SlamDecay));
            Assert.True(victim.Velocity.X > 0f);
            Assert.Contains(victim, attacker.AttackManager.AttackedEnemies);
            Assert.True(attacker.AttackManager.IsAttackSuccessful);
            Assert.Equal(power, attacker.Log.TotalDamageGiven, 3);
        }

        [Fact]
        public void Hit_KnocksDown_OnHeavyType_OrWhenGpOrHpRunsOut()
        {
            Character attacker = MakeFighter(StatSet.Felix);

            Character heavyHit = MakeFighter(StatSet.Felix);
            // The spinning kick is a Strong attack, and that type alone knocks a full-health
            // victim down and launches it upward while leaving Hp above 0.
            Assert.Equal(DamageType.Strong, attacker.AttackSet[(int)AttackID.KickSpinning].DamageType);
            Hit(attacker, AttackID.KickSpinning, heavyHit, false);
            Assert.True(heavyHit.IsFainted);
            Assert.True(heavyHit.Status.Hp > 0f);
            Assert.True(heavyHit.Velocity.Y > 0f);

            Character noGp = MakeFighter(StatSet.Felix);
            // With only 1 Gp left, the test expects the light hook to run the guard out and knock
            // the victim down.
            noGp.Status.Gp = 1f;
            Hit(attacker, AttackID.LightHook, noGp, false);
            Assert.True(noGp.IsFainted);

            Character noHp = MakeFighter(StatSet.Felix);
            noHp.Status.Hp = 1f;
            Hit(attacker, AttackID.LightHook, noHp, false);
            Assert.True(noHp.IsFainted);
            // Hp stops at 0: from 1 Hp the hook leaves exactly 0, not 1 minus the power.
            Assert.Equal(0f, noHp.Status.Hp);
        }

        [Fact]
        public void BlockedHit_DoesNothing_ButAHitFromBehindGetsThrough()
        {
            Character attacker = MakeFighter(StatSet.Felix);
            Character victim = MakeFighter(StatSet.Felix);
            // Blocking needs both the Defend mode and the IsBlocking flag on the damage manager.
            victim.SetState(CharacterState.Normal, CharacterMode.Defend);
            victim.DamageManager.IsBlocking = true;
            float hp = victim.Status.Hp;

            Hit(attacker, AttackID.KickSpinning, victim, false);
            Assert.True(victim.DamageManager.WasLastAttackBlocked);
            Assert.Equal(hp, victim.Status.Hp);
            Assert.False(victim.IsFainted);

            // The same kick with isBackHit true goes through the block.
            Hit(attacker, AttackID.KickSpinning, victim, true);
            Assert.True(victim.Status.Hp < hp);
            Assert.True(victim.IsFainted);
        }

        [Fact]
        public void Throw_LaunchesTheHeld_AndItsLandingCostsThreeTimesTheThrowersPower()
        {
            Character thrower = MakeFighter(StatSet.Felix);
            Character thrown = MakeFighter(StatSet.Felix);

            // Nothing held: nothing happens.
            GameMechanics.ThrowObject(null, Direct.Right, new Vector3(60f, 12f, 0f));

            thrower.PickUp(thrown);
            // The throw vector (60, 12, 0) becomes an upward speed of 12 and a horizontal speed of
            // 60 across X and Z, with X positive for Direct.Right.
            GameMechanics.ThrowObject(thrower.HoldingObject, Direct.Right, new Vector3(60f, 12f, 0f));
            Assert.Null(thrower.HoldingObject);
            Assert.Null(thrown.Holder);
            Assert.True(thrown.IsThrown);
            Assert.True(thrown.IsProcessing(CharacterProcess.Thrown));
            Assert.Equal(12f, thrown.Velocity.Y, 3);
            Assert.Equal(60f, new Vector2(thrown.Velocity.X, thrown.Velocity.Z).Length(), 3);
            Assert.True(thrown.Velocity.X > 0f);

            float hp = thrown.Status.Hp;
            // A landing speed of -10, which costs nothing on a plain fall, still costs a thrown
            // character 3 × the thrower's AttackPower and ends its thrown state.
            GameCharacter.UpdateHitGround(thrown, -10f);
            Assert.Equal(hp - thrower.Status.AttackPower * 3f, thrown.Status.Hp, 3);
            Assert.False(thrown.IsThrown);
        }

        [Fact]
        public void HardLanding_CostsFallDamageAndKnocksDown_AndASoftOneDoesNot()
        {
            // The game clock is fixed at 100000 for the test; the finally block turns manual time
            // off again so other tests run on real time.
            Data.IsManualTimeEnabled = true;
            Data.ManualTime = 100000;
            try
            {
                Character ent = MakeFighter(StatSet.Felix);
                float hp = ent.Status.Hp;

                // A landing at -20 is soft and costs nothing; at -60 it is hard.
                GameCharacter.UpdateHitGround(ent, -20f);
                Assert.Equal(hp, ent.Status.Hp);
                Assert.False(ent.IsFainted);

                // Outside Epic mode a hard landing costs a flat 60.
                GameCharacter.UpdateHitGround(ent, -60f);
                Assert.Equal(hp - 60f, ent.Status.Hp);
                Assert.True(ent.IsFainted);
            }
            finally
            {
                Data.IsManualTimeEnabled = false;
            }
        }

        [Fact]
        public void ScriptedHpOnlyBlow_TakesNothingFromSpAtZeroHp_WhateverTheLastHitWas()
        {
            // Haggard's assault punch as its event instruction carries it, after an ordinary hit.
            Character ent = MakeFighter(StatSet.Felix);
            ent.Status.Hp = 0f;
            // Hp at 0 and SubtractionType Damage are the state an ordinary hit leaves behind.
            ent.DamageManager.SubtractionType = SubtractionType.Damage;
            float sp = ent.Status.Sp;
            var punch = new EventInstruction(0, 200);
            punch.DamagePack = new DamagePack(null, DamageType.Attack, SubtractionType.HPOnly, 10f);

            GameEvents.ActivateDamageFall(ent, punch);

            // The HPOnly blow leaves Sp untouched and replaces the damage manager's subtraction
            // type with its own.
            Assert.Equal(sp, ent.Status.Sp);
            Assert.Equal(SubtractionType.HPOnly, ent.DamageManager.SubtractionType);
        }

        [Fact]
        public void RouteToAnotherNode_CountsTheDistanceTravelledToTheTarget()
        {
            // Three nodes 100 apart in a row, each a short line across the way.
            var nodes = new PathNode[3];
            // The nodes sit at x = 0, 100 and 200, each a line from z = -10 to z = 10, and are
            // linked in both directions.
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i] = new PathNode { Index = i };
                nodes[i].AddLine(new Line(new Vector3(i * 100, 0, -10), new Vector3(i * 100, 0, 10)));
                if (i > 0)
                {
                    nodes[i - 1].AddConnection(nodes[i], 0);
                    nodes[i].AddConnection(nodes[i - 1], 0);
                }
            }
            List<Pathway> route = null;

            // The route starts null and is filled through the ref argument, from the origin on
            // node 0 to (200, 0, 0) on node 2.
            GameIntelligence.GetTargetPath(ref route, Vector3.Zero, nodes[0], new Vector3(200, 0, 0), nodes[2]);

            // The route lists the nodes after the start, node 1 then node 2; the last entry's
            // MoveDistance is the whole 200 from the origin to the target.
            Assert.Equal(new[] { nodes[1], nodes[2] }, route.ConvertAll(p => p.Node));
            Assert.Equal(200, route[1].MoveDistance);
        }

        [Fact]
        public void MinionPressingY_TakesTheFirstFreeVisibleBot_ThenTheNextOne()
        {
            var scene = new Scene();
            Character hero = MakeFighter(StatSet.Felix);
            hero.Scene = scene;
            scene.Characters.Add(hero);
            // Each of the three bots is visible, activated and has ControlType.Null, so any of
            // them can be taken.
            for (int i = 0; i < 3; i++)
            {
                Character bot = MakeFighter(StatSet.Felix);
                bot.InFrustum = true;
                bot.BotInfo.IsActivated = true;
                bot.ControlType = ControlType.Null;
                scene.Characters.Add(bot);
            }
            // The shared player list is cleared first so only the hero counts as a player; the
            // finally block empties it again.
            GameManager.Players.Clear();
            GameManager.Players.Add(new Player(hero, PlayerIndex.One));
            try
            {
                // As GameManager.AddPlayer parks a player who joins mid-game.
                var minion = new Player(GameManager.VoidCharacter, PlayerIndex.Two);
                GameSession.Adventure.SetMinion(minion);
                // The first call takes Characters[1], the first bot after the hero.
                Assert.Same(scene.Characters[1], minion.Character);

                // The second call moves the minion on to Characters[2] and hands the first bot
                // back to ControlType.Null.
                GameSession.Adventure.SetMinion(minion);
                Assert.Same(scene.Characters[2], minion.Character);
                Assert.Equal(ControlType.Null, scene.Characters[1].ControlType);
            }
            finally
            {
                GameManager.Players.Clear();
            }
        }

        [Fact]
        public void RingOut_CostsFallDamageOnce_AndReturnsThePlayerToItsFooting()
        {
            Data.IsManualTimeEnabled = true;
            Data.ManualTime = 100000;
            try
            {
                var scene = new Scene();
                Character ent = MakeFighter(StatSet.Felix);
                scene.Characters.Add(ent);
                GameManager.Players.Clear();
                GameManager.Players.Add(new Player(ent, PlayerIndex.One));
                var floor = new LevelPolygon(3);
                // The point (5, 0, 0) on this three-sided floor is where the ring-out later puts
                // the player back.
                ent.CollidePack.SetLastStandingPosition(floor, new Vector3(5, 0, 0));
                float hp = ent.Status.Hp;

                // At 999 below the level's Bound.Y nothing happens; the ring-out line lies between
                // this and the 1001 used next.
                ent.Position = new Vector3(0, scene.Level.Bound.Y - 999f, 0);
                GameLogic.UpdateGameState(scene, false, true);
                Assert.Equal(hp, ent.Status.Hp);

                ent.Position = new Vector3(0, scene.Level.Bound.Y - 1001f, 0);
                GameLogic.UpdateGameState(scene, false, true);
                // A second update while still below the line costs no more: the fall damage is
                // taken once.
                GameLogic.UpdateGameState(scene, false, true);
                Assert.Equal(hp - GameLogic.FallDamage, ent.Status.Hp);
                Assert.False(ent.IsDead);

                // Moving the manual clock on by 1001 lets the ring-out finish: the player is back
                // at its footing with no event tickets and is no longer disabled.
                Data.ManualTime += 1001;
                GameLogic.UpdateGameState(scene, false, true);
                Assert.Equal(new Vector3(5, 0, 0), ent.Position);
                Assert.Empty(ent.EventTickets);
                Assert.False(ent.IsDisabled);
            }
            finally
            {
                Data.IsManualTimeEnabled = false;
                GameManager.Players.Clear();
            }
        }
    }
}
