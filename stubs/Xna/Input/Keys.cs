// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Input): the keyboard key names, written from the game's calls and the input script's needs.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Keyboard keys. The values are the Windows virtual-key codes, which are also the values of
    /// System.ConsoleKey for the same keys.
    /// </summary>
    public enum Keys
    {
        /// <summary>No key.</summary>
        None = 0,
        /// <summary>Backspace.</summary>
        Back = 8,
        /// <summary>Tab.</summary>
        Tab = 9,
        /// <summary>Enter.</summary>
        Enter = 13,
        /// <summary>Escape.</summary>
        Escape = 27,
        /// <summary>Space bar.</summary>
        Space = 32,
        /// <summary>Page Up.</summary>
        PageUp = 33,
        /// <summary>Page Down.</summary>
        PageDown = 34,
        /// <summary>End.</summary>
        End = 35,
        /// <summary>Home.</summary>
        Home = 36,
        /// <summary>Left arrow.</summary>
        Left = 37,
        /// <summary>Up arrow.</summary>
        Up = 38,
        /// <summary>Right arrow.</summary>
        Right = 39,
        /// <summary>Down arrow.</summary>
        Down = 40,
        /// <summary>Insert.</summary>
        Insert = 45,
        /// <summary>Delete.</summary>
        Delete = 46,
        /// <summary>Digit keys.</summary>
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        /// <summary>Letter keys.</summary>
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        /// <summary>Function keys.</summary>
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        /// <summary>Left Shift.</summary>
        LeftShift = 160,
        /// <summary>Right Shift.</summary>
        RightShift = 161,
        /// <summary>Left Control.</summary>
        LeftControl = 162,
        /// <summary>Right Control.</summary>
        RightControl = 163,
        /// <summary>Left Alt.</summary>
        LeftAlt = 164,
        /// <summary>Right Alt.</summary>
        RightAlt = 165,
    }
}
