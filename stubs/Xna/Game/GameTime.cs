// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): written from the game's calls; nothing here is XNA's own code.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Timing of one Update or Draw call.
    /// </summary>
    public class GameTime
    {
        /// <summary>Game time since the previous Update (the fixed step when IsFixedTimeStep).</summary>
        public TimeSpan ElapsedGameTime { get; internal set; }

        /// <summary>Game time since Run started.</summary>
        public TimeSpan TotalGameTime { get; internal set; }

        /// <summary>Wall-clock time since the previous call of the same kind.</summary>
        public TimeSpan ElapsedRealTime { get; internal set; }

        /// <summary>Wall-clock time since Run started.</summary>
        public TimeSpan TotalRealTime { get; internal set; }

        /// <summary>True when the loop is behind real time.</summary>
        public bool IsRunningSlowly { get; internal set; }
    }
}
