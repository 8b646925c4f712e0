namespace Vulpine.Entity
{
    /// <summary>
    /// Information for networked matches.
    /// </summary>
    public struct MatchInfo
    {
        public int PlayerID;
        public int TeamID;
    }
}
