// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Input): Keyboard and KeyboardState, written from the game's calls.
using System;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// The keyboard, read from the stand-in's input source (typed keys or an input script).
    /// </summary>
    public static class Keyboard
    {
        /// <summary>
        /// The keys held in the current frame. Callable before the game exists.
        /// </summary>
        public static KeyboardState GetState()
        {
            return new KeyboardState(InputSource.GetHeldKeys());
        }
    }

    /// <summary>
    /// The keys held at one moment.
    /// </summary>
    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        /// <summary>Creates a state with the given keys held.</summary>
        public KeyboardState(params Keys[] keys)
        {
            pressed = keys;
        }

        /// <summary>True when the key is held.</summary>
        public bool IsKeyDown(Keys key)
        {
            return pressed != null && Array.IndexOf(pressed, key) >= 0;
        }

        /// <summary>True when the key is not held.</summary>
        public bool IsKeyUp(Keys key)
        {
            return !IsKeyDown(key);
        }

        /// <summary>The keys held.</summary>
        public Keys[] GetPressedKeys()
        {
            return pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
        }
    }
}
