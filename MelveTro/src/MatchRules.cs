/*
 * Describes a match: its mode, difficulty, team or solo play, level, and a fixed list of eight
 * entrant slots. It also turns the mode and team IDs into display names, descriptions and colors.
 * Slots are switched on and off by index with ToggleDisablity. GetFreeEntrantID treats a disabled
 * slot as free.
 */
using System;
using System.Collections.Generic;
using Vulpine;

namespace MelveTro
{
    [Serializable]
    public class MatchRules
    {
        public MatchMode Mode;
        public GameDifficulty Difficulty = GameDifficulty.Normal;
        public bool IsTeamBattle;
        public bool IsSoloBattle
        {
            get { return !IsTeamBattle; }
        }
        public int LevelId;

        public List<MatchEntrant> Entrants;

        /// <summary>
        /// Every slot starts enabled, with CharacterID -1 and alternating teams.
        /// </summary>
        public MatchRules()
        {
            Entrants = new List<MatchEntrant>();

            // The slot count is fixed at eight here, and no method adds or removes slots.
            for (int i = 0; i < 8; i++)
                Entrants.Add(new MatchEntrant());

            Entrants[0].IsDisabled = false;

            bool isSecondTeam = false;
            // Teams alternate by index: slot 0 is team 0, slot 1 is team 1, slot 2 is team 0, and
            // so on.
            for (int i = 0; i < Entrants.Count; i++)
            {
                Entrants[i].CharacterID = -1;
                Entrants[i].TeamID = isSecondTeam ? 1 : 0;
                isSecondTeam = !isSecondTeam;
            }
        }

        /// <summary>
        /// Returns the lowest index whose IsDisabled is true. It returns null while every slot is
        /// enabled, as after construction.
        /// </summary>
        public int? GetFreeEntrantID()
        {
            for (int i = 0; i < Entrants.Count; i++)
                if (Entrants[i].IsDisabled)
                    return i;

            return null;
        }

        /// <summary>
        /// Conquest has no solo or team variant here. It falls through to the enum's own name.
        /// </summary>
        public string GetMatchTypeName()
        {
            switch (Mode)
            {
                case MatchMode.Survival:
                    return IsSoloBattle ? "Survival" : "Team Survival";
                case MatchMode.BattleRoyal:
                    return IsSoloBattle ? "Battle Royal" : "Team Battle Royal";
                default:
                    return Mode.ToString();
            }
        }

        public string GetMatchDescription()
        {
            switch (Mode)
            {
                case MatchMode.Survival:
                    return IsSoloBattle ? "Last One Standing Wins" : "Last Team Standing Wins";
                case MatchMode.BattleRoyal:
                    return IsSoloBattle ? "The One with the Best Score Wins" : "The Team with the Best Score Wins";
                case MatchMode.Conquest:
                    return "The Last King Ruling Wins";
                default:
                    return Mode.ToString();
            }
        }

        /// <summary>
        /// Teams 0–5 and 7 get named sets. Every other ID, including 6 and negatives, gets a
        /// black/gray set, which matches "Black" in GetTeamName.
        /// </summary>
        public ColorSet GetTeamColor(int teamID)
        {
            switch (teamID)
            {
                case 0: return ColorSet.Red;
                case 1: return ColorSet.Blue;
                case 2: return ColorSet.Yellow;
                case 3: return ColorSet.Green;
                case 4: return ColorSet.Purple;
                case 5: return ColorSet.Orange;
                case 7: return ColorSet.White;
                default: return new ColorSet(Microsoft.Xna.Framework.Graphics.Color.Black, Microsoft.Xna.Framework.Graphics.Color.Gray);
            }
        }

        public ColorSet GetTeamColor(MatchEntrant entrant)
        {
            return GetTeamColor(entrant.TeamID);
        }

        public string GetTeamName(int teamID)
        {
            switch (teamID)
            {
                case 0: return "Red";
                case 1: return "Blue";
                case 2: return "Yellow";
                case 3: return "Green";
                case 4: return "Purple";
                case 5: return "Orange";
                case 7: return "White";
                default: return "Black";
            }
        }

        /// <summary>
        /// Indexes at or beyond the list length are ignored. Toggling twice restores the original
        /// state.
        /// </summary>
        public void ToggleDisablity(int entrantID)
        {
            if (entrantID >= Entrants.Count) return;

            Entrants[entrantID].IsDisabled = !Entrants[entrantID].IsDisabled;
        }
    }
}
