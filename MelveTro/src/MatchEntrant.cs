/*
 * Serializable per-slot entry of a match: character, disabled and bot flags, and team.
 */
using System;

namespace MelveTro
{
    [Serializable]
    public class MatchEntrant
    {
        public int CharacterID;
        public bool IsDisabled;
        public bool IsBot;
        public int TeamID;
    }
}
