namespace Vulpine.Entity
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Represents a grabbing point within the level - stationary or moving
    /// </summary>
    public class LatchPoint
    {
        /// <summary>
        /// Latch type
        /// </summary>
        public LatchPointStyle LatchStyle;
        /// <summary>
        /// Reference entity that the latch will try to find the point relative to
        /// </summary>
        public Entity Reference;
        /// <summary>
        /// Position of the latch point
        /// </summary>
        public Vector3 Position;
        /// <summary>
        /// Holds the offset relative to the entity if EntityReference is set
        /// </summary>
        public Vector3 Offset;

        /// <summary>
        /// Latch point is affected by gravity (moving along with the character)
        /// </summary>
        public bool IsGravityEnabled;

        /// <summary>
        /// Create level latch with reference entity and offset
        /// </summary>
        /// <param name="style">Style of latch (ledge, instant swing, etc.)</param>
        /// <param name="reference">Reference entity to get the position of the latch from</param>
        /// <param name="offset">Offset local to the reference entity direction's matrix representation</param>
        public LatchPoint(LatchPointStyle style, Entity reference, Vector3 offset)
            : this(style, reference, offset, false)
        {

        }
        /// <summary>
        /// Create level latch with reference entity, offset, and gravity toggle
        /// </summary>
        /// <param name="style">Style of latch (ledge, instant swing, etc.)</param>
        /// <param name="reference">Reference entity to get the position of the latch from</param>
        /// <param name="offset">Offset local to the reference entity direction's matrix representation</param>
        /// <param name="gravity">Determines whether gravity affects it (used for ropes or non-locked latches)</param>
        public LatchPoint(LatchPointStyle style, Entity reference, Vector3 offset, bool gravity)
        {
            // A reference-based latch leaves Position at its default zero vector. The offset is
            // then relative to the reference entity, and the three-argument form passes gravity as
            // off.
            Reference = reference;
            Construct(style, offset, gravity);
        }
        /// <summary>
        /// Create static latch with position, offset, and gravity toggle
        /// </summary>
        /// <param name="style">Style of latch (ledge, instant swing, etc.)</param>
        /// <param name="pos">Position of latch point</param>
        /// <param name="offset">Position offset</param>
        /// <param name="gravity">Determines whether gravity affects it (used for ropes or non-locked latches)</param>
        public LatchPoint(LatchPointStyle style, Vector3 pos, Vector3 offset, bool gravity)
        {
            // A static latch has no Reference, so it stays null and Position is taken as given.
            Position = pos;
            Construct(style, offset, gravity);
        }
        /// <summary>
        /// This is shared by both constructors, so style, offset and gravity are set the same way
        /// whichever source of position is used.
        /// </summary>
        private void Construct(LatchPointStyle style, Vector3 offset, bool gravity)
        {
            LatchStyle = style;
            Offset = offset;
            IsGravityEnabled = gravity;
        }
    }
}
