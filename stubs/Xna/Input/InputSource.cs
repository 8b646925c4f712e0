// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Input): where the keyboard and pad states come from. Not an XNA type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Feeds Keyboard and GamePad, one state per game frame, started on first use. When standard
    /// input is a terminal, each key typed is held for a few frames. When it is redirected, it is
    /// an input script, one step a line:
    /// <c>n</c> waits n frames with nothing held;
    /// <c>Key[+Key...] [n]</c> holds those keys n frames (default 2), then releases them for one
    /// frame, so that the same keys on the next line are a new press; keys that the next line
    /// holds among others stay held through that frame.
    /// Keys are XNA <see cref="Keys"/> names; pad controls are named <c>Pad1.A</c>,
    /// <c>Pad2.Start</c>, <c>Pad1.LeftTrigger</c>, <c>Pad1.DPadUp</c>, <c>Pad1.Left</c> (left
    /// stick direction), <c>Pad1.RightStickUp</c>. <c>#</c> starts a comment; blank lines are
    /// skipped. When the script ends the game exits, as if Exit() had been called.
    /// </summary>
    internal static class InputSource
    {
        /// <summary>Frames a typed key stays held; longer than the terminal's key repeat gap.</summary>
        private const int TypedHoldFrames = 8;

        /// <summary>Frames a script step holds its keys when the line gives no count.</summary>
        private const int DefaultHoldFrames = 2;

        /// <summary>The pad control names a script may use, after "PadN.".</summary>
        private static readonly string[] PadControls =
        {
            "A", "B", "X", "Y", "Start", "Back", "LeftShoulder", "RightShoulder", "LeftTrigger", "RightTrigger",
            "DPadUp", "DPadDown", "DPadLeft", "DPadRight", "Left", "Right", "Up", "Down",
            "RightStickLeft", "RightStickRight", "RightStickUp", "RightStickDown",
        };

        private static readonly object sync = new object();
        private static readonly bool isScripted = Console.IsInputRedirected;

        // This frame's state.
        private static Keys[] heldKeys = new Keys[0];
        private static readonly GamePadState[] padStates = new GamePadState[4];
        private static readonly bool[] padConnected = new bool[4];

        // Terminal: frames left for each typed key.
        private static readonly Dictionary<Keys, int> typedKeys = new Dictionary<Keys, int>();

        // Script: lines read so far, the steps parsed from them, and the step being played.
        private static readonly Queue<string> scriptLines = new Queue<string>();
        private static bool isScriptRead;
        private static int scriptLineNumber;
        private static readonly Queue<ScriptStep> steps = new Queue<ScriptStep>();
        private static ScriptStep step = new ScriptStep(new Keys[0], new HashSet<string>[4], 0);
        private static int stepFramesLeft;

        private sealed class ScriptStep
        {
            public readonly Keys[] Keys;
            public readonly HashSet<string>[] Pads;
            public readonly int Frames;

            public ScriptStep(Keys[] keys, HashSet<string>[] pads, int frames)
            {
                Keys = keys;
                Pads = pads;
                Frames = frames;
            }

            /// <summary>
            /// The frame between this step and the next: what both hold stays held, unless the next
            /// holds exactly the same, which is then a new press.
            /// </summary>
            public ScriptStep Between(ScriptStep next)
            {
                HashSet<string>[] pads = new HashSet<string>[4];
                bool same = new HashSet<Keys>(Keys).SetEquals(next.Keys);
                for (int i = 0; i < 4; i++)
                {
                    pads[i] = new HashSet<string>(Pads[i] ?? new HashSet<string>());
                    same &= pads[i].SetEquals(next.Pads[i] ?? new HashSet<string>());
                    pads[i].IntersectWith(next.Pads[i] ?? new HashSet<string>());
                }
                if (same)
                {
                    return new ScriptStep(new Keys[0], new HashSet<string>[4], 1);
                }
                return new ScriptStep(Array.FindAll(Keys, k => Array.IndexOf(next.Keys, k) >= 0), pads, 1);
            }
        }

        static InputSource()
        {
            Thread reader = new Thread(isScripted ? (ThreadStart)ReadScript : ReadTypedKeys);
            reader.IsBackground = true;
            reader.Name = "Input";
            reader.Start();
            Game.FrameStarting += NextFrame;
        }

        /// <summary>The keys held in the current frame.</summary>
        internal static Keys[] GetHeldKeys()
        {
            lock (sync)
            {
                return heldKeys;
            }
        }

        /// <summary>The pad's state in the current frame.</summary>
        internal static GamePadState GetPadState(int pad)
        {
            lock (sync)
            {
                return padStates[pad];
            }
        }

        /// <summary>True once a control of the pad has been pressed.</summary>
        internal static bool IsPadConnected(int pad)
        {
            lock (sync)
            {
                return padConnected[pad];
            }
        }

        /// <summary>Moves to the next frame's state; runs once per Update tick.</summary>
        private static void NextFrame()
        {
            lock (sync)
            {
                if (isScripted)
                {
                    NextScriptFrame();
                }
                else
                {
                    NextTypedFrame();
                }
            }
        }

        private static void NextTypedFrame()
        {
            List<Keys> held = new List<Keys>(typedKeys.Keys);
            heldKeys = held.ToArray();
            foreach (Keys key in held)
            {
                if (--typedKeys[key] <= 0)
                {
                    typedKeys.Remove(key);
                }
            }
            SetPads(new HashSet<string>[4]);
        }

        private static void NextScriptFrame()
        {
            while (stepFramesLeft == 0)
            {
                while (steps.Count == 0 && scriptLines.Count > 0)
                {
                    ParseLine(scriptLines.Dequeue());
                }
                if (steps.Count == 0)
                {
                    // Nothing to play: wait for more lines, or end the game when there are none.
                    heldKeys = new Keys[0];
                    SetPads(new HashSet<string>[4]);
                    if (isScriptRead)
                    {
                        Game.ExitRequested = true;
                    }
                    return;
                }
                step = steps.Dequeue();
                stepFramesLeft = step.Frames;
            }
            stepFramesLeft--;
            heldKeys = step.Keys;
            SetPads(step.Pads);
        }

        /// <summary>The last step parsed when it holds keys, for the frame between it and the next.</summary>
        private static ScriptStep lastHold;

        private static void ParseLine(string line)
        {
            scriptLineNumber++;
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            int frames;
            if (words.Length == 1 && int.TryParse(words[0], NumberStyles.None, CultureInfo.InvariantCulture, out frames))
            {
                ScriptStep wait = new ScriptStep(new Keys[0], new HashSet<string>[4], frames);
                if (lastHold != null)
                {
                    steps.Enqueue(lastHold.Between(wait));
                }
                lastHold = null;
                steps.Enqueue(wait);
                return;
            }
            frames = DefaultHoldFrames;
            if (words.Length > 2 || (words.Length == 2 && !int.TryParse(words[1], NumberStyles.None, CultureInfo.InvariantCulture, out frames)))
            {
                throw new FormatException("Input script line " + scriptLineNumber + ": expected '<n>' or '<Key>[+<Key>...] [n]', got '" + line.Trim() + "'.");
            }
            List<Keys> keys = new List<Keys>();
            HashSet<string>[] pads = new HashSet<string>[4];
            foreach (string name in words[0].Split('+'))
            {
                Keys key;
                if (name.Length > 5 && name.StartsWith("Pad", StringComparison.OrdinalIgnoreCase) && name[3] >= '1' && name[3] <= '4' && name[4] == '.')
                {
                    string control = Array.Find(PadControls, c => string.Equals(c, name.Substring(5), StringComparison.OrdinalIgnoreCase));
                    if (control == null)
                    {
                        throw new FormatException("Input script line " + scriptLineNumber + ": unknown pad control '" + name + "'.");
                    }
                    int pad = name[3] - '1';
                    if (pads[pad] == null)
                    {
                        pads[pad] = new HashSet<string>();
                    }
                    pads[pad].Add(control);
                }
                else if (!char.IsDigit(name[0]) && Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(Keys), key))
                {
                    keys.Add(key);
                }
                else
                {
                    throw new FormatException("Input script line " + scriptLineNumber + ": unknown key '" + name + "'.");
                }
            }
            ScriptStep hold = new ScriptStep(keys.ToArray(), pads, frames);
            if (lastHold != null)
            {
                steps.Enqueue(lastHold.Between(hold));
            }
            lastHold = hold;
            steps.Enqueue(hold);
        }

        private static void SetPads(HashSet<string>[] pads)
        {
            for (int i = 0; i < 4; i++)
            {
                HashSet<string> c = pads[i];
                if (c != null && c.Count > 0)
                {
                    padConnected[i] = true;
                }
                if (!padConnected[i])
                {
                    padStates[i] = default(GamePadState);
                    continue;
                }
                if (c == null)
                {
                    c = new HashSet<string>();
                }
                GamePadButtons buttons = new GamePadButtons
                {
                    A = State(c, "A"),
                    B = State(c, "B"),
                    X = State(c, "X"),
                    Y = State(c, "Y"),
                    Start = State(c, "Start"),
                    Back = State(c, "Back"),
                    LeftShoulder = State(c, "LeftShoulder"),
                    RightShoulder = State(c, "RightShoulder"),
                };
                GamePadDPad dPad = new GamePadDPad
                {
                    Up = State(c, "DPadUp"),
                    Down = State(c, "DPadDown"),
                    Left = State(c, "DPadLeft"),
                    Right = State(c, "DPadRight"),
                };
                GamePadThumbSticks sticks = new GamePadThumbSticks
                {
                    Left = Stick(c, "Left", "Right", "Up", "Down"),
                    Right = Stick(c, "RightStickLeft", "RightStickRight", "RightStickUp", "RightStickDown"),
                };
                GamePadTriggers triggers = new GamePadTriggers
                {
                    Left = c.Contains("LeftTrigger") ? 1f : 0f,
                    Right = c.Contains("RightTrigger") ? 1f : 0f,
                };
                padStates[i] = new GamePadState(true, buttons, dPad, sticks, triggers);
            }
        }

        private static ButtonState State(HashSet<string> controls, string name)
        {
            return controls.Contains(name) ? ButtonState.Pressed : ButtonState.Released;
        }

        private static Vector2 Stick(HashSet<string> controls, string left, string right, string up, string down)
        {
            float x = (controls.Contains(right) ? 1f : 0f) - (controls.Contains(left) ? 1f : 0f);
            float y = (controls.Contains(up) ? 1f : 0f) - (controls.Contains(down) ? 1f : 0f);
            return new Vector2(x, y);
        }

        /// <summary>Script mode: reads standard input line by line until it ends.</summary>
        private static void ReadScript()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lock (sync)
                {
                    scriptLines.Enqueue(line);
                }
            }
            lock (sync)
            {
                isScriptRead = true;
            }
        }

        /// <summary>
        /// Terminal mode: each key typed is held for a few frames. Shift, Alt and Control typed
        /// with it hold LeftShift, LeftAlt and LeftControl.
        /// </summary>
        private static void ReadTypedKeys()
        {
            try
            {
                while (true)
                {
                    ConsoleKeyInfo info = Console.ReadKey(true);
                    lock (sync)
                    {
                        Keys key = (Keys)(int)info.Key;
                        if (Enum.IsDefined(typeof(Keys), key))
                        {
                            typedKeys[key] = TypedHoldFrames;
                        }
                        if ((info.Modifiers & ConsoleModifiers.Shift) != 0)
                        {
                            typedKeys[Keys.LeftShift] = TypedHoldFrames;
                        }
                        if ((info.Modifiers & ConsoleModifiers.Alt) != 0)
                        {
                            typedKeys[Keys.LeftAlt] = TypedHoldFrames;
                        }
                        if ((info.Modifiers & ConsoleModifiers.Control) != 0)
                        {
                            typedKeys[Keys.LeftControl] = TypedHoldFrames;
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // No console to read keys from: nothing is typed.
            }
        }
    }
}
