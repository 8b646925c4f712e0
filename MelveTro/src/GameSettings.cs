/*
 * Exposes process-wide settings: the loaded Settings object, a fixed keyboard button design and
 * the current MatchRules. ControlDesign picks between the keyboard and joystick designs using the
 * flag stored in Settings. Settings must be assigned and InitializeSettings called before
 * ControlDesign is read.
 */
using System.Xml.Serialization;

using Vulpine;
using Vulpine.Input;
using Vulpine.Character;

using Microsoft.Xna.Framework.Graphics;

namespace MelveTro
{
    public static class GameSettings
    {
        private static ControllerDesign keyboardDesign;
        public static Settings Settings;

        /// <summary>
        /// Reads through Settings, so it throws NullReferenceException while Settings is null.
        /// </summary>
        public static ControllerDesign ControlDesign
        {
            get
            {
                if (IsKeyboardLayoutEnabled)
                    return keyboardDesign;
                else
                    return Settings.JoystickDesign;
            }
        }

        public static bool IsKeyboardLayoutEnabled
        {
            get { return Settings.IsKeyboardLayoutEnabled; }
            set { Settings.IsKeyboardLayoutEnabled = value; }
        }

        /// <summary>
        /// Assigns only A, B, X, L and Start. GetButtonInfo on the keyboard design therefore
        /// returns null for Y and Z.
        /// </summary>
        public static void InitializeSettings()
        {
            keyboardDesign = new ControllerDesign();
            keyboardDesign.AInfo = new ButtonInfo(KeyLabel.Spc);
            keyboardDesign.BInfo = new ButtonInfo(KeyLabel.D);
            keyboardDesign.XInfo = new ButtonInfo(KeyLabel.S);
            keyboardDesign.LInfo = new ButtonInfo(KeyLabel.A);
            keyboardDesign.StartInfo = new ButtonInfo(KeyLabel.Enter);
        }

        /// <summary>
        /// Built when the class initializes, so it starts with the eight default entrant slots from
        /// the MatchRules constructor.
        /// </summary>
        public static MatchRules MatchRules = new MatchRules();
    }
}
