using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MelveTro.Tests
{
    /// <summary>
    /// Starts the built game as its own process with an input script on standard input and keeps
    /// the screen lines it prints. Each run gets a copy of the game's folder, so the settings file
    /// it writes is its own.
    /// </summary>
    public class GameRun
    {
        public List<string> Lines = new List<string>();
        public string Errors;
        public int ExitCode;
        public string Folder;

        /// <summary>The screen lines as one text.</summary>
        public string Screen { get { return string.Join("\n", Lines); } }

        /// <summary>A folder holding the built game and its Content, copied from the tests' own output.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "melvetro-" + Guid.NewGuid().ToString("N"));
            string from = AppContext.BaseDirectory;
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(from, file);
                if (!relative.StartsWith("Content") && !relative.EndsWith(".dll") && !relative.EndsWith(".json"))
                    continue;
                string target = Path.Combine(folder, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return folder;
        }

        /// <summary>
        /// Runs the game (the trial, as users start it) or the full-game test program, to the end
        /// of the script.
        /// </summary>
        public static GameRun Start(string script, bool fullGame = false, string folder = null, string argument = "", int seconds = 300)
        {
            GameRun run = new GameRun { Folder = folder ?? NewFolder() };
            ProcessStartInfo info = new ProcessStartInfo("dotnet", Path.Combine(run.Folder, fullGame ? "FullGame.dll" : "MelveTro.dll") + " " + argument)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = run.Folder,
            };
            using (Process process = Process.Start(info))
            {
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) run.Errors += e.Data + "\n"; };
                process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (run.Lines) run.Lines.Add(e.Data); };
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                process.StandardInput.Write(script.Replace("\r", ""));
                process.StandardInput.Close();
                bool ended = process.WaitForExit(seconds * 1000);
                if (!ended)
                    process.Kill(true);
                process.WaitForExit();
                run.ExitCode = ended ? process.ExitCode : -1;
            }
            return run;
        }

        /// <summary>The index of the first screen line holding the text, or -1.</summary>
        public int Find(string text, int from = 0)
        {
            for (int i = from; i < Lines.Count; i++)
                if (Lines[i].Contains(text))
                    return i;
            return -1;
        }
    }
}
