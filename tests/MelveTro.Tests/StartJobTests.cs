using System.Diagnostics;
using System.IO;
using Xunit;

namespace MelveTro.Tests
{
    /// <summary>
    /// The main menu's jobs, through the game started as users start it (the trial).
    /// The highlighted entry is read from the description line under the menu.
    /// </summary>
    public class StartJobTests
    {
        const string Entries = "Trial Adventure | Trial Battle | Tutorial | Xbox Live | Unlock Full Game | Exit";

        [Fact]
        public void MainMenuShowsItsEntriesAndTheHighlightWraps()
        {
            GameRun run = GameRun.Start("30\nUp\n5\nDown\n5\nDown\n5\n");

            Assert.Contains(Entries, run.Lines[0]);
            Assert.Contains("A short tale presenting the Adventure Mode", run.Lines[0]);
            int exit = run.Find("Exit the Game");
            int adventure = run.Find("A short tale presenting the Adventure Mode", exit + 1);
            Assert.True(exit > 0 && adventure > exit, run.Screen);
            Assert.True(run.Find("Battle opponents in a variety of modes", adventure + 1) > adventure, run.Screen);
        }

        [Fact]
        public void ExitEndsTheGameAndTheNextStartReadsTheSavedSettings()
        {
            // Exit must end the game well before the script's 20 seconds do.
            Stopwatch watch = Stopwatch.StartNew();
            GameRun first = GameRun.Start("20\nUp\n5\nEnter\n1200\n");
            watch.Stop();
            Assert.Equal(0, first.ExitCode);
            Assert.True(watch.Elapsed.TotalSeconds < 15, watch.Elapsed.ToString());
            string file = Path.Combine(first.Folder, "Content", "Data", "Settings.dat");
            string saved = File.ReadAllText(file);
            Assert.Contains("<IsKeyboardLayoutEnabled>false</IsKeyboardLayoutEnabled>", saved);

            // With the keyboard layout switched on in the file, the next start labels A as Spc.
            File.WriteAllText(file, saved.Replace("<IsKeyboardLayoutEnabled>false", "<IsKeyboardLayoutEnabled>true"));
            GameRun second = GameRun.Start("5\n", folder: first.Folder);
            Assert.Contains(Entries + " | Spc | Select | D | Minion Mode", second.Lines[0]);
        }

        [Fact]
        public void TrialLockedEntriesShowTheFullVersionErrorAndContinueReturns()
        {
            // Xbox Live, Continue, then Adventure with minion mode toggled by D.
            GameRun run = GameRun.Start("20\nDown\n5\nDown\n5\nDown\n5\nEnter\n30\nSpace\n30\nD\n5\nEnter\n30\n");

            int online = run.Find("This requires the full version. | A | Continue");
            int back = run.Find(Entries, online + 1);
            int minion = run.Find("Minion Adventure", back + 1);
            Assert.True(online > 0 && back > online && minion > back, run.Screen);
            Assert.Contains("Multiplayer Adventure allowing players to join as enemies", run.Lines[minion]);
            Assert.True(run.Find("This requires the full version.", minion + 1) > minion, run.Screen);
        }

        [Fact]
        public void HoldingLeftControlAndLeftAltShowsTheFpsOverlay()
        {
            GameRun run = GameRun.Start("10\nLeftControl+LeftAlt 5\n10\n");

            int shown = run.Find("FPS: ");
            Assert.True(shown > 0, run.Screen);
            Assert.Contains("Ping: 0ms", run.Lines[shown]);
            Assert.DoesNotContain("FPS: ", run.Lines[shown + 1]);
        }
    }
}
