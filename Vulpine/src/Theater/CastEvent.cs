using Microsoft.Xna.Framework;

namespace Vulpine.Theater
{
    /// <summary>
    /// A CastEvent is event within a CinemaLine, such as a character moving on the stage.
    /// </summary>
    public class CastEvent
    {
        public FacialExpression Face;
        public CinemaPose Pose;
        public Vector3? TargetDestination;
        public Direct? TargetDirection;
        public int CharacterID;
        public bool IsWalking;
        public bool IsRepeatPose;

        /// <summary>
        /// The target destination and direction stay null, and the walking and repeat flags stay
        /// false, until set.
        /// </summary>
        public CastEvent(int actorID, FacialExpression face, CinemaPose pose)
        {
            CharacterID = actorID;
            Pose = pose;
            Face = face;
        }
    }
}
