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
        Thinking,
        Shout,
        Upright,
        FrontPaws,
        ErellBack,
        Look,
        Slump,
        Shy,
        PawDig,
        ActEnd,
        Hurt,
        Push,
        Sit,
        SkyPull,
        ThroughtfulSlump,
        ToErell,
        Turns,
        /// <summary>
        /// Names from here on are other names for members above and share their values; Null is
        /// Default, and each name Main registers a pose under is the pose whose animation it loads.
        /// </summary>
        Null = Default,
        Stand = Standing,
        Paw_Dig = PawDig,
        Masterming = Mastermind,
        Disappointed = Tired,
        Lax = Relax,
        ThoughtActive = Thinking,
        ExertedPresence = ClearThroat,
        DefeatedSad = Defeated,
        DefeatedBlank = DefeatedStare,
        DefeatedAngry = DefeatedCough,
        DefeatedCocky = DefeatedThreat,
        Magic = Presto,
        DefeatedCalm = TurnedThreat,
        ThoughtSad = Empathy
    }
}
