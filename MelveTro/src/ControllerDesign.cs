/*
 * Holds the on-screen button info for each logical button and returns the entry for a given
 * ButtonID. Any ID not listed in the switch falls back to the A entry. Buttons never assigned stay
 * null.
 */
using System;

using Vulpine;
using Vulpine.Input;

namespace MelveTro
{
    [Serializable]
    public class ControllerDesign
    {
        public ButtonInfo AInfo;
        public ButtonInfo BInfo;
        public ButtonInfo XInfo;
        public ButtonInfo LInfo;
        public ButtonInfo ZInfo;
        public ButtonInfo YInfo;
        public ButtonInfo StartInfo;

        public ButtonInfo GetButtonInfo(ButtonID id)
        {
            switch (id)
            {
                case ButtonID.A:        return AInfo;
                case ButtonID.B:        return BInfo;
                case ButtonID.X:        return XInfo;
                case ButtonID.L:        return LInfo;
                case ButtonID.Z:        return ZInfo;
                case ButtonID.Y:        return YInfo;
                case ButtonID.Start:    return StartInfo;
                // Unmatched IDs return the A button's info rather than null.
                default:                return AInfo;
            }
        }
    }
}
