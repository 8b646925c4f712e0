// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Audio): Cue, AudioListener and AudioEmitter as a silent device, written from the game's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// One play of a sound bank entry. Silent; it keeps its variables and whether it was stopped.
    /// </summary>
    public class Cue : IDisposable
    {
        private readonly Dictionary<string, float> variables = new Dictionary<string, float>();

        internal Cue(string name)
        {
            Name = name;
        }

        /// <summary>The cue's name in the sound bank.</summary>
        public string Name { get; }

        /// <summary>True after Play until Stop.</summary>
        public bool IsPlaying { get; private set; }

        /// <summary>True after Stop.</summary>
        public bool IsStopped { get; private set; }

        /// <summary>Starts the cue.</summary>
        public void Play()
        {
            IsPlaying = true;
            IsStopped = false;
        }

        /// <summary>Stops the cue.</summary>
        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsStopped = true;
        }

        /// <summary>Places the cue relative to the listener: nothing to hear.</summary>
        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }

        /// <summary>Sets a cue variable (such as "Volume").</summary>
        public void SetVariable(string name, float value)
        {
            variables[name] = value;
        }

        /// <summary>A cue variable's last value, 0 when never set.</summary>
        public float GetVariable(string name)
        {
            float value;
            variables.TryGetValue(name, out value);
            return value;
        }

        /// <summary>Releases the cue.</summary>
        public void Dispose()
        {
            IsPlaying = false;
        }
    }

    /// <summary>Where sound is heard from.</summary>
    public class AudioListener
    {
        /// <summary>Position.</summary>
        public Vector3 Position { get; set; }
        /// <summary>Facing direction.</summary>
        public Vector3 Forward { get; set; } = Vector3.Forward;
        /// <summary>Velocity.</summary>
        public Vector3 Velocity { get; set; }
    }

    /// <summary>Where a sound comes from.</summary>
    public class AudioEmitter
    {
        /// <summary>Position.</summary>
        public Vector3 Position { get; set; }
        /// <summary>Facing direction.</summary>
        public Vector3 Forward { get; set; } = Vector3.Forward;
        /// <summary>Velocity.</summary>
        public Vector3 Velocity { get; set; }
    }
}
