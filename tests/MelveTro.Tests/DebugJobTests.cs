using System.Threading.Tasks;
using Xunit;

namespace MelveTro.Tests
{
    /// <summary>
    /// Debug mode, through the full-game test program started with "debug", which
    /// sets Debug.IsDebugEnabled before the game's entry point runs.
    /// </summary>
    [Collection("Network")]
    public class DebugJobTests
    {
        /// <summary>From the debug scenario's first frames to the main menu with "Xbox Live" highlighted.</summary>
        const string ToXboxLive = "340\nEnter\n20\nDown\n10\nSpace\n20\nDown\n10\nSpace\n150\nDown\n10\nDown\n10\nDown\n10\n";

        [Fact]
        public void DebugScenarioHoldsItsCastAndF5SetsTheBackBufferTo800x600()
        {
            // The test program prints the first scene and the back buffer once the game has ended.
            GameRun run = GameRun.Start("30\nF1\n5\nF5\n30\n", fullGame: true, argument: "debug");

            Assert.Contains("Preliminary Tale | Into the Night", run.Lines[0]);
            string scene = run.Lines[run.Find("Scene Scene2: ")];
            Assert.True(scene.Contains("Felix") && scene.Contains("Wiley") && scene.EndsWith("; weapons: 5"), scene);
            Assert.Contains("Back buffer 800x600, viewport 800x600, full screen False", run.Screen);
            Assert.True(run.ExitCode == 0 && run.Errors == null, run.Errors);
        }

        [Fact]
        public async Task HoldingLOnXboxLiveFindsSystemLinkMatchesOnly()
        {
            // The host holds L and creates a match with a player limit of 5; a client holding L
            // lists it, a client without L (PlayerMatch) does not.
            string host = ToXboxLive + "LeftShift+Space 3\nLeftShift 30\n10\nUp\n10\nSpace\n30\nDown\n10\nDown\n10\nDown\n10\nRight\n10\nEnter\n500\n";
            Task<GameRun> hosting = Task.Run(() => GameRun.Start(host, fullGame: true, argument: "debug"));
            Task<GameRun> plainRun = Task.Run(() => GameRun.Start("240\n" + ToXboxLive + "Space 3\n90\n", fullGame: true, argument: "debug"));
            GameRun systemLink = GameRun.Start("240\n" + ToXboxLive + "LeftShift+Space 3\nLeftShift 30\n60\n", fullGame: true, argument: "debug");
            GameRun plain = await plainRun;

            Assert.True(systemLink.Find("BattleRoyal | Normal | 1/5 (8) | Waiting") > 0, systemLink.Screen);
            Assert.True(plain.Find("Online Lobby") > 0, plain.Screen);
            Assert.Equal(-1, plain.Find("1/5 (8)"));
            Assert.True((await hosting).Find("Online Character") > 0);
        }
    }
}
