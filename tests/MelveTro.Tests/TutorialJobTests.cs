using System.Linq;
using Xunit;

namespace MelveTro.Tests
{
    /// <summary>
    /// The Tutorial and Minion mode, through the game as users start them.
    /// </summary>
    public class TutorialJobTests
    {
        [Fact]
        public void TutorialLessonACountsTheFirstStep()
        {
            // Main menu -> Tutorial, A through Wren's intro cinema, then light attacks (D = X).
            string script = "30\nDown 6\nDown 6\nSpace\n200\n"
                + string.Concat(Enumerable.Repeat("Space\n8\n", 60))
                + string.Concat(Enumerable.Repeat("D\n28\n", 3));
            GameRun run = GameRun.Start(script);

            Assert.True(run.Find("Training is vital in this blood borne oasis.") >= 0, run.Screen);
            int step = run.Find("Press the X to do an attack combo (0/9)");
            Assert.True(step > 0, run.Screen + run.Errors);
            Assert.True(run.Find("Press the X to do an attack combo (1/9)", step) > step, run.Screen + run.Errors);
        }

        [Fact]
        public void MinionAdventureLetsAnotherPadJoin()
        {
            // D on the highlighted Adventure toggles Minion mode; Y on pad 2 joins as a minion.
            GameRun run = GameRun.Start("30\nD\n20\nSpace\n400\nPad2.Y\n60\n", fullGame: true);

            Assert.True(run.Find("Minion Adventure") > 0, run.Screen);
            int title = run.Find("Press Y to Join as Minion");
            Assert.True(title > 0, run.Screen + run.Errors);
            Assert.True(run.Find("P2 has joined the Minions", title) > title, run.Screen + run.Errors);
        }
    }
}
