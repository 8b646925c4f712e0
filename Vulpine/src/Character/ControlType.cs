namespace Vulpine.Character
{
    /// <summary>
    /// Controll type for determining how the character is operated.
    /// </summary>
    public enum ControlType
    {
        Human,
        Netural,
        Enemy,
        Disabled,
        /// <summary>
        /// Names the callers use for the types above. Enemy covers every character that
        /// GameIntelligence.UpdateEnemies drives: loaded enemies, battle bots and a departed
        /// gamer's character.
        /// </summary>
        Player = Human,
        Computer = Netural,
        AI = Enemy,
        Controlled = Enemy,
        Null = Enemy,
        Automatic = Enemy
    }
}
