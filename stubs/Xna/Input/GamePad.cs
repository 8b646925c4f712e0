// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Input): GamePad and its state types, written from the game's calls.
namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Four game pads, read from the stand-in's input source. A pad counts as connected once one
    /// of its controls has been pressed.
    /// </summary>
    public static class GamePad
    {
        /// <summary>The pad's state in the current frame.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            return InputSource.GetPadState((int)playerIndex);
        }

        /// <summary>
        /// The pad's state in the current frame. Script sticks are at full deflection or centred,
        /// so the dead zone leaves them as they are.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZoneMode)
        {
            return InputSource.GetPadState((int)playerIndex);
        }

        /// <summary>What the pad is; only whether it is connected.</summary>
        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            return new GamePadCapabilities(InputSource.IsPadConnected((int)playerIndex));
        }

        /// <summary>Rumble: there is no motor. Returns whether the pad is connected.</summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return InputSource.IsPadConnected((int)playerIndex);
        }
    }

    /// <summary>How stick values near the centre are filtered.</summary>
    public enum GamePadDeadZone
    {
        /// <summary>No filtering.</summary>
        None,
        /// <summary>Each axis filtered on its own.</summary>
        IndependentAxes,
        /// <summary>Filtered by the stick's distance from the centre.</summary>
        Circular,
    }

    /// <summary>Whether a button is held.</summary>
    public enum ButtonState
    {
        /// <summary>Not held.</summary>
        Released,
        /// <summary>Held.</summary>
        Pressed,
    }

    /// <summary>What a pad is.</summary>
    public struct GamePadCapabilities
    {
        internal GamePadCapabilities(bool isConnected)
        {
            IsConnected = isConnected;
        }

        /// <summary>True when the pad is connected.</summary>
        public bool IsConnected { get; }
    }

    /// <summary>A pad's controls at one moment.</summary>
    public struct GamePadState
    {
        internal GamePadState(bool isConnected, GamePadButtons buttons, GamePadDPad dPad, GamePadThumbSticks thumbSticks, GamePadTriggers triggers)
        {
            IsConnected = isConnected;
            Buttons = buttons;
            DPad = dPad;
            ThumbSticks = thumbSticks;
            Triggers = triggers;
        }

        /// <summary>True when the pad is connected.</summary>
        public bool IsConnected { get; }
        /// <summary>The face, shoulder and menu buttons.</summary>
        public GamePadButtons Buttons { get; }
        /// <summary>The direction pad.</summary>
        public GamePadDPad DPad { get; }
        /// <summary>The two sticks.</summary>
        public GamePadThumbSticks ThumbSticks { get; }
        /// <summary>The two triggers.</summary>
        public GamePadTriggers Triggers { get; }
    }

    /// <summary>The face, shoulder and menu buttons.</summary>
    public struct GamePadButtons
    {
        /// <summary>Button A.</summary>
        public ButtonState A { get; internal set; }
        /// <summary>Button B.</summary>
        public ButtonState B { get; internal set; }
        /// <summary>Button X.</summary>
        public ButtonState X { get; internal set; }
        /// <summary>Button Y.</summary>
        public ButtonState Y { get; internal set; }
        /// <summary>Start.</summary>
        public ButtonState Start { get; internal set; }
        /// <summary>Back.</summary>
        public ButtonState Back { get; internal set; }
        /// <summary>Left shoulder.</summary>
        public ButtonState LeftShoulder { get; internal set; }
        /// <summary>Right shoulder.</summary>
        public ButtonState RightShoulder { get; internal set; }
    }

    /// <summary>The direction pad.</summary>
    public struct GamePadDPad
    {
        /// <summary>Up.</summary>
        public ButtonState Up { get; internal set; }
        /// <summary>Down.</summary>
        public ButtonState Down { get; internal set; }
        /// <summary>Left.</summary>
        public ButtonState Left { get; internal set; }
        /// <summary>Right.</summary>
        public ButtonState Right { get; internal set; }
    }

    /// <summary>The two sticks, each from -1 to 1 per axis, Y up.</summary>
    public struct GamePadThumbSticks
    {
        /// <summary>Left stick.</summary>
        public Vector2 Left { get; internal set; }
        /// <summary>Right stick.</summary>
        public Vector2 Right { get; internal set; }
    }

    /// <summary>The two triggers, each from 0 to 1.</summary>
    public struct GamePadTriggers
    {
        /// <summary>Left trigger.</summary>
        public float Left { get; internal set; }
        /// <summary>Right trigger.</summary>
        public float Right { get; internal set; }
    }
}
