/*
 * Pairs a MovingPath with a duration; the expiration stamp, arch height and the lock and relative
 * flags start at their defaults.
 */
using Vulpine.Level;
using Microsoft.Xna.Framework;

namespace Vulpine.Entity
{
    public class EventPath
    {
        public MovingPath Path;
        public int ExpirationTimeStamp;
        public int Duration;
        public float ArchHeight;
        public bool IsLocked;
        public bool IsRelative;

        public EventPath(MovingPath path, int duration)
        {
            Path = path;
            Duration = duration;
        }
    }
}
