using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;

namespace MoonGate.system.audio
{
    /// <summary>
    /// Plays XACT cues from one sound bank and keeps them until they have stopped.
    /// </summary>
    class SoundManager
    {
        /// <summary>
        /// True while everything is paused (between PauseSound and ResumeSound).
        /// </summary>
        public static bool PauseAll { get; private set; }

        private AudioEngine engine;
        private WaveBank waveBank;
        private SoundBank soundBank;
        private readonly AudioListener listener = new AudioListener();
        private readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();
        private readonly List<Cue> cues = new List<Cue>();

        public void Initialize(string settings, string waves, string sounds)
        {
            engine = new AudioEngine(settings);
            waveBank = new WaveBank(engine, waves);
            soundBank = new SoundBank(engine, sounds);
        }

        public void AddSoundCategory(string name)
        {
            categories[name] = engine.GetCategory(name);
        }

        /// <summary>
        /// Volume from 0 (silent) to 1 (full).
        /// </summary>
        public void SetVolume(string name, float volume)
        {
            categories[name].SetVolume(volume);
        }

        /// <summary>
        /// Updates the engine and lets go of the cues that have stopped.
        /// </summary>
        public void Update()
        {
            engine.Update();
            foreach (Cue cue in cues)
            {
                if (cue.IsStopped)
                    cue.Dispose();
            }
            cues.RemoveAll(cue => cue.IsDisposed);
        }

        public Cue PlaySound(string name)
        {
            Cue cue = soundBank.GetCue(name);
            cue.Play();
            cues.Add(cue);
            return cue;
        }

        /// <summary>
        /// Plays the sound placed at the emitter, heard by the manager's listener.
        /// </summary>
        public Cue PlaySound3D(string name, AudioEmitter emitter)
        {
            Cue cue = soundBank.GetCue(name);
            cue.Apply3D(listener, emitter);
            cue.Play();
            cues.Add(cue);
            return cue;
        }

        /// <summary>
        /// A paused cue is not playing.
        /// </summary>
        public bool IsPlaying(Cue cue)
        {
            return cue.IsPlaying && !cue.IsPaused;
        }

        public bool IsPause(Cue cue)
        {
            return cue.IsPaused;
        }

        /// <summary>
        /// True when the cue was playing (or paused) and is now stopped.
        /// </summary>
        public bool StopSound(Cue cue)
        {
            if (!cue.IsPlaying)
                return false;
            cue.Stop(AudioStopOptions.Immediate);
            return true;
        }

        public void StopSound()
        {
            foreach (Cue cue in cues)
                cue.Stop(AudioStopOptions.Immediate);
        }

        public void PauseSound()
        {
            foreach (Cue cue in cues)
            {
                if (cue.IsPlaying)
                    cue.Pause();
            }
            PauseAll = true;
        }

        public void ResumeSound()
        {
            foreach (Cue cue in cues)
            {
                if (cue.IsPaused)
                    cue.Resume();
            }
            PauseAll = false;
        }
    }
}
