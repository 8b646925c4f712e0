namespace MelveTro
{
    /// <summary>
    /// Constants used by GameCharacter.BasicUpdate. Both rates are per frame at GameManager.Delta
    /// 1 (60 frames a second).
    /// </summary>
    public static class Defines
    {
        /// <summary>
        /// HP moved toward RecoveryHp each frame once SP is full: 6 HP a second, so a 100 HP
        /// character recovers a 30 HP loss in 5 seconds.
        /// </summary>
        public const float HitPointRecoveryRate = 0.1f;

        /// <summary>
        /// Multiplied by Spirit, the SP moved toward RecoverySp each frame: an empty gauge refills
        /// in 500 frames (about 8 seconds) whatever the Spirit value.
        /// </summary>
        public const float AttributeRecoveryRate = 0.002f;
    }
}
