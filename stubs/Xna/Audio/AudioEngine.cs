// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Audio): the XACT engine as a silent device, written from the game's calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// The XACT engine. Silent: the settings file is not read.
    /// </summary>
    public class AudioEngine : IDisposable
    {
        private readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        /// <summary>Creates the engine for an XACT settings file (.xgs).</summary>
        public AudioEngine(string settingsFile)
        {
        }

        /// <summary>Runs the engine's per-frame work: nothing.</summary>
        public void Update()
        {
        }

        /// <summary>The named category, made on first request.</summary>
        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category))
            {
                category = new AudioCategory(name);
                categories[name] = category;
            }
            return category;
        }

        /// <summary>Releases the engine.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A group of sounds sharing a volume.
    /// </summary>
    public class AudioCategory
    {
        internal AudioCategory(string name)
        {
            Name = name;
        }

        /// <summary>The category's name.</summary>
        public string Name { get; }

        /// <summary>Sets the category's volume; kept, nothing is heard.</summary>
        public void SetVolume(float volume)
        {
            Volume = volume;
        }

        internal float Volume { get; private set; }
    }

    /// <summary>
    /// A wave bank (.xwb). Silent: the file is not read.
    /// </summary>
    public class WaveBank : IDisposable
    {
        /// <summary>Loads a wave bank for the engine.</summary>
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }

        /// <summary>Releases the bank.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A sound bank (.xsb). Silent: the file is not read and every cue name is found.
    /// </summary>
    public class SoundBank : IDisposable
    {
        /// <summary>Loads a sound bank for the engine.</summary>
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        /// <summary>A new cue of the given name, ready to play.</summary>
        public Cue GetCue(string name)
        {
            return new Cue(name);
        }

        /// <summary>Plays the named cue once.</summary>
        public void PlayCue(string name)
        {
            new Cue(name).Play();
        }

        /// <summary>Releases the bank.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>How a cue stops.</summary>
    public enum AudioStopOptions
    {
        /// <summary>Lets the cue play its release.</summary>
        AsAuthored,
        /// <summary>Stops at once.</summary>
        Immediate,
    }
}
