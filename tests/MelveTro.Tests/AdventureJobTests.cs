using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

namespace MelveTro.Tests
{
    /// <summary>
    /// The adventure jobs and the game-over menu, run from the main menu through the built game:
    /// the trial as users start it, the full game through FullGame.dll.
    /// </summary>
    public class AdventureJobTests
    {
        /// <summary>Main menu → "Adventure" (the first entry), the intro skipped with Start.</summary>
        const string SkipIntro = "60\nEnter\n100\nEnter\n";

        /// <summary>Rewrites one level of a run's own copy of the Content folder.</summary>
        static void EditLevel(string folder, string scene, Action<JsonNode> edit)
        {
            string path = Path.Combine(folder, "Content", "Levels", "ITN", scene + ".json");
            JsonNode level = JsonNode.Parse(File.ReadAllText(path));
            edit(level);
            File.WriteAllText(path, level.ToJsonString());
        }

        [Fact]
        public void Intro_ShowsFelixAndWileysLines_AReveals_AndAdvances_StartSkipsToScene1()
        {
            // Wiley walks in first (~270 frames) while Felix's line is typed out; A shows the
            // whole line at once, A again plays Wiley's, and Start skips the rest.
            GameRun run = GameRun.Start("60\nEnter\n380\nSpace\n20\nSpace\n20\nEnter\n200\n");

            int typing = run.Find("] Any | Felix");
            Assert.True(typing >= 0, run.Screen + run.Errors);
            int whole = run.Find("] Any Luck?  | Felix", typing);
            Assert.True(whole > typing && whole - typing < 4, run.Screen);
            int wiley = run.Find("| Wiley", whole);
            Assert.True(wiley > whole, run.Screen);
            int skipped = run.Find("Preliminary Tale | Into the Night", wiley);
            Assert.True(skipped > wiley, run.Screen);
            Assert.True(run.Find("'Fraid not.") < 0, run.Screen);
        }

        [Fact]
        public void TrialAdventure_ThroughTwoPortals_ReachesScene3_EndOfTrial_ThenMainMenu()
        {
            // Scene1's portal leads to Scene2, Scene2's to Scene3, where the trial ends. The
            // enemies on the way are taken out of this run's copy: their random attacks could
            // hold Felix back from the portals.
            string folder = GameRun.NewFolder();
            foreach (string scene in new[] { "Scene1", "Scene2" })
                EditLevel(folder, scene, level => level["CharacterPositions"] = new JsonArray());
            GameRun run = GameRun.Start(SkipIntro + "400\nRight 420\n100\nSpace\n400\n", folder: folder);

            int chapter = run.Find("Preliminary Tale | Into the Night");
            Assert.True(chapter >= 0, run.Screen + run.Errors);
            int end = run.Find("End of Trial.", chapter);
            Assert.True(end > chapter, run.Screen);
            Assert.True(run.Find("Trial Adventure", end) > end, run.Screen);
        }

        [Fact]
        public void Death_ShowsGameOver_RetryRestartsScene1_QuitReturnsToMainMenu()
        {
            // Scene1's spawn is put below its floor, so Felix falls out of the ring with no
            // footing to return to, and dies.
            string folder = GameRun.NewFolder();
            EditLevel(folder, "Scene1", level => level["SpawnPositions"][0]["Position"]["Y"] = -3000);
            GameRun run = GameRun.Start(SkipIntro + "300\nEnter\n300\nDown\n10\nEnter\n200\n", folder: folder);

            int over = run.Find("Retry | Quit");
            Assert.True(over >= 0, run.Screen + run.Errors);
            Assert.Contains("Start from the Beginning", run.Lines[over + 1]);
            int retried = run.Find("Preliminary Tale | Into the Night", over);
            Assert.True(retried > over, run.Screen);
            int again = run.Find("Quit to Main Menu", retried);
            Assert.True(again > retried, run.Screen);
            Assert.True(run.Find("Trial Adventure", again) > again, run.Screen);
        }

        /// <summary>
        /// A game folder whose Scene1 portal is next to the spawn and leads to SceneX, where
        /// Haggard is placed below the floor, so he falls out of the ring (beaten) once the boss
        /// intro has played.
        /// </summary>
        static string BossFolder()
        {
            string folder = GameRun.NewFolder();
            EditLevel(folder, "Scene1", level =>
            {
                level["Portals"][0]["Bound"]["left"] = -900;
                level["Portals"][0]["Bound"]["right"] = -700;
                level["Portals"][0]["Destination"] = "ITN/SceneX";
            });
            EditLevel(folder, "SceneX", level => level["CharacterPositions"][0]["Position"]["Y"] = -3000);
            return folder;
        }

        [Fact]
        public void FullAdventure_SceneXBoss_HasItsTitle_AndBeatingHaggard_PlaysTheEnding_ThenMainMenu()
        {
            // The boss folder: a short way to SceneX, Haggard beaten by a fall.
            string folder = BossFolder();
            string script = SkipIntro + "400\nRight 60\n1400\n";
            for (int i = 0; i < 280; i++)
                script += "4\nSpace\n";
            GameRun run = GameRun.Start(script + "100\n", fullGame: true, folder: folder);

            int title = run.Find("] Haggard");
            Assert.True(title >= 0, run.Screen + run.Errors);
            int ending = run.Find("WHO ARE YOU!", title);
            Assert.True(ending > title, run.Screen);
            Assert.True(run.Find("Busy day tomorrow.", ending) > ending, run.Screen);
            Assert.True(run.Find("Adventure | Battle", ending) > ending, run.Screen);
        }

        [Fact]
        public void MinionAdventure_BeatingHaggard_ShowsP1IsTheWinner_OnTheGameOverMenu()
        {
            // As the boss test, with Minion mode on (D on Adventure) and pad 2 joined: the win
            // ends on the game-over menu instead of the ending cinema.
            string folder = BossFolder();
            GameRun run = GameRun.Start("60\nD\n20\nEnter\n100\nEnter\n200\nPad2.Y\n200\nRight 60\n1600\n", fullGame: true, folder: folder);

            int joined = run.Find("P2 has joined the Minions");
            Assert.True(joined >= 0, run.Screen + run.Errors);
            int winner = run.Find("Retry | Quit | A | Select | P1 is the Winner", run.Find("] Haggard", joined));
            Assert.True(winner > joined, run.Screen);
            Assert.True(run.Find("WHO ARE YOU!") < 0, run.Screen);
        }
    }
}
