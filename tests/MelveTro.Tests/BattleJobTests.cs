using Xunit;

namespace MelveTro.Tests
{
    /// <summary>
    /// The local battle jobs, run from the main menu through the built game: the trial as users
    /// start it, the full options through FullGame.dll.
    /// </summary>
    public class BattleJobTests
    {
        /// <summary>Main menu → Battle → the Match row.</summary>
        const string ToBattleMenu = "60\nDown\n10\nEnter\n40\n";

        /// <summary>From the Match row: Difficulty, then P1 and right to P3 and P4, each disabled.</summary>
        const string DisableP3P4 = "Down\n6\nDown\n6\nRight\n6\nRight\n6\nD\n6\nRight\n6\nD\n6\n";

        /// <summary>From P4: down to P8, then left, disabling P8 to P5 (the full game enables them).</summary>
        const string DisableP5P8 = "Down\n6\nD\n6\nLeft\n6\nD\n6\nLeft\n6\nD\n6\nLeft\n6\nD\n6\n";

        /// <summary>Start on "Press Start to Begin", then the first level entry (Random in the full game), then the fight.</summary>
        const string StartMatch = "Enter\n60\nEnter\n60\nEnter\n";

        [Fact]
        public void TrialBattle_FromMainMenu_RunsTheClockToTheWinner_ThenAwards_AndContinueReturnsToBattleMenu()
        {
            // Trial: Battle Royal only, Felix/Wiley, P1-P4, Alpine Forest. P1 and one CPU fighter;
            // the match is timed (2:00) and ends by the clock.
            GameRun run = GameRun.Start(ToBattleMenu + DisableP3P4 + StartMatch + "7750\nSpace\n60\n", seconds: 240);

            int menu = run.Find("Trial Battle");
            Assert.True(menu >= 0, run.Screen + run.Errors);
            Assert.Contains("Rules may change from Trial Limitations", run.Lines[run.Find("< Battle Royal >")]);
            int levels = run.Find("Level Select");
            Assert.Contains("Alpine Forest | Night Forest", run.Lines[levels]);
            Assert.DoesNotContain("Random", run.Lines[levels]);
            Assert.True(run.Find("- Battle Royal -", levels) > levels);
            int fight = run.Find("FIGHT!", levels);
            Assert.True(run.Find("2:00", fight) > fight, run.Screen);
            int clockOut = run.Find("0:00", fight);
            int winner = run.Find("- Winner -", fight);
            Assert.True(winner > clockOut && clockOut > fight, run.Screen);
            int awards = run.Find("Knockouts", winner);
            Assert.True(awards > winner, run.Screen);
            Assert.Contains("Damage Received", run.Lines[awards]);
            Assert.Contains("Continue", run.Lines[awards]);
            Assert.True(run.Find("Trial Battle", awards) > awards, run.Screen);
        }

        /// <summary>From P4: down to P8, then left, disabling P8 to P6 (P5 stays a CPU fighter).</summary>
        const string DisableP6P8 = "Down\n6\nD\n6\nLeft\n6\nD\n6\nLeft\n6\nD\n6\n";

        /// <summary>
        /// From P5: P2 edited (LT) from Blue to Red, up to the Match row, Team Survival with both
        /// on Red, Start (not ready), then back to Survival.
        /// </summary>
        const string OneTeamThenSurvival = "Up\n6\nRight\n6\nA\n6\nA\n6\nA\n6\nUp\n6\nUp\n6\nD\n6\nEnter\n60\nD\n6\n";

        [Fact]
        public void FullSurvival_ThroughTheTestProgram_FightsUntimed_AndPauseQuitYesReturnsToMainMenu()
        {
            // Full game: Survival is the first match type; P1 and a Hard CPU fighter on a random
            // level, then Pause → Quit → Yes. A Team Survival with both on one team is not ready.
            string difficultyHard = "Down\n6\nRight\n6\nUp\n6\n";
            string pauseQuitYes = "300\nEnter\n30\nDown\n6\nSpace\n30\nDown\n6\nSpace\n240\n";
            GameRun run = GameRun.Start(ToBattleMenu + difficultyHard + DisableP3P4 + DisableP5P8 + OneTeamThenSurvival + StartMatch + pauseQuitYes, fullGame: true);

            int menu = run.Find("< Hard >");
            Assert.True(menu >= 0, run.Screen + run.Errors);
            Assert.Contains("< Survival >", run.Lines[menu]);
            int survivalAgain = run.Find("< Survival >", run.Find("< Team Survival >"));
            Assert.DoesNotContain("Match is ready to Start", run.Lines[survivalAgain - 1]);
            Assert.True(run.Find("Level Select") > survivalAgain, run.Screen);
            Assert.Contains("Random", run.Lines[run.Find("Level Select")]);
            int banner = run.Find("- Survival -");
            Assert.Contains("Last One Standing Wins", run.Lines[banner]);
            int fight = run.Find("FIGHT!", banner);
            Assert.True(fight > banner, run.Screen);
            Assert.True(run.Find("2:00", fight) < 0, run.Screen);
            int pause = run.Find("-Pause-", fight);
            Assert.True(pause > fight, run.Screen);
            Assert.Contains("Resume | Quit", run.Lines[pause]);
            int sure = run.Find("Are you sure you want to quit?", pause);
            Assert.True(sure > pause, run.Screen);
            Assert.True(run.Find("Adventure | Battle | Tutorial", sure) > sure, run.Screen);
        }

        [Fact]
        public void FullConquest_ThroughTheTestProgram_StartsWithEveryFighterAKing()
        {
            // Full game: Match row right twice (Survival → Battle Royal → Conquest); P1 and two
            // CPU fighters (P2, P5), each its own king. How a Conquest ends is in MatchRuleTests:
            // knock-outs come too seldom for a run of fixed length.
            string conquest = "Right\n6\nRight\n6\n";
            GameRun run = GameRun.Start(ToBattleMenu + conquest + DisableP3P4 + DisableP6P8 + StartMatch + "480\n", fullGame: true);

            int menu = run.Find("< Conquest >");
            Assert.True(menu >= 0, run.Screen + run.Errors);
            int fight = run.Find("FIGHT!", run.Find("- Conquest -", menu));
            Assert.True(fight > menu, run.Screen);
            Assert.Contains("* P1 * | * C2 * | * C5 *", run.Lines[fight]);
        }
    }
}
