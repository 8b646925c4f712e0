namespace Vulpine.Theater
{
    public enum CinemaPose
    {
        /// <summary>
        /// Default is the default value (0); members take values in declaration order.
        /// </summary>
        Default,
        Tired,
        Relax,
        Mastermind,
        Shocked,
        Standing,
        ClearThroat,
        EndTrial,
        Defeated,
        DefeatedStare,
        DefeatedCough,
        DefeatedThreat,
        Presto,
        TurnedThreat,
        Empathy,
        Thinking
    }
}
