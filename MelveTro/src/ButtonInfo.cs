/*
 * Maps a controller button or keyboard key to the colour set and text label used to draw its
 * on-screen prompt. A value is built by one of two constructors, which sets a private keyboard
 * flag; both getters check that flag first and then read only the fields that belong to that kind
 * of input.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Vulpine;
using Vulpine.Level;
using Vulpine.Entity;
namespace MelveTro
{
    [Serializable]
    public struct ButtonInfo
    {
        /// <summary>
        /// Set only by the constructors, so a value never changes between keyboard and pad after it
        /// is built.
        /// </summary>
        private bool isKeyboard;

        public int Shape;

        public KeyLabel KeyLabel;
        public ButtonLabel ButtonLabel;
        public ButtonColor ButtonColor;

        public ColorSet GetColor()
        {
            // Every keyboard key shares one colour set, whatever ButtonColor holds.
            if (isKeyboard)
            {
                return ColorSet.Keyboard;
            }
            switch (ButtonColor)
            {
                case ButtonColor.Black:
                    return Color.Black.Shine();
                case ButtonColor.Gray:
                    return Color.Gray.Shine();
                case ButtonColor.Red:
                    return Color.Red.Shine();
                case ButtonColor.Green:
                    return Color.Green.Shine();
                case ButtonColor.Blue:
                    return Color.Blue.Shine();
                case ButtonColor.Yellow:
                    return Color.Yellow.Shine();
                case ButtonColor.Purple:
                    // Purple is drawn with the Indigo colour.
                    return Color.Indigo.Shine();
                case ButtonColor.White:
                    return Color.White.Shine();
                default:
                    // Any ButtonColor value without a case falls back to black.
                    return ColorSet.Black;
            }
        }
        public string GetLabel()
        {
            if (isKeyboard)
            {
                return KeyLabel.ToString();
            }
            // Only the numbered buttons and Start get custom text; every other button shows its
            // enum name.
            switch(ButtonLabel)
            {
                case ButtonLabel.One:
                    return "1";
                case ButtonLabel.Two:
                    return "2";
                case ButtonLabel.Three:
                    return "3";
                case ButtonLabel.Four:
                    return "4";
                case ButtonLabel.Start:
                    return "Start";
                default:
                    return ButtonLabel.ToString();
            }
        }
        public ButtonInfo(ButtonLabel label, ButtonColor color)
        {
            isKeyboard = false;
            ButtonLabel = label;
            ButtonColor = color;

            // The keyboard-only fields still get fixed values so that every field of the struct is
            // assigned.
            Shape = 0;
            KeyLabel = KeyLabel.W;
        }

        public ButtonInfo(KeyLabel label)
        {
            isKeyboard = true;
            KeyLabel = label;

            Shape = 0;
            // The pad-only fields are filled with fixed placeholder values here, just as the
            // keyboard field is in the other constructor.
            ButtonLabel = ButtonLabel.X;
            ButtonColor = ButtonColor.Black;
        }
    }
}
