/*
 * Plain value struct of bot settings. PopupDestination is a nullable Vector3, so it may hold no
 * destination at all.
 */
using Microsoft.Xna.Framework;

namespace Vulpine.Character
{
    public struct BotInfo
    {
        public bool IsActivated;
        public int Difficulty;
        public int Strategy;
        public bool IsBoss;
        public BotActivationType ActivationType;
        public bool IsHiding;
        public Vector3? PopupDestination;
    }
}
