// Stand-in for XNA 3.1 audio: a silent device. Cues keep their state but play nothing and never end by themselves.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }

    /// <summary>Does not read the settings file.</summary>
    public class AudioEngine
    {
        private readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        public AudioEngine(string settingsFile)
        {
        }

        public void Update()
        {
        }

        public AudioCategory GetCategory(string name)
        {
            if (!categories.ContainsKey(name))
                categories[name] = new AudioCategory(name);
            return categories[name];
        }
    }

    /// <summary>A class here (a struct in XNA): every handle on a category shares its volume.</summary>
    public class AudioCategory
    {
        internal AudioCategory(string name)
        {
            Name = name;
            Volume = 1f;
        }

        public string Name { get; }
        public float Volume { get; private set; }

        public void SetVolume(float volume)
        {
            Volume = volume;
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename)
        {
        }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename)
        {
        }

        public Cue GetCue(string name)
        {
            return new Cue(name);
        }
    }

    /// <summary>As in XACT, a paused cue is still playing (IsPlaying and IsPaused).</summary>
    public class Cue : IDisposable
    {
        private enum State { Prepared, Playing, Paused, Stopped }
        private State state = State.Prepared;

        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool IsPlaying => state == State.Playing || state == State.Paused;
        public bool IsPaused => state == State.Paused;
        public bool IsStopped => state == State.Stopped;
        public bool IsDisposed { get; private set; }

        public void Play()
        {
            state = State.Playing;
        }

        public void Pause()
        {
            if (state == State.Playing)
                state = State.Paused;
        }

        public void Resume()
        {
            if (state == State.Paused)
                state = State.Playing;
        }

        public void Stop(AudioStopOptions options)
        {
            // The option is ignored: the cue stops at once even for AsAuthored, whereas XNA may
            // first play the cue's authored ending.
            state = State.Stopped;
        }

        /// <summary>
        /// Does nothing here; XNA positions the sound from the listener and emitter.
        /// </summary>
        public void Apply3D(AudioListener listener, AudioEmitter emitter)
        {
        }

        public void Dispose()
        {
            state = State.Stopped;
            IsDisposed = true;
        }
    }

    public class AudioEmitter
    {
        public Vector3 Position { get; set; }
    }

    public class AudioListener
    {
        public Vector3 Position { get; set; }
    }
}
