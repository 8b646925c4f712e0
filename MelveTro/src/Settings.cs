/*
 * Serializable user settings: whether the keyboard layout is on, a ButtonLayout, and the joystick
 * button design. Load reads them with XmlSerializer. It fills in the default joystick design when
 * the result has none, so callers always get a non-null JoystickDesign.
 */
using System;
using System.Xml.Serialization;

using Vulpine.Input;

namespace MelveTro
{
    [Serializable]
    public class Settings
    {
        public bool IsKeyboardLayoutEnabled;
        public ButtonLayout ButtonLayout;
        public ControllerDesign JoystickDesign;

        public Settings()
        {
            SetDefaultDesign();

            // New settings start with the joystick layout selected.
            IsKeyboardLayoutEnabled = false;
        }

        /// <summary>
        /// Reads the settings that GameData.SaveGameSettings wrote to the file.
        /// </summary>
        public static Settings Load(string file)
        {
            Settings set;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(file))
                set = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
            
            // Settings saved without a joystick design still come back with the defaults.
            if (set.JoystickDesign == null)
                set.SetDefaultDesign();

            return set;
        }

        /// <summary>
        /// A uses label A in green, B uses label X in blue, X uses label B in red, Y uses yellow, L
        /// uses LT, and Start uses white. ZInfo is not set and stays null.
        /// </summary>
        private void SetDefaultDesign()
        {
            JoystickDesign = new ControllerDesign();
            JoystickDesign.AInfo = new ButtonInfo(ButtonLabel.A, ButtonColor.Green);
            JoystickDesign.BInfo = new ButtonInfo(ButtonLabel.X, ButtonColor.Blue);
            JoystickDesign.XInfo = new ButtonInfo(ButtonLabel.B, ButtonColor.Red);
            JoystickDesign.YInfo = new ButtonInfo(ButtonLabel.Y, ButtonColor.Yellow);
            JoystickDesign.LInfo = new ButtonInfo(ButtonLabel.LT, ButtonColor.White);
            JoystickDesign.StartInfo = new ButtonInfo(ButtonLabel.Start, ButtonColor.White);
        }
    }
}
