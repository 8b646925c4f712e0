using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Vulpine;
using Vulpine.Character;
using Vulpine.Entity;
using Vulpine.Graphics;
using Xunit;
using Character = Vulpine.Character.Character;

namespace MelveTro.Tests
{
    /// <summary>
    /// The rules that end a battle, run by the game's own GameSession.Battle.Update (its
    /// CheckMatchEnding): Survival ends at the last one (or team) standing, Battle Royal respawns
    /// and ends at time-out on the best score, Conquest ends when everyone serves one king.
    /// The match is entered as StartBattleMode leaves it: the rules in GameSettings.MatchRules,
    /// the fighters in Battle's private participants list and GameSession's private isTimed (the
    /// only state reached by reflection); the session is put mid-play by GameSession.StartDebugMode.
    /// The winner banner needs a device (screen width) and a font: both are made through the
    /// stand-in's public API and the engine's own Render.Device and TextFont.LoadFonts.
    /// </summary>
    [Collection("Network")]
    public class MatchRuleTests
    {
        static MatchRuleTests()
        {
            if (Render.Device == null)
            {
                var graphics = new GraphicsDeviceManager(new Game());
                graphics.ApplyChanges();
                Render.Device = graphics.GraphicsDevice;
            }
            if (TextFont.FelixFont == null)
            {
                TextFont.LoadFonts();
            }
        }

        /// <summary>
        /// Enters a match of the given rules with the given fighters, as StartBattleMode signs
        /// them up (PlayerID = entrant index; TeamID from the entrant, or the PlayerID in
        /// Conquest), with the clock running two minutes from now.
        /// </summary>
        static Character[] Enter(MatchMode mode, bool isTeamBattle, bool isTimed, params int[] teams)
        {
            var rules = new MatchRules();
            rules.Mode = mode;
            rules.IsTeamBattle = isTeamBattle;
            GameSettings.MatchRules = rules;

            typeof(GameSession).GetField("isTimed", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, isTimed);
            var participants = (SortedList<short, Character>)typeof(GameSession.Battle)
                .GetField("participants", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            participants.Clear();

            var fighters = new Character[teams.Length];
            for (int a = 0; a < teams.Length; a++)
            {
                rules.Entrants[a].TeamID = teams[a];
                fighters[a] = GameRuleTests.MakeFighter(StatSet.Felix);
                fighters[a].Name = "Fighter" + (a + 1);
                fighters[a].MatchInfo.PlayerID = a;
                fighters[a].MatchInfo.TeamID = mode == MatchMode.Conquest ? a : teams[a];
                participants.Add((short)a, fighters[a]);
            }

            GameManager.Players.Clear();
            GameManager.Players.Add(new Player(fighters[0], PlayerIndex.One));
            GameSession.StartDebugMode();
            GameSession.Battle.MatchEndTimeStamp = Data.GetTime() + 2 * 60 * 1000;
            return fighters;
        }

        /// <summary>
        /// The winner line under "- Winner -" when the match has ended, else null.
        /// </summary>
        static string Winner()
        {
            if (GameSession.State != SessionState.Ended)
            {
                return null;
            }
            List<string> lines = GamePresentation.TextItems.Select(t => t.Text.String).ToList();
            int at = lines.IndexOf("- Winner -");
            Assert.True(at >= 0);
            return lines[at + 1];
        }

        static void RunManualTime(System.Action test)
        {
            Data.IsManualTimeEnabled = true;
            Data.ManualTime = 1000000;
            try
            {
                test();
            }
            finally
            {
                Data.IsManualTimeEnabled = false;
                GameManager.Players.Clear();
            }
        }

        [Fact]
        public void Survival_EndsWithTheLastOneStanding_AndGoesOnWhileTwoStand()
        {
            RunManualTime(() =>
            {
                Character[] f = Enter(MatchMode.Survival, false, false, 0, 1, 0);

                f[0].IsDead = true;
                GameSession.Battle.Update();
                Assert.Equal(SessionState.MidSession, GameSession.State);

                f[2].IsDead = true;
                GameSession.Battle.Update();
                Assert.Equal("P2 - Fighter2", Winner());
                Assert.Same(f[1], GameCamera.CustomCameraTarget);
            });
        }

        [Fact]
        public void Survival_IsADraw_WhenNobodyIsLeft()
        {
            RunManualTime(() =>
            {
                Character[] f = Enter(MatchMode.Survival, false, false, 0, 1);
                f[0].IsDead = true;
                f[1].IsDead = true;
                GameSession.Battle.Update();
                Assert.Equal("Draw", Winner());
            });
        }

        [Fact]
        public void TeamSurvival_EndsWhenOneTeamIsLeft_NamedByTheTeam()
        {
            RunManualTime(() =>
            {
                Character[] f = Enter(MatchMode.Survival, true, false, 0, 1, 1);

                f[1].IsDead = true;
                GameSession.Battle.Update();
                Assert.Equal(SessionState.MidSession, GameSession.State);

                f[0].IsDead = true;
                GameSession.Battle.Update();
                Assert.Equal("Blue", Winner());
            });
        }

        [Fact]
        public void BattleRoyal_GoesOnWithOneLeft_AndAtTimeOutTheBestScoreWins_OrATieDraws()
        {
            RunManualTime(() =>
            {
                Character[] f = Enter(MatchMode.BattleRoyal, false, true, 0, 1);
                f[0].IsDead = true;
                f[1].Log.Knockouts = 1;
                GameSession.Battle.Update();
                Assert.Equal(SessionState.MidSession, GameSession.State);

                Data.ManualTime = GameSession.Battle.MatchEndTimeStamp;
                GameSession.Battle.Update();
                Assert.Equal("P2 - Fighter2", Winner());

                // Fighter1 fell once (score -1); Fighter2 scored one knock-out and fell twice.
                f = Enter(MatchMode.BattleRoyal, false, true, 0, 1);
                f[0].IsDead = true;
                f[1].Log.Knockouts = 1;
                f[1].Log.Falls = 2;
                Data.ManualTime = GameSession.Battle.MatchEndTimeStamp;
                GameSession.Battle.Update();
                Assert.Equal("Draw", Winner());
            });
        }

        [Fact]
        public void Conquest_EndsWhenAllServeOneKing_AndAtTimeOutTheLeadingKingWins()
        {
            RunManualTime(() =>
            {
                Character[] f = Enter(MatchMode.Conquest, true, false, 0, 1, 2);
                f[0].MatchInfo.TeamID = 1;
                GameSession.Battle.Update();
                Assert.Equal(SessionState.MidSession, GameSession.State);

                f[2].MatchInfo.TeamID = 1;
                GameSession.Battle.Update();
                Assert.Equal("P2 - Fighter2", Winner());

                f = Enter(MatchMode.Conquest, true, true, 0, 1, 2, 3);
                f[3].MatchInfo.TeamID = 2;
                Data.ManualTime = GameSession.Battle.MatchEndTimeStamp;
                GameSession.Battle.Update();
                Assert.Equal("P3 - Fighter3", Winner());
            });
        }
    }
}
