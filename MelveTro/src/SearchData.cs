/*
 * Pairs a Character with an integer distance. Both fields are set by the constructor and remain
 * publicly writable.
 */
using Vulpine;
using Vulpine.Character;

namespace MelveTro
{
    public class SearchData
    {
        public Character Ent;
        public int Distance;

        public SearchData(Character ent, int dist)
        {
            Ent = ent;
            Distance = dist;
        }
    }
}
